/*
 * Turns an object tree into a byte stream and back: one format byte, then one tagged entry for the
 * root, where container and object entries hold further tagged entries. Writer and Reader mirror
 * each other, so whatever Writer emits in a given order Reader must consume in that same order,
 * including the per-stream type table both build as types first appear. Reader checks each type
 * name with Allowed before creating anything of it, and Deserialize turns any failure into a
 * SerializationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;

namespace Rebar.Saving.SerializationReflection
{
	/// <summary>
	/// Writes a tree of save objects to bytes and back. Lists, dictionaries and arrays are written
	/// by their entries; other types that implement ISerializable through GetObjectData, read back
	/// through their (SerializationInfo, StreamingContext) constructor; any other
	/// object by the members SerializedMembers gives for its type. Each object carries its type, so
	/// a field declared as a base type gets its derived type back. Shared references are written
	/// once per use, and cycles are not supported.
	/// </summary>
	public static class SaveDataFormatter
	{
		/// <summary>
		/// Written first by Serialize; Deserialize rejects data whose first byte differs, so data
		/// written under another value does not load.
		/// </summary>
		private const byte FormatVersion = 1;

		/// <summary>
		/// Each tag is stored as its byte value, so the order of these names is the stream's
		/// encoding; moving or inserting one changes how existing data is read.
		/// </summary>
		private enum Tag : byte
		{
			Null, Bool, Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double, Decimal, Char, String,
			DateTime, TimeSpan, Enum, Bytes, Array, List, Dictionary, Serializable, Object
		}

		/// <summary>
		/// The same context goes to GetObjectData when writing and to the deserializing constructor
		/// when reading.
		/// </summary>
		private static readonly StreamingContext Context = new StreamingContext(StreamingContextStates.Persistence);

		public static byte[] Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
				{
					writer.Write(FormatVersion);
					new Writer(writer).Write(obj);
				}
				// MemoryStream.ToArray still works after the writer has been disposed, and
				// disposing the writer has flushed it.
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Throws SerializationException when the bytes are not a save written by Serialize.
		/// </summary>
		public static object Deserialize(byte[] bytes)
		{
			try
			{
				using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
				{
					// An empty array makes ReadByte throw EndOfStreamException, which ends up
					// wrapped as a SerializationException below.
					if (reader.ReadByte() != FormatVersion)
					{
						throw new SerializationException("Unknown save format");
					}
					return new Reader(reader).Read();
				}
			}
			catch (SerializationException)
			{
				// Rethrown as is, so the format's own errors are not wrapped a second time.
				throw;
			}
			catch (Exception e)
			{
				// Covers truncated data, bad indexes, failed casts and exceptions thrown by
				// constructors; the original stays as the inner exception.
				throw new SerializationException("Save data could not be read: " + e.Message, e);
			}
		}

		private class Writer
		{
			private readonly BinaryWriter writer;
			/// <summary>
			/// Maps each type to the position at which it was first written; Reader's list fills in
			/// the same order.
			/// </summary>
			private readonly Dictionary<Type, int> types = new Dictionary<Type, int>();

			public Writer(BinaryWriter writer)
			{
				this.writer = writer;
			}

			private void WriteType(Type type)
			{
				int index;
				if (types.TryGetValue(type, out index))
				{
					// Stored as index plus one because 0 marks a new name. Example: the first type
					// written gets index 0 and is written as 0 plus its name; its next use writes
					// 1, and Reader maps 1 back to types[0].
					writer.Write(index + 1);
					return;
				}
				// A type is named once per stream; later uses give its number.
				types[type] = types.Count;
				// The index given above is the count before adding, matching the position Reader's
				// list will give the type.
				writer.Write(0);
				writer.Write(type.AssemblyQualifiedName);
			}

			public void Write(object obj)
			{
				if (obj == null)
				{
					writer.Write((byte)Tag.Null);
					return;
				}
				Type type = obj.GetType();
				// Checked before the type code, because GetTypeCode of an enum returns its
				// underlying type's code; the value is widened to Int64 whatever its underlying
				// type.
				if (type.IsEnum)
				{
					writer.Write((byte)Tag.Enum);
					WriteType(type);
					writer.Write(Convert.ToInt64(obj));
					return;
				}
				switch (Type.GetTypeCode(type))
				{
					case TypeCode.Boolean: writer.Write((byte)Tag.Bool); writer.Write((bool)obj); return;
					case TypeCode.Byte: writer.Write((byte)Tag.Byte); writer.Write((byte)obj); return;
					case TypeCode.SByte: writer.Write((byte)Tag.SByte); writer.Write((sbyte)obj); return;
					case TypeCode.Int16: writer.Write((byte)Tag.Int16); writer.Write((short)obj); return;
					case TypeCode.UInt16: writer.Write((byte)Tag.UInt16); writer.Write((ushort)obj); return;
					case TypeCode.Int32: writer.Write((byte)Tag.Int32); writer.Write((int)obj); return;
					case TypeCode.UInt32: writer.Write((byte)Tag.UInt32); writer.Write((uint)obj); return;
					case TypeCode.Int64: writer.Write((byte)Tag.Int64); writer.Write((long)obj); return;
					case TypeCode.UInt64: writer.Write((byte)Tag.UInt64); writer.Write((ulong)obj); return;
					case TypeCode.Single: writer.Write((byte)Tag.Single); writer.Write((float)obj); return;
					case TypeCode.Double: writer.Write((byte)Tag.Double); writer.Write((double)obj); return;
					case TypeCode.Decimal: writer.Write((byte)Tag.Decimal); writer.Write((decimal)obj); return;
					case TypeCode.Char: writer.Write((byte)Tag.Char); writer.Write((char)obj); return;
					case TypeCode.String: writer.Write((byte)Tag.String); writer.Write((string)obj); return;
					// ToBinary keeps the DateTimeKind, which FromBinary restores on reading.
					case TypeCode.DateTime: writer.Write((byte)Tag.DateTime); writer.Write(((DateTime)obj).ToBinary()); return;
				}
				// TimeSpan has TypeCode.Object, so it falls past the switch.
				if (obj is TimeSpan)
				{
					writer.Write((byte)Tag.TimeSpan);
					writer.Write(((TimeSpan)obj).Ticks);
				}
				else if (obj is byte[])
				{
					// Tested before general arrays, so a byte array is written as a length and raw
					// bytes instead of one tagged entry per byte.
					byte[] bytes = (byte[])obj;
					writer.Write((byte)Tag.Bytes);
					writer.Write(bytes.Length);
					writer.Write(bytes);
				}
				else if (type.IsArray)
				{
					Array array = (Array)obj;
					writer.Write((byte)Tag.Array);
					// Only the element type is stored; Reader rebuilds the array with
					// Array.CreateInstance from it and the length.
					WriteType(type.GetElementType());
					writer.Write(array.Length);
					foreach (object entry in array)
					{
						Write(entry);
					}
				}
				else if (obj is IDictionary)
				{
					// Tested before IList; each entry is written key first, then value, in the
					// dictionary's enumeration order.
					IDictionary dictionary = (IDictionary)obj;
					writer.Write((byte)Tag.Dictionary);
					// The full dictionary type is stored so Reader can create it and learn its key
					// and value types.
					WriteType(type);
					writer.Write(dictionary.Count);
					foreach (DictionaryEntry entry in dictionary)
					{
						Write(entry.Key);
						Write(entry.Value);
					}
				}
				else if (obj is IList)
				{
					IList list = (IList)obj;
					writer.Write((byte)Tag.List);
					WriteType(type);
					writer.Write(list.Count);
					foreach (object entry in list)
					{
						Write(entry);
					}
				}
				else if (obj is ISerializable)
				{
					// Entries are written with their names in the order GetObjectData added them.
					SerializationInfo info = new SerializationInfo(type, new Converter());
					((ISerializable)obj).GetObjectData(info, Context);
					writer.Write((byte)Tag.Serializable);
					WriteType(type);
					writer.Write(info.MemberCount);
					foreach (SerializationEntry entry in info)
					{
						writer.Write(entry.Name);
						Write(entry.Value);
					}
				}
				else
				{
					// Each value is preceded by its member name, so Reader matches members by
					// name, not by position.
					List<KeyValuePair<string, SerializedMember>> members = SerializedMembers.Get(type);
					writer.Write((byte)Tag.Object);
					WriteType(type);
					writer.Write(members.Count);
					foreach (KeyValuePair<string, SerializedMember> member in members)
					{
						writer.Write(member.Key);
						Write(member.Value.Getter(obj));
					}
				}
			}
		}

		private class Reader
		{
			private readonly BinaryReader reader;
			/// <summary>
			/// Position i holds the type named i-th in the stream.
			/// </summary>
			private readonly List<Type> types = new List<Type>();

			public Reader(BinaryReader reader)
			{
				this.reader = reader;
			}

			private Type ReadType()
			{
				int index = reader.ReadInt32();
				if (index > 0)
				{
					// A bad index throws here, and Deserialize turns it into a
					// SerializationException.
					return types[index - 1];
				}
				string name = reader.ReadString();
				// With throwOnError false an unknown name yields null instead of an exception.
				Type type = Type.GetType(name, false);
				if (type == null || !Allowed(type))
				{
					throw new SerializationException("Unknown type in save data: " + name);
				}
				// Added only after the check, keeping positions in step with Writer's order of
				// first appearance.
				types.Add(type);
				return type;
			}

			/// <summary>
			/// Save data may come from elsewhere (recovery data), so only the game's own types (of
			/// this assembly or one built over it), and lists, dictionaries and arrays of them and of
			/// primitives, are built from it.
			/// </summary>
			private static bool Allowed(Type type)
			{
				if (type.IsArray)
				{
					// Judged by element type; int[][] goes to int[] and then int, a primitive.
					return Allowed(type.GetElementType());
				}
				if (type.IsGenericType && !type.IsGenericTypeDefinition)
				{
					Type definition = type.GetGenericTypeDefinition();
					// Example: List<Dictionary<string, int>> passes through List<>, Dictionary<,>,
					// string and int; a generic from another library, such as HashSet<int>, is
					// refused.
					if (definition == typeof(List<>) || definition == typeof(Dictionary<,>) || GameAssembly(definition.Assembly))
					{
						foreach (Type argument in type.GetGenericArguments())
						{
							if (!Allowed(argument))
							{
								return false;
							}
						}
						return true;
					}
					return false;
				}
				// Object is allowed so that element and value types declared as object can be
				// named.
				return GameAssembly(type.Assembly) || type.IsPrimitive || type == typeof(string) || type == typeof(object) ||
					type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal);
			}

			/// <summary>
			/// This assembly, or one built over it.
			/// </summary>
			private static bool GameAssembly(Assembly assembly)
			{
				Assembly game = typeof(SaveDataFormatter).Assembly;
				// Compares referenced assemblies by simple name only.
				return assembly == game || Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == game.GetName().Name);
			}

			public object Read()
			{
				// The byte is cast without a check; values outside the enum reach default.
				Tag tag = (Tag)reader.ReadByte();
				switch (tag)
				{
					case Tag.Null: return null;
					case Tag.Bool: return reader.ReadBoolean();
					case Tag.Byte: return reader.ReadByte();
					case Tag.SByte: return reader.ReadSByte();
					case Tag.Int16: return reader.ReadInt16();
					case Tag.UInt16: return reader.ReadUInt16();
					case Tag.Int32: return reader.ReadInt32();
					case Tag.UInt32: return reader.ReadUInt32();
					case Tag.Int64: return reader.ReadInt64();
					case Tag.UInt64: return reader.ReadUInt64();
					case Tag.Single: return reader.ReadSingle();
					case Tag.Double: return reader.ReadDouble();
					case Tag.Decimal: return reader.ReadDecimal();
					case Tag.Char: return reader.ReadChar();
					case Tag.String: return reader.ReadString();
					case Tag.DateTime: return DateTime.FromBinary(reader.ReadInt64());
					case Tag.TimeSpan: return new TimeSpan(reader.ReadInt64());
					// Type before value, as Writer wrote them.
					case Tag.Enum: return Enum.ToObject(ReadType(), reader.ReadInt64());
					case Tag.Bytes: return reader.ReadBytes(reader.ReadInt32());
					case Tag.Array:
					{
						Type elementType = ReadType();
						// A negative count from damaged data makes CreateInstance throw, which
						// Deserialize wraps.
						Array array = Array.CreateInstance(elementType, reader.ReadInt32());
						for (int i = 0; i < array.Length; i++)
						{
							array.SetValue(Fit(Read(), elementType), i);
						}
						return array;
					}
					case Tag.List:
					{
						Type type = ReadType();
						IList list = (IList)Create(type);
						// A list type with no generic argument anywhere in its base chain gets
						// object, so elements are added unconverted.
						Type elementType = ElementType(type, 0);
						int count = reader.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							list.Add(Fit(Read(), elementType));
						}
						return list;
					}
					case Tag.Dictionary:
					{
						Type type = ReadType();
						IDictionary dictionary = (IDictionary)Create(type);
						Type keyType = ElementType(type, 0);
						Type valueType = ElementType(type, 1);
						int count = reader.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							object key = Fit(Read(), keyType);
							// Indexer assignment: a repeated key overwrites the earlier value
							// instead of throwing.
							dictionary[key] = Fit(Read(), valueType);
						}
						return dictionary;
					}
					case Tag.Serializable:
					{
						Type type = ReadType();
						SerializationInfo info = new SerializationInfo(type, new Converter());
						int count = reader.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							string name = reader.ReadString();
							// Values keep the types they were read with; a constructor asking
							// GetValue for another type goes through Converter. A repeated name
							// makes AddValue throw.
							info.AddValue(name, Read());
						}
						// Finds non-public constructors too, such as protected ones.
						ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
							new Type[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
						if (constructor == null)
						{
							throw new SerializationException("No deserialization constructor on " + type);
						}
						// Exceptions from the constructor arrive wrapped in
						// TargetInvocationException.
						return constructor.Invoke(new object[] { info, Context });
					}
					case Tag.Object:
					{
						Type type = ReadType();
						// Created before members are read, so constructor work stays unless a
						// saved member replaces it. Example: InventoryData's constructor fills
						// Earned from DefaultItems; if Earned is in the data, its setter swaps in
						// the saved dictionary.
						object obj = Create(type);
						int count = reader.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							string name = reader.ReadString();
							// Read even when the member is unknown, so the stream stays at the
							// right position for the next entry.
							object value = Read();
							// Members the type no longer has are skipped; members missing from the
							// data keep the value the constructor gave them.
							SerializedMember member = SerializedMembers.Find(type, name);
							if (member != null)
							{
								member.Setter(obj, Fit(value, member.Type));
							}
						}
						return obj;
					}
					default:
						throw new SerializationException("Unknown entry in save data: " + tag);
				}
			}

			/// <summary>
			/// Uses the parameterless constructor, public or not, so that field initializers run;
			/// a type without one is created blank.
			/// </summary>
			private static object Create(Type type)
			{
				// Looks for a constructor with an empty parameter list.
				ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ReflectionUtils.EmptyTypes, null);
				if (constructor != null)
				{
					return constructor.Invoke(ReflectionUtils.EmptyObjects);
				}
				// Fields stay zero or null, since no constructor or initializer runs.
				return RuntimeHelpers.GetUninitializedObject(type);
			}

			private static Type ElementType(Type type, int index)
			{
				// Walks base types, so a non-generic class deriving from Dictionary<string, int>
				// still yields string for index 0 and int for index 1.
				for (Type t = type; t != null; t = t.BaseType)
				{
					if (t.IsGenericType)
					{
						Type[] arguments = t.GetGenericArguments();
						if (arguments.Length > index)
						{
							return arguments[index];
						}
					}
				}
				return typeof(object);
			}

			/// <summary>
			/// A number read back for a member of another numeric type (after a type change) is
			/// converted to it.
			/// </summary>
			private static object Fit(object value, Type type)
			{
				// Null and values already of the right type pass through, such as an Int32 read
				// for an int member.
				if (value == null || type.IsInstanceOfType(value))
				{
					return value;
				}
				// A Nullable target is converted to its underlying type; an Int32 5 read for a
				// long? member becomes 5L.
				Type target = Nullable.GetUnderlyingType(type) ?? type;
				if (target.IsEnum)
				{
					// Example: an Int32 2 read for an enum member becomes that enum's value 2.
					return Enum.ToObject(target, value);
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
				{
					// An out-of-range value, such as 70000 for a member now declared short, makes
					// ChangeType throw OverflowException, which Deserialize wraps.
					return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
				}
				return value;
			}
		}

		/// <summary>
		/// The converter SerializationInfo uses when GetValue asks for another type than was added.
		/// </summary>
		private class Converter : IFormatterConverter
		{
			/// <summary>
			/// The invariant culture keeps string-to-number conversions independent of the device's
			/// locale.
			/// </summary>
			public object Convert(object value, Type type) { return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture); }
			public object Convert(object value, TypeCode typeCode) { return System.Convert.ChangeType(value, typeCode, System.Globalization.CultureInfo.InvariantCulture); }
			public bool ToBoolean(object value) { return System.Convert.ToBoolean(value); }
			public char ToChar(object value) { return System.Convert.ToChar(value); }
			public sbyte ToSByte(object value) { return System.Convert.ToSByte(value); }
			public byte ToByte(object value) { return System.Convert.ToByte(value); }
			public short ToInt16(object value) { return System.Convert.ToInt16(value); }
			public ushort ToUInt16(object value) { return System.Convert.ToUInt16(value); }
			public int ToInt32(object value) { return System.Convert.ToInt32(value); }
			public uint ToUInt32(object value) { return System.Convert.ToUInt32(value); }
			public long ToInt64(object value) { return System.Convert.ToInt64(value); }
			public ulong ToUInt64(object value) { return System.Convert.ToUInt64(value); }
			public float ToSingle(object value) { return System.Convert.ToSingle(value); }
			public double ToDouble(object value) { return System.Convert.ToDouble(value); }
			public decimal ToDecimal(object value) { return System.Convert.ToDecimal(value); }
			public DateTime ToDateTime(object value) { return System.Convert.ToDateTime(value); }
			public string ToString(object value) { return System.Convert.ToString(value); }
		}
	}
}
