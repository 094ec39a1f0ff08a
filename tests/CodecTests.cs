/*
 * Tests round-trips and checks for several codecs and utilities: property-list writing and
 * reading, Base116, big-endian conversion, DER reading with ASN1Reader, a time-windowed list, a
 * file-backed debug log and a tamper-checked integer. The property-list tests write a value tree
 * to memory with PropertyListWriter and parse it back with PropertyList, read at once or deferred.
 * They then compare canonical texts from Printed rather than the objects, so the reader's own
 * number and collection types do not fail the comparison. The other tests are independent, and the
 * debug-log test uses its own temporary file.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using MiscUtil.Conversion;
using Rebar.Util;
using Xunit;

public class CodecTests
{
	[Fact]
	public void PropertyListWriterOutputReadsBackEqual()
	{
		// The fixed seed gives the same bytes on every run.
		byte[] data = new byte[40];
		new Random(3).NextBytes(data);
		var inner = new Dictionary<string, object> { { "deep", "é unicode" } };
		// The root covers short and negative ints, a long beyond the int range, 0.1 (inexact in
		// binary), a UTC date, raw bytes, nested lists and booleans. The same inner dictionary
		// also appears twice.
		var root = new Dictionary<string, object> {
			{ "name", "sled" }, { "small", 7 }, { "negative", -5 }, { "big", 5000000000L },
			{ "half", 1.5 }, { "tenth", 0.1 }, { "when", new DateTime(2016, 3, 4, 5, 6, 7, DateTimeKind.Utc) },
			{ "data", data }, { "list", new object[] { inner, new object[] { true, false }, "a", 1 } }, { "dict", inner },
		};
		Assert.Equal(Printed(root), Printed(ReadBack(root, false)));
	}

	[Fact]
	public void PropertyListWriterWritesAListRootAndASharedList()
	{
		var shared = new List<object> { "v" };
		// The root is a list, and one list object sits under two keys, so the writer must handle a
		// shared reference.
		var root = new List<object> { new Dictionary<string, object> { { "a", shared }, { "b", shared } } };
		Assert.Equal(Printed(root), Printed(ReadBack(root, false)));
	}

	[Fact]
	public void DeferredPropertyListRealizesValuesSharedWithKeysAndArrays()
	{
		// The string "k" is a value, an array element and a key of the inner dictionary. Deferred
		// reading must realize it correctly in each role.
		var root = new Dictionary<string, object> { { "z", "k" }, { "list", new object[] { "k" } }, { "inner", new Dictionary<string, object> { { "k", 5 } } } };
		Assert.Equal(Printed(root), Printed(ReadBack(root, true)));
		var again = (IDictionary<string, object>)ReadBack(root, true);
		// Printed sorts keys, so order is checked here instead: the values come back in the order
		// the root was built (z, list, inner).
		Assert.Equal(new[] { "'k'", "['k']", "{k:5}" }, again.Select(pair => Printed(pair.Value)).ToArray());
	}

	static object ReadBack(object root, bool deferred)
	{
		var stream = new MemoryStream();
		PropertyListWriter.WriteObjectToStream(root, stream);
		var bytes = stream.ToArray();
		return new PropertyList(bytes, 0, bytes.Length, deferred).RootObject;
	}

	// A canonical text of a property-list value, so that the reader's number and collection types
	// compare with the written ones.
	static string Printed(object value)
	{
		// The case order matters: a dictionary, a byte array and a string are all IEnumerable, so
		// they must match before the list case. For example, "ab" prints as 'ab', not [a,b].
		switch (value)
		{
			case IDictionary<string, object> dict:
				return "{" + string.Join(",", dict.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => k + ":" + Printed(dict[k]))) + "}";
			case byte[] bytes:
				return Convert.ToHexString(bytes);
			case string text:
				return "'" + text + "'";
			case System.Collections.IEnumerable list:
				return "[" + string.Join(",", list.Cast<object>().Select(Printed)) + "]";
			case DateTime date:
				// The date is converted to UTC and printed in round-trip form, so the same instant
				// prints alike whether read back as local or UTC.
				return date.ToUniversalTime().ToString("o");
			case float or double:
				return Convert.ToDouble(value).ToString("R", System.Globalization.CultureInfo.InvariantCulture);
			default:
				// Integers of any width print alike; an int 7 and a long 7 both give "7".
				return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	[Fact]
	public void Base116RoundTripsEveryByteLength()
	{
		var random = new Random(7);
		// Lengths 0 to 19 include the empty array and a run of consecutive sizes.
		for (int length = 0; length < 20; length++)
		{
			byte[] data = new byte[length];
			random.NextBytes(data);
			string text = Base116.Encode(data);
			Assert.Equal(data, Base116.Decode(text));
		}
	}

	[Fact]
	public void BigEndianConversionPutsTheHighByteFirst()
	{
		var converter = new BigEndianBitConverter();
		Assert.Equal(new byte[] { 1, 2, 3, 4 }, converter.GetBytes(0x01020304));
		// The bytes 0xff 0xfe read high byte first give 0xfffe, which is -2 as a signed 16-bit
		// value.
		Assert.Equal(-2, converter.ToInt16(new byte[] { 0xff, 0xfe }, 0));
		Assert.Equal(-123456789012L, converter.ToInt64(converter.GetBytes(-123456789012L), 0));
		Assert.Equal(int.MinValue, converter.ToInt32(converter.GetBytes(int.MinValue), 0));
	}

	[Fact]
	public void ASN1ReaderReadsADerPublicKey()
	{
		using (RSA rsa = RSA.Create(1024))
		{
			// The outer SEQUENCE reads as an object array: the algorithm sequence, then the key
			// bytes. Those bytes are themselves DER and are read again below.
			var key = (object[])ASN1Reader.ReadFully(rsa.ExportSubjectPublicKeyInfo());
			var algorithm = (object[])key[0];
			Assert.Equal(Convert.FromHexString("2A864886F70D010101"), algorithm[0]); // rsaEncryption
			// The algorithm's NULL parameters read as null.
			Assert.Null(algorithm[1]);

			var numbers = (object[])ASN1Reader.ReadFully((byte[])key[1]);
			RSAParameters parameters = rsa.ExportParameters(false);
			byte[] modulus = (byte[])numbers[0];
			Assert.Equal(0, modulus[0]); // the sign byte in front of a modulus with its top bit set
			Assert.Equal(parameters.Modulus, modulus[1..]);
			// The public exponent reads as an int.
			Assert.Equal(65537, numbers[1]);
		}
		// The SEQUENCE claims 5 content bytes but only 2 follow, so the reader throws rather than
		// returning a partial result.
		Assert.Throws<FormatException>(() => ASN1Reader.ReadFully(new byte[] { 0x30, 0x05, 0x02, 0x01 }));
	}

	[Fact]
	public void TimedListKeepsOnlyItsWindow()
	{
		// Each element below is added with its own value as its time, so element i has time i.
		var list = new TimedList<int>(2, 100, 5);
		for (int i = 1; i <= 50; i++)
			Assert.True(list.Add(i, i));
		// It grows while its oldest element is within 5 of the newest, then evicts instead.
		Assert.Equal(7, list.Count);
		Assert.Equal(44, list.GetOldestElement());
		Assert.True(list.Contains(45, 5));
		Assert.False(list.Contains(44, 5));
		Assert.Equal(0, list.GetOldestElement(5, 60)); // nothing within 5 of time 60

		list.Clear();
		Assert.True(list.Add(99, 1));
		Assert.Equal(99, list.GetOldestElement());
		Assert.False(list.Contains(50));
		// An unused slot holding the default value is not an element.
		Assert.False(list.UpdateOrAdd(0, 2));
		// The false result with Count rising from 1 to 2 shows the 0 was added as new, not updated
		// in place.
		Assert.Equal(2, list.Count);
	}

	[Fact]
	public void ConcreteDebugKeepsTheLastEntriesOfItsFile()
	{
		// A fresh GUID keeps runs from sharing the log file.
		string path = Path.Combine(Path.GetTempPath(), "codec-debug-" + Guid.NewGuid() + ".log");
		ConcreteDebug debug = ConcreteDebug.FindOrCreateDebug(path, "codecs");
		for (int i = 1; i <= 7; i++)
			debug.AddMessage("entry " + i);
		Assert.Same(debug, ConcreteDebug.GetDebugForCategory("codecs")[0]);
		// Discarding with false leaves the file on disk for the reopen below.
		debug.Discard(false);

		// A new object on the same path reads the entries kept in the file.
		ConcreteDebug reopened = ConcreteDebug.FindOrCreateDebug(path, "codecs");
		string report = reopened.GetEntriesToReportToServer();
		// Only entries 3 to 7 survive, so the file keeps the last five of the seven.
		Assert.DoesNotContain("entry 2", report);
		for (int i = 3; i <= 7; i++)
			Assert.Contains("entry " + i + "\n", report);
		reopened.Discard(true);
		Assert.False(File.Exists(path));
	}

	[Fact]
	public void SecureValueRoundTripsAndDetectsTampering()
	{
		foreach (int value in new[] { 0, -1, 12345, int.MinValue, int.MaxValue })
			Assert.Equal(value, (int)(SecureValue)value);

		// The value is boxed so that FieldInfo.SetValue changes this one copy. The cast back then
		// carries the altered field.
		object boxed = (SecureValue)42;
		FieldInfo field = typeof(SecureValue).GetField("encodedValue1", BindingFlags.NonPublic | BindingFlags.Instance);
		field.SetValue(boxed, (uint)field.GetValue(boxed) + 1);
		var tampered = (SecureValue)boxed;
		Assert.False(tampered.Validate());
		Assert.Throws<InvalidOperationException>(() => (int)tampered);
		Assert.Equal("<corrupt>", tampered.ToString());
		Assert.False(default(SecureValue).Validate());
	}
}
