/*
 * Encodes a tree of .NET values (null, bool, integers, floats, doubles, DateTime, byte[], string,
 * IList and Dictionary<string, object>) as a binary property list. The constructor flattens the
 * tree in breadth-first order into the objects list, with the root at index 0. Equal scalar values
 * share one index through globalObjectTable; containers are never shared. WriteToStream then
 * writes each object in index order, records its start in offsetTable through the running
 * currentOffset, and uses writtenCount to map each container reference to its index. It ends with
 * the offset table and the 32-byte trailer.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Globalization; // for DateTime.ToString

namespace Rebar.Util
{
	public class PropertyListWriter
	{
		/// <summary>
		/// Next object index not yet referenced by any container; the root at index 0 is never
		/// referenced, so counting starts at 1.
		/// </summary>
		int writtenCount = 1;

		/// <summary>
		/// Maps each deduplicated scalar to its index in objects, using Equals and GetHashCode.
		/// </summary>
		Dictionary<object, int> globalObjectTable = new Dictionary<object,int>();
		IList objects = new List<object>();

		/// <summary>
		/// Stands in for null, which cannot be a dictionary key; writeObject writes it as the 0x00
		/// marker.
		/// </summary>
		DBNull NULL = DBNull.Value;

		public PropertyListWriter (object obj)
		{
			AppendObject (obj);

			// objects.Count is read again on every pass, so children appended by CollectObjects
			// are visited in turn, giving breadth-first order.
			for (int i = 0; i < objects.Count; i++) {
				CollectObjects (objects[i]);
			}
		}
		
		static readonly DateTime Epoch = new DateTime (2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		
		public static void WriteObjectToStream (object o, Stream stream)
		{
			PropertyListWriter plw = new PropertyListWriter (o);
			plw.WriteToStream (stream);
		}
		
		private void AppendObject (object o) 
		{
			objects.Add (o);
		}
		
		private void AppendObjectIfNecessary (object o)
		{

			// byte[] is an IList, so byte arrays also take this branch and are never shared.
			if(o is Dictionary<string,object> || o is IList) {
				// We can't write dictionaries as keys, so we don't dedupe them.
				AppendObject(o);
			} else {
				if (o == null) {
					o = NULL;
				}
				if (!globalObjectTable.ContainsKey (o)) {
					globalObjectTable[o] = objects.Count;
					AppendObject (o);
				}
			}
		}
		
		// Collect the children of an object, allocating each distinct value
		// only one time and referencing it afterwards.
		private void CollectObjects(object o) {
			// We can't write dictionaries as keys, so we don't dedupe them.
			if(o is Dictionary<string,object>) {
				// Keys are collected before values, matching the order in which writeObject writes
				// key references and then value references.
				Dictionary<string, object> casted = (Dictionary<string, object>) o;
				foreach (string key in casted.Keys) {
					AppendObjectIfNecessary(key);
				}
				foreach (object value in casted.Values) {
					AppendObjectIfNecessary(value);
				}
			}
			// in collectObject, unlike appendObject, we process the members of lists (data is written whole).
			else if(o is IList && !(o is byte[])) {
				// Elements are collected in list order, which is the order WriteReference later
				// sees them.
				IList casted = (IList) o;
				foreach (object child in casted) {
					AppendObjectIfNecessary(child);
				}
			}
		}
		
		//Be mindful of binary words: We use three word sizes here
		//8 bits: byte type header, location offset table entry size
		//16 bits: Location offset table index
		//64 bits: Header data, object count, locations in file
		public void WriteToStream (Stream outputStream)
		{
			BinaryWriter writer = new BinaryWriter (outputStream);
			writer.Write (Encoding.UTF8.GetBytes ("bplist00"));

			// The largest index is Count - 1, e.g. 300 objects need 2-byte references.
			referenceSize = GetBytesNeededForInt (objects.Count - 1);

			for(int o=0; o < objects.Count; o++) {
				writeObject(writer, o);
			}
			
			// type (8 bits, 4 MSB = 0)
			// number of objects (8 bits, 4 MSB = 0)
			// top object (8 bits, 4 MSB = 0)
			// offset table offset (64 bits)
			
			byte table_size = GetBytesNeededForInt (offsetTable[objects.Count - 1]);
			// Offsets only grow, so the last entry is the largest and sets the width of every
			// entry.
			for (int o = 0; o < objects.Count; o++) {
				writeLong(writer, offsetTable[o], table_size);
			}
			
			// 6 padding bytes and the two sizes open the trailer, so the reader's Length - 26
			// lands on table_size.
			byte[] tablePtrMetadata=new byte[]{0,0,0,0,0,0,
				table_size, //Bytes in table entry
				referenceSize, //Bytes in reference table entry
			};
			
			writer.Write(tablePtrMetadata);
			
			
			writeLong(writer, objects.Count, 8);
			writeLong(writer, 0, 8);
			// After the objects and the table, currentOffset is the start of the offset table; the
			// top object is index 0.
			writeLong(writer, currentOffset, 8);
			
		}

		/// <summary>
		/// Starts at 8 to count the header; each branch in writeObject must add exactly the bytes
		/// it writes, or later offsets point at the wrong place.
		/// </summary>
		long currentOffset = 8;
		List<long> offsetTable = new List<long>();
		byte referenceSize;

		/// <summary>
		/// Counts bytes up to the highest non-zero one, treating the value as unsigned, so 0 gives
		/// 1, 300 gives 2 and a negative value gives 8.
		/// </summary>
		byte GetBytesNeededForInt(long count) {
			byte container = 0;
			do {
				container++;
				count = (long)((ulong)count >> 8);
			} while (count != 0);
			return container;
		}
		
		/// <summary>
		/// Returns the index of the lowest set bit, which is the base-2 logarithm for the powers of
		/// two passed here.
		/// </summary>
		static int log2(int value) {
			for(int step=0;step<31;step++) {
				if((value>>step & 1) != 0) {
					return step;
				}
			}
			return int.MinValue;
		}
		
		/// <summary>
		/// Writes an integer object: e.g. 70000 needs 3 bytes, rounded up to 4, so the marker is
		/// 0x12 followed by 4 bytes, and currentOffset grows by 5.
		/// </summary>
		void writeVariableLengthLong(BinaryWriter writer, long value) {
			//We are ignoring negative numbers ever being used by a PropertyList
			int bitsNeeded = GetBytesNeededForInt (value);

			//iOS spec - integers are stored in the smallest a size possible.
			//and must round up to the next power of two.
			bitsNeeded = UnityEngine.Mathf.NextPowerOfTwo(bitsNeeded);
			
			byte header = (byte) (log2 (bitsNeeded) & 15);
			
			writer.Write((byte)(0x10 | header));
			writeLong(writer, value, bitsNeeded);
			
			//Part of the first byte we use adds to our quantity in bytes.
			currentOffset += bitsNeeded + 1;
			
		}
		
		void writeObject (BinaryWriter writer, int i) {
			//This should be an append, or a replace in place for writing order
			//this doesn't isolate the invariant well in case I tweak things.
			

			if (offsetTable.Count > i) {
				// offsetTable is filled strictly in index order; a gap throws.
				offsetTable [i] = currentOffset;
			} else if(offsetTable.Count == i) {
				offsetTable.Add (currentOffset);
			} else {
				throw new Exception ("Writing out of order");
			}
			
			
			object o = objects[i];
			
			// Reference comparison works because DBNull.Value is a single instance.
			if (o == NULL) {
				writer.Write((byte)0x00);
				currentOffset += 1;
			} else if (o is Boolean) {
				if ((Boolean)o == true) {
					writer.Write((byte)0x09);
				} else {
					writer.Write((byte)0x08);
				}
				currentOffset += 1;
			} else if(o is long || o is int || o is short || o is byte || 
				o is uint || o is ushort || o is sbyte // the unsigned 32 bit and the 16 and 8 bit numbers can all fit in 64 bit signed
			) {
				// All these types fit in a signed 64-bit value, so they share the integer
				// encoding.
				long value = Convert.ToInt64(o);
				writeVariableLengthLong(writer, value);
			}
			else if(o is ulong) {
				// cast to long will wrap around, we want to prevent that.
				// signed max (63 bit) -> unsigned max (64 bit) numbers are represented fine
				// with a cast, all others wrap around to negative.
				long value = (long) (ulong) o;
				writeVariableLengthLong(writer, value);
			}
			else if (o is float) {
				float floatValue = (float)o;
				writer.Write ((byte) 0x22);
				writer.Write (reverse(BitConverter.GetBytes (floatValue)));
				currentOffset += 1 + 4;
			} else if (o is double) {
				double doubleValue = (double)o;
				// A double that survives a round trip through float is stored in 4 bytes, e.g.
				// 0.5, while 0.1 keeps all 8.
				if((float)doubleValue == doubleValue) {
					writer.Write ((byte) 0x22);
					writer.Write (reverse(BitConverter.GetBytes ((float)doubleValue)));
					currentOffset += 1 + 4;
				} else {
					writer.Write ((byte) 0x23);
					writer.Write (reverse(BitConverter.GetBytes (doubleValue)));
					currentOffset += 1 + 8;
				}
			} else if (o is DateTime) {
				DateTime dateTime = (DateTime) o;
				
				writer.Write ((byte) 0x33);
				double dateTimeSeconds = PListDateFromDateTime(dateTime);
				// The raw bits of the double are written big-endian through writeLong.
				long rawDateTime = BitConverter.ToInt64(BitConverter.GetBytes (dateTimeSeconds), 0);
				writeLong (writer, rawDateTime, 8);
				
				currentOffset += 9;
			} else if (o is byte[]) {
				byte[] byteArray = (byte[]) o;
				// Lengths up to 14 fit in the marker nibble; 15 or more write 0x4F and then the
				// length as an integer object.
				int tagBits = byteArray.Length;
				if (tagBits > 0xF) {
					tagBits = 0xF;
				}
				writer.Write ((byte)(0x40 | tagBits));
				currentOffset += 1;
				
				if (tagBits == 0xF) {
					writeVariableLengthLong(writer, byteArray.Length);
				}
				
				writer.Write (byteArray);
				currentOffset += byteArray.Length;
			}
			else if (o is string) {
				string str = (string)o;
				byte[] stringBytes = Encoding.ASCII.GetBytes (str);
				
				// Encoding.ASCII turns each non-ASCII character into '?', so "é" decodes back as
				// "?" and falls through to the UTF-16 branch.
				if (Encoding.UTF8.GetString(stringBytes, 0, stringBytes.Length).Equals(str)) {
                    int tagbits=stringBytes.Length;
                    if (tagbits>0xF) {
                        tagbits = 0xF;
                    }
                    writer.Write((byte)(0x50 | tagbits));
                    currentOffset += 1; //1 byte tag
                    
                    if (tagbits == 0xF) {
                    	writeVariableLengthLong(writer, stringBytes.Length);
                    }
                    writer.Write(stringBytes);
                    currentOffset+=stringBytes.Length;
				} else {
					byte[] stringUnicodeBytes = Encoding.BigEndianUnicode.GetBytes (str);
					// The count is UTF-16 code units, matching what the reader doubles to get the
					// byte count.
					int tagbits=stringUnicodeBytes.Length / 2;
                    
                    if (tagbits>0xF) {
                        tagbits=0xF;
                    }
                    
                    
                    //Apple docs say length is the byte length break down. Nope, it's length in characters.
                    writer.Write((byte)(0x60 | tagbits));
                    currentOffset+=1;
                    if (tagbits==0xF) {
                        writeVariableLengthLong(writer, stringUnicodeBytes.Length / 2);
                    }
                    
                    writer.Write(stringUnicodeBytes);
                    
                    currentOffset+=stringUnicodeBytes.Length;
				}
			}
			else if (o is IList) {
				
				IList list = (IList)o;
				int tagbits = list.Count;
				
				
				if (tagbits>0xF) {
					tagbits = 0xF;
				}
				writer.Write ((byte)(0xA0 | tagbits));
				currentOffset += 1;
				
				if (tagbits == 0xF) {
					writeVariableLengthLong(writer, list.Count);
				}

				// Each element is written as a reference to its index in objects, not inline.
				foreach (object child in list) {
					WriteReference (writer, child);
				}
			}
			else if (o is Dictionary<string, object>) {
				
				Dictionary<string, object> dict = (Dictionary<string, object>)o;
				int tagbits = dict.Count;
				
				if (tagbits>0xF) {
					tagbits=0xF;
				}
				writer.Write ((byte)(0xD0 | tagbits));
				currentOffset += 1;
				
				if (tagbits == 0xF) {
					writeVariableLengthLong(writer, dict.Count);
				}
				
				// Dictionary enumerates Keys and Values in matching order, so the i-th key
				// reference pairs with the i-th value reference.
				foreach (string key in dict.Keys) {
					WriteReference(writer, key);
				}
				
				foreach (object val in dict.Values) {
					WriteReference(writer, val);
				}
				
			
			} else {
				throw new Exception ("Cannot encode object \"" + o +"\" of unknown type: " +
					o.GetType ()
				);
			}
		}
		
		public static double PListDateFromDateTime (DateTime dateTime)
		{
			return (dateTime - Epoch).TotalSeconds;
		}
		
		byte[] reverse (byte[] value) {
			for (int i = 0; i < value.Length / 2; i++) {
				byte tmp = value [i];
				value [i] = value [value.Length - i - 1];
				value [value.Length - i - 1] = tmp;
			}
			return value;
		}

		//Go back and write correct pointers to objects element
		void WriteReference (BinaryWriter writer, object o) {
			// Counted before the write so currentOffset covers the reference bytes.
			currentOffset += referenceSize;

			if ((o is Dictionary<string, object>) || (o is IList)) {
				// Containers were appended in the same order they are referenced now, so the next
				// unreferenced index must hold this exact instance; if not, an exception is
				// thrown.
				if (objects[writtenCount] != o) {
					throw new Exception ("This code is broken - reference index doesn't actually reference expected object");
				}
				writeLong (writer, writtenCount, referenceSize);
				writtenCount += 1;
			} else {
				if (o == null) {
					o = NULL;
				}
				// Scalars use their shared index; null is mapped to NULL first, as it was when
				// collected.
				int reference = globalObjectTable[o];
				if (!objects[reference].Equals(o)) {
					throw new Exception ("This code is broken - reference index doesn't actually reference expected object");
				}
				writeLong (writer, reference, referenceSize);
				// The first reference to a shared scalar moves writtenCount past its slot, so the
				// next container reference lines up with its own index.
				if (reference >=writtenCount ) {
					writtenCount = reference + 1;
				}
			}
		}

		//Writes the lowest bytes of the number in big-endian order
		void writeLong(BinaryWriter writer, long l, int bytes) {
			
			// On a little-endian host, reversing gives big-endian order, and the last bytes of the
			// array are the low-order ones, e.g. 300 with 2 bytes writes 01 2C.
			byte[] bytelValue = BitConverter.GetBytes (l);
			// BitConvert assumes I'm on Intel, so BigEndian is reverse.
			Array.Reverse (bytelValue);
			writer.Write (bytelValue, 8 - bytes, bytes);
		}
		
		/// <summary>
		/// Writes the four bytes of i from most to least significant.
		/// </summary>
		void writeInt(BinaryWriter writer, int i) {
			writer.Write ((byte)(i >> 24));
			writer.Write ((byte)(i >> 16));
			writer.Write ((byte)(i >>  8));
			writer.Write ((byte)(i & 0xFF));
		}
		
	}
}
