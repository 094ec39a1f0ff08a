/*
 * Parses a binary property list held in memory into plain .NET values: booleans, longs, floats or
 * doubles, DateTimes, byte arrays, strings, lists and string-keyed dictionaries. Every constructor
 * ends in Initialize, which checks the header, reads the trailer and offset table, then calls
 * loadObject on the top object; loadObject recurses through the object references. All objects
 * share the offsetTable, loadedObjects cache and reader, which stay alive only when deferred
 * loading is on. In that mode dictionary values become DeferredLoadObject placeholders held in a
 * DeferredLoadDictionary, and they are parsed when first read through its indexer, TryGetValue,
 * Values or enumerator.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Rebar.Sauron;
using Rebar.Util;
using System.Security.Cryptography;

namespace Rebar.Util
{
	public class PropertyList
	{
		private object root;
		private BinaryReader reader;
		/// <summary>
		/// When true, the reader and tables are kept after construction so dictionary values can be
		/// parsed on demand.
		/// </summary>
		private bool deferObjectLoading;
		/// <summary>
		/// Byte position of each object in the stream, indexed by object id; each entry is
		/// offsetSize bytes wide in the file.
		/// </summary>
		private long[] offsetTable;
		/// <summary>
		/// Cache of parsed objects by id, so an object referenced many times is parsed once and
		/// shared.
		/// </summary>
		private object[] loadedObjects;
		/// <summary>
		/// Width in bytes of each object reference inside arrays and dictionaries, taken from the
		/// trailer.
		/// </summary>
		private int referenceSize;
		
		public PropertyList(Stream InStream)
		: this(InStream, false)
		{
		}
		
		/// <summary>
		/// A MemoryStream is parsed in place; any other stream is first copied into a new
		/// MemoryStream in 16 KB chunks, so non-seekable input still allows the random access the
		/// trailer and offset table need.
		/// </summary>
		public PropertyList(Stream InStream, bool DeferLoading) {
			if (InStream is MemoryStream) {
				deferObjectLoading = DeferLoading;
				this.Initialize((MemoryStream)InStream);
			}
			else {
				deferObjectLoading = DeferLoading;
				byte[] readBuf = new byte[16384];
				MemoryStream data = new MemoryStream();
				int read = 0;
				while ((read = InStream.Read(readBuf, 0, readBuf.Length)) > 0) {
					data.Write(readBuf, 0, read);
				}
				// The source stream is closed here only in the copy path; a MemoryStream passed in
				// is handed over to the reader instead.
				InStream.Close();
				Initialize(data);
			}
		}
		
		public PropertyList(byte[] data, int offset, int length)
		: this(data, offset, length, false)
		{
		}
		
		/// <summary>
		/// The slice is wrapped without copying and marked non-writable, and position 0 of the
		/// wrapper is the given offset.
		/// </summary>
		public PropertyList(byte[] data, int offset, int length, bool DeferLoading)
		: this(new MemoryStream(data, offset, length, false), DeferLoading)
		{
		}
		
		public PropertyList(MemoryStream data, bool DeferLoading) {
			deferObjectLoading = DeferLoading;
			Initialize(data);
		}

		public PropertyList(string filePath, string encryptionKey)
		: this(File.ReadAllBytes(filePath), encryptionKey)
		{
		}

		/// <summary>
		/// With a null key the bytes are parsed as they are; if decryption throws or returns null,
		/// the raw bytes are parsed instead, so the header check in Initialize decides whether the
		/// input is usable.
		/// </summary>
		public PropertyList(byte[] data, string encryptionKey) {

			deferObjectLoading = false;

			byte[] cleanData = data;
			if (encryptionKey != null)
			{
				try
				{
					cleanData = EncryptionUtil.DecryptThenDecompressData(data, encryptionKey);
				}
				catch (Exception e)
				{
					Rebar.Sauron.Sauron.Instance.LogVerbose("Exception while decrypting data: " + e);
				}

				if (cleanData == null)
				{
					cleanData = data;
				}
			}

			Initialize(new MemoryStream(cleanData, 0, cleanData.Length, false));
			
		}

		/// <summary>
		/// Dates in the format count seconds from this UTC epoch.
		/// </summary>
		static readonly DateTime Epoch = new DateTime (2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private void Initialize(MemoryStream dataStream) {
			// Rewinding is needed because the copying constructor leaves the position at the end
			// of the stream.
			dataStream.Position = 0;
			
			reader = new BinaryReader (dataStream);
			
			string magic = new string (reader.ReadChars (8));
			// start-marker "bplist00"
			if (!magic.Equals("bplist00")) {
				throw new Exception("Unsupported File Format");
			}
			
			// Read Trailer
			dataStream.Position = dataStream.Length - 26;
			// The trailer is the last 32 bytes, and its first 6 are padding, so reading from
			// Length - 26 starts at the offset-entry size, then the reference size, followed by
			// three 8-byte big-endian values: object count, top object id and offset-table
			// position.
			byte offsetSize = reader.ReadByte ();
			referenceSize = reader.ReadByte ();
			
			long objCount = readLong(reader, 8);
			// Ids and array indexes are ints, so larger counts cannot be addressed.
			if (objCount > int.MaxValue) {
				throw new Exception("Property lists with more than 2 billion values are not supported");
			}
			
			long topObject = readLong(reader, 8);
			long offsetTableOffset = readLong(reader, 8);
			
			dataStream.Position = offsetTableOffset;
			
			// Read offset table
			offsetTable = readOffsetTable(reader, offsetSize, objCount);
			
			// Each slot stays null until its object is parsed or a placeholder is stored in it.
			loadedObjects = new object[objCount];

			// Forcing the root means it is never a placeholder, even when loading is deferred.
			root = loadObject((int)topObject, true);
			
			// Without deferral every object has already been parsed, so the tables are dropped and
			// the reader is closed (which also closes its stream).
			if (!deferObjectLoading) {
				offsetTable = null;
				loadedObjects = null;
				
				reader.Close();
				reader=null;
			}
			
		}
		
		public object RootObject {
			get {
				return root;
			}
		}
		
		/// <summary>
		/// Returns the cached object for id, parsing it on first use. The marker byte's high nibble
		/// selects the type and the low nibble holds a size or count. When force is false and
		/// deferral is on, an unparsed object becomes a DeferredLoadObject placeholder instead.
		/// </summary>
		private object loadObject(int id, bool force) {
			// A forced request for a slot that holds a placeholder parses the real value through
			// the placeholder.
			if (force && loadedObjects [id] is DeferredLoadObject) {
				return ((DeferredLoadObject)loadedObjects [id]).realize ();
			}
			if (loadedObjects [id] == null) {
				// Only dictionary values are requested unforced, so only they are ever deferred.
				if(deferObjectLoading && !force) {
					loadedObjects [id] = new DeferredLoadObject (id, this);
					return loadedObjects[id];
				}
				
				// Each object is read by seeking to its own offset, so the order of parsing does
				// not depend on the order in the file.
				reader.BaseStream.Position = offsetTable [id];
				int type = reader.ReadByte ();
				int typeMask = type & 0xF0;
				switch (typeMask) {
				case 0: {
					switch (type) {
					case 0x08:
						loadedObjects [id] = false;
						break;
					case 0x09:
						loadedObjects [id] = true;
						break;
					case 0x00:
						loadedObjects[id] = null;
						break;
					case 0x0F:
						// fill byte
						break;
					}
					break;
				}
				case 0x10: {
					// integer
					int length = (int)Math.Pow (2, type & 0x0F);
					
					// The low nibble is a power of two: 0x13 gives 2^3 = 8 bytes. Sizes above 8
					// are not read and give 0.
					if (length > 8) {
						loadedObjects[id] = 0;
					} else {
						long longValue = readLong (reader, length);
						loadedObjects[id] = longValue;
					}
					break;
				}
				case 0x20: {
					// real
					int rlength = (int)Math.Pow (2, type & 0x0F);
					// 0x22 is a 4-byte float and 0x23 an 8-byte double, both stored big-endian and
					// reversed for BitConverter; other sizes give 0.
					switch(rlength) {
						case 8:
							loadedObjects[id] = BitConverter.ToDouble (EndianUtil.Reverse (reader.ReadBytes (8)), 0);
							break;
						case 4:
							loadedObjects[id] = BitConverter.ToSingle (EndianUtil.Reverse (reader.ReadBytes (4)), 0);
							break;
						default:
							loadedObjects [id] = 0; 
							break;
					}
					break;
				}
				case 0x30: {
					// date
					if (type != 0x33) {
						// Only the 8-byte date marker 0x33 is read; any other date marker gives
						// default(DateTime).
						loadedObjects[id] = default(DateTime);
					}
					else {
						double seconds = BitConverter.ToDouble (EndianUtil.Reverse (reader.ReadBytes (8)), 0);
						loadedObjects[id] = DateTimeFromPListDate(seconds);
					}
					break;
				}
				case 0x40: {
					// data
					int length = type & 0x0F;
					// A nibble of 0x0F means the length does not fit in 4 bits and follows as an
					// integer object, e.g. 0x4F 0x10 0x14 is 20 data bytes.
					if (length == 0x0F) {
						length = (int)readVariableLengthLong (reader);
					}
					byte[] data = new byte[length];
					reader.Read (data, 0, length);
					loadedObjects[id] = data;
					break;
				}
				case 0x50: {
					// ascii string
					int length = type & 0x0F;
					if (length == 0x0F) {
						length = (int)readVariableLengthLong (reader);
					}
					byte[] buffer = reader.ReadBytes (length);
					// The byte count comes from the marker; ASCII bytes decode the same under
					// UTF-8.
					loadedObjects[id] = Encoding.UTF8.GetString (buffer, 0, length);
					break;
				}
				case 0x60: {
					// unicode string
					int length = type & 0x0F;
					if (length == 0x0F) {
						length = (int)readVariableLengthLong (reader);
					}
					// The length counts UTF-16 code units, so twice that many big-endian bytes are
					// read.
					byte[] buffer = reader.ReadBytes (length * 2);
					loadedObjects[id] = Encoding.BigEndianUnicode.GetString (buffer);
					break;
				}
				// UID objects are not decoded and become the number 0.
				case 0x80: {
					// uid
					loadedObjects[id] = 0;
					break;
				}
				case 0xA0:
				// Both markers are read as ordered lists; every element is parsed forced.
				case 0xC0: {
					// array
					int count = type & 0x0F;
					if (count == 0x0F) {
						count = (int)readVariableLengthLong (reader);
					}
					int[] refs = new int[count];
					
					for (int i = 0; i < count; i++) {
						refs [i] = (int)readLong (reader, referenceSize);
					}
					
					IList<object> array = new List<object> ();
					// The list is cached before its elements are parsed, so an element that refers
					// back to this list gets the same instance instead of recursing without end.
					loadedObjects[id] = array;
					for (int i = 0; i < count; i++) {
						array.Add (loadObject (refs [i], true));
					}
					
					break;
				}
				case 0xD0: {
					// Keys and values are loaded separately, so the keys are loaded
					// immediately while loading of values can be deferred until they
					// are requested if the PList is loaded with deferred parsing.

					// dict
					int count = type & 0x0F;
					if (count == 0x0F) {
						count = (int)readVariableLengthLong (reader);
					}
					int[] keyRefs = new int[count];
					int[] valRefs = new int[count];
					
					for (int i = 0; i < count; i++) {
						keyRefs [i] = (int)readLong (reader, referenceSize);
					}
					for (int i = 0; i < count; i++) {
						valRefs [i] = (int)readLong (reader, referenceSize);
					}
					
					// The dictionary is cached before its entries load for the same reason as
					// arrays, and it is a DeferredLoadDictionary when deferral is on.
					IDictionary<string, object> dict = MakeHashtableOfCapacity (count);				loadedObjects[id] = dict;

					// load key objects first
					for (int i = 0; i < count; i++) {
						loadObject(keyRefs[i], true);
					}

					// load values, deferred if deferred parsing is enabled
					for (int i = 0; i < count; i++) {
						loadObject(valRefs[i], false);						
					}

					// register the entries whose keys are strings
					for (int i = 0; i < count; i++) {
						// Keys are read from the cache because loadObject returns a placeholder
						// for deferred values, and the placeholder itself is what gets stored.
						// Entries whose key is not a string are skipped, and a repeated key keeps
						// its last value.
						object key = loadedObjects[keyRefs[i]];
						if(key is string) {
							dict[key as string] = loadedObjects[valRefs[i]];
						}
					}

					break;

				}
				}
			}
			return loadedObjects [id];
		}

		/// <summary>
		/// Gives the DateTime a value would have after being written as seconds and parsed back, so
		/// values can be compared with ones that have been through a file.
		/// </summary>
		public static DateTime NearestPListDateTime (DateTime dateTime)
		{
			return DateTimeFromPListDate (PropertyListWriter.PListDateFromDateTime (dateTime));
		}
		
		private static DateTime DateTimeFromPListDate (double secondsAfterJan1st2001)
		{
			return Epoch + TimeSpan.FromSeconds (secondsAfterJan1st2001);
		}
		
		private long[] readOffsetTable(BinaryReader reader, byte offsetSize, long objCount) {
			long[] table = new long[objCount];
			for (int i = 0; i < objCount; i++) {
				table[i] = readLong(reader, offsetSize);
			}
			
			return table;
		}
		
		/// <summary>
		/// Reads a big-endian unsigned value of the given width. Reversing lets BitConverter read
		/// it on a little-endian host; the 8-byte case is read as signed.
		/// </summary>
		private long readLong(BinaryReader reader, int length) {
			byte[] needsReverseIfLittleEndian = reader.ReadBytes (length);
			Array.Reverse (needsReverseIfLittleEndian);

			switch (length) {
				case 1:
					return (int) needsReverseIfLittleEndian[0];
				case 2:
					return BitConverter.ToUInt16 (needsReverseIfLittleEndian, 0);
				case 4:
					return BitConverter.ToUInt32 (needsReverseIfLittleEndian, 0);
				case 8:
				    return BitConverter.ToInt64(needsReverseIfLittleEndian, 0);
				default:

					// Other widths undo the reversal and build the value one byte at a time from
					// the most significant byte, e.g. 01 02 03 gives 0x010203 = 66051.
					Array.Reverse (needsReverseIfLittleEndian);

					long result = 0;
					for (int i = 0; i < length; i++) {
						result = result << 8;
						result |= (int)needsReverseIfLittleEndian[i];
					}
					return result;
			}
		}
		
		/// <summary>
		/// Reads the integer object that follows a 0x_F size nibble. Any non-integer marker, or a
		/// size above 8 bytes, gives 0.
		/// </summary>
		private long readVariableLengthLong(BinaryReader reader) {
			int type = reader.ReadByte ();
			
			if ((type & 0xF0) != 0x10) {
				return 0;
			}
			
			int length = type & 0x0F;
			length = (int)Math.Pow (2, length);
			
			if (length > 8) {
				return 0;
			}
			return readLong(reader, length);
		}

		/// <summary>
		/// Overridable so a subclass can choose the dictionary type; deferred mode needs
		/// DeferredLoadDictionary so that placeholders are realized on read.
		/// </summary>
		protected virtual IDictionary<string, object> MakeHashtableOfCapacity(int count)
		{
			if(deferObjectLoading) {
				return new DeferredLoadDictionary(count);
			}
			else {
				return new Dictionary<string,object>(count);
			}
		}

		/// <summary>
		/// Placeholder for an unparsed dictionary value; it keeps a reference to its PropertyList,
		/// so the reader stays open for as long as any placeholder can be realized.
		/// </summary>
		private class DeferredLoadObject
		{

			private object actualObject;
			private int id;
			private PropertyList owner;

			public DeferredLoadObject (int id, PropertyList owner)
			{
				this.id = id;
				this.owner = owner;
			}

			public object realize() {
				if (actualObject == null) {
					try
					{
						// The slot is cleared first; otherwise the forced loadObject would find
						// this placeholder and call realize again. An exception leaves
						// actualObject null, so null is returned and a later call tries again.
						owner.loadedObjects[id] = null;
						actualObject = owner.loadObject (id, true);
					}
					catch (Exception) {}						
				}
				return actualObject;
			}
		}

		/// <summary>
		/// Dictionary returned in deferred mode; on every read path it swaps a placeholder for its
		/// parsed value and stores the parsed value back, so each value is parsed at most once.
		/// </summary>
		public class DeferredLoadDictionary: IDictionary<string, object>
		{

			private Dictionary<string, object> wrapped;

			public DeferredLoadDictionary() {
				wrapped = new Dictionary<string,object>();
			}

			public DeferredLoadDictionary(int count) {
				wrapped = new Dictionary<string,object>(count);
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
			{
				return GetEnumerator ();
			}

			#region IDictionary implementation

			/// <summary>
			/// Uses indexer assignment, so adding an existing key replaces its value instead of
			/// throwing.
			/// </summary>
			public virtual void Add (string key, object value)
			{
				wrapped [key] = value;
			}

			public virtual bool ContainsKey (string key)
			{
				return wrapped.ContainsKey (key);
			}

			public ICollection<string> Keys {
				get {
					return wrapped.Keys;
				}
			}

			#endregion

			public virtual bool Remove (string key)
			{
				return wrapped.Remove (key);
			}

			#region IDictionary implementation

			/// <summary>
			/// Returns true for a present key even when the placeholder realized to null.
			/// </summary>
			public virtual bool TryGetValue (string key, out object value)
			{
				bool result = wrapped.TryGetValue(key, out value);
				if (result && value is DeferredLoadObject) {
					value = ((DeferredLoadObject)value).realize ();
					wrapped[key]=value;
				}
				return result;
			}

			public ICollection<object> Values {
				get {
					// The keys are copied to a list first because each read through the indexer
					// can write back into wrapped while it is being enumerated; all values get
					// parsed.
					return wrapped.Keys.ToList ().Select (k => this[k]).ToList ();
				}
			}

			public virtual object this [string key] {
				get {
					object value = wrapped[key];
					if(value is DeferredLoadObject) {
						value = ((DeferredLoadObject)value).realize();
						// Goes through the setter, which replaces the placeholder in wrapped.
						this[key]=value;
					}
					return value;
				}
				set {
					wrapped[key] = value;
				}
			}

			#endregion

			#region ICollection implementation

			public virtual void Add (KeyValuePair<string, object> item)
			{
				wrapped.Add (item.Key, item.Value);
			}

			public virtual void Clear ()
			{
				wrapped.Clear ();
			}

			public bool Contains (KeyValuePair<string, object> item)
			{
				return wrapped.Contains (item);
			}

			public void CopyTo (KeyValuePair<string, object>[] array, int arrayIndex)
			{
				// Iterates this dictionary's own enumerator, so every value is parsed before it is
				// copied.
				foreach (KeyValuePair<string, object> pair in this) array [arrayIndex++] = pair;
			}

			public int Count {
				get {
					return wrapped.Count;
				}
			}

			public virtual bool IsReadOnly {
				get {
					return false;
				}
			}

			public virtual bool Remove (KeyValuePair<string, object> item)
			{
				// Compares by reference against the stored value, which can still be a
				// placeholder; the lookup throws if the key is absent.
				if (wrapped [item.Key] == item.Value) {
					wrapped.Remove (item.Key);
					return true;
				} else {
					return false;
				}
			}

			#endregion

			#region IEnumerable implementation

			public IEnumerator<KeyValuePair<string, object>> GetEnumerator ()
			{
				return wrapped.Keys.ToList ().Select (k => new KeyValuePair<string, object> (k, this[k])).GetEnumerator ();
			}

			#endregion




		}
	}
}
