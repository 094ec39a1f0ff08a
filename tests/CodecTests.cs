using System;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;
using MiscUtil.Conversion;
using Rebar.Util;
using Xunit;

public class CodecTests
{
	// PropertyList, the reader beside the writer, stays out of the build (it needs the encrypted form's
	// decoder, which is not in the code), so the written list is read back with plist-cil.
	[Fact]
	public void PropertyListWriterOutputReadsBackEqual()
	{
		byte[] data = new byte[40];
		new Random(3).NextBytes(data);
		var inner = new Dictionary<string, object> { { "deep", "é unicode" } };
		var root = new Dictionary<string, object> {
			{ "name", "sled" }, { "small", 7 }, { "negative", -5 }, { "big", 5000000000L },
			{ "half", 1.5 }, { "tenth", 0.1 }, { "when", new DateTime(2016, 3, 4, 5, 6, 7, DateTimeKind.Utc) },
			{ "data", data }, { "list", new object[] { "a", 1, inner, new object[] { true, false } } }, { "dict", inner },
		};
		var stream = new MemoryStream();
		PropertyListWriter.WriteObjectToStream(root, stream);
		Assert.Equal(root, PropertyListParser.Parse(stream.ToArray()).ToObject());
	}

	[Fact]
	public void Base116RoundTripsEveryByteLength()
	{
		var random = new Random(7);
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
		Assert.Equal(-2, converter.ToInt16(new byte[] { 0xff, 0xfe }, 0));
		Assert.Equal(-123456789012L, converter.ToInt64(converter.GetBytes(-123456789012L), 0));
		Assert.Equal(int.MinValue, converter.ToInt32(converter.GetBytes(int.MinValue), 0));
	}
}
