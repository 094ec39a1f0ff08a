using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Rebar.Util
{
	public enum JSONValueType
	{
		String,
		Number,
		Object,
		Array,
		Boolean,
		Null
	}

	/// <summary>
	/// One JSON value: a string, number (double), object, array, boolean or null.
	/// </summary>
	public class JSONValue
	{
		public JSONValueType Type { get; private set; }
		public string Str { get; private set; }
		public double Number { get; private set; }
		public JSONObject Obj { get; private set; }
		public JSONArray Array { get; private set; }
		public bool Boolean { get; private set; }

		/// <summary>
		/// A null string makes a Null-typed value, so a String value never has a null Str.
		/// </summary>
		public JSONValue( string str )
		{
			if ( str == null )
			{
				Type = JSONValueType.Null;
			}
			else
			{
				Type = JSONValueType.String;
				Str = str;
			}
		}

		public JSONValue( double number )
		{
			Type = JSONValueType.Number;
			Number = number;
		}

		public JSONValue( JSONObject obj )
		{
			if ( obj == null )
			{
				Type = JSONValueType.Null;
			}
			else
			{
				Type = JSONValueType.Object;
				Obj = obj;
			}
		}

		public JSONValue( JSONArray array )
		{
			if ( array == null )
			{
				Type = JSONValueType.Null;
			}
			else
			{
				Type = JSONValueType.Array;
				Array = array;
			}
		}

		public JSONValue( bool boolean )
		{
			Type = JSONValueType.Boolean;
			Boolean = boolean;
		}

		private JSONValue()
		{
			Type = JSONValueType.Null;
		}

		/// <summary>
		/// Shared JSON null; Add and the indexer store it in place of a C# null, so stored values
		/// are never null.
		/// </summary>
		public static readonly JSONValue Null = new JSONValue();

		public static implicit operator JSONValue( string str ) { return new JSONValue( str ); }
		public static implicit operator JSONValue( double number ) { return new JSONValue( number ); }
		public static implicit operator JSONValue( JSONObject obj ) { return new JSONValue( obj ); }

		/// <summary>
		/// The plain .NET form: string, double, bool, null, Dictionary&lt;string, object&gt; or List&lt;object&gt;.
		/// </summary>
		public object ToObject()
		{
			// Numbers always come back as double, never int.
			switch ( Type )
			{
				case JSONValueType.String: return Str;
				case JSONValueType.Number: return Number;
				case JSONValueType.Object: return Obj.ToDictionary();
				case JSONValueType.Array: return Array.ToList();
				case JSONValueType.Boolean: return Boolean;
				default: return null;
			}
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Write( builder );
			return builder.ToString();
		}

		internal void Write( StringBuilder builder )
		{
			switch ( Type )
			{
				case JSONValueType.String:
					WriteString( builder, Str );
					break;
				case JSONValueType.Number:
					// "R" gives text that parses back to the same double; the invariant culture
					// keeps '.' as the decimal point whatever the thread culture.
					builder.Append( Number.ToString( "R", CultureInfo.InvariantCulture ) );
					break;
				case JSONValueType.Object:
					Obj.Write( builder );
					break;
				case JSONValueType.Array:
					Array.Write( builder );
					break;
				case JSONValueType.Boolean:
					builder.Append( Boolean ? "true" : "false" );
					break;
				default:
					builder.Append( "null" );
					break;
			}
		}

		internal static void WriteString( StringBuilder builder, string str )
		{
			builder.Append( '"' );
			foreach ( char c in str )
			{
				switch ( c )
				{
					case '"': builder.Append( "\\\"" ); break;
					case '\\': builder.Append( "\\\\" ); break;
					case '\b': builder.Append( "\\b" ); break;
					case '\f': builder.Append( "\\f" ); break;
					case '\n': builder.Append( "\\n" ); break;
					case '\r': builder.Append( "\\r" ); break;
					case '\t': builder.Append( "\\t" ); break;
					default:
						if ( c < ' ' )
						{
							builder.AppendFormat( "\\u{0:x4}", (int)c );
						}
						else
						{
							builder.Append( c );
						}
						break;
				}
			}
			builder.Append( '"' );
		}
	}

	public class JSONArray : IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> values = new List<JSONValue>();

		public void Add( JSONValue value )
		{
			values.Add( value ?? JSONValue.Null );
		}

		public List<object> ToList()
		{
			List<object> list = new List<object>( values.Count );
			foreach ( JSONValue value in values )
			{
				list.Add( value.ToObject() );
			}
			return list;
		}

		public IEnumerator<JSONValue> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Write( builder );
			return builder.ToString();
		}

		internal void Write( StringBuilder builder )
		{
			builder.Append( '[' );
			for ( int i = 0; i < values.Count; i++ )
			{
				if ( i > 0 )
				{
					builder.Append( ',' );
				}
				values[i].Write( builder );
			}
			builder.Append( ']' );
		}
	}

	/// <summary>
	/// A JSON object: keys in insertion order mapped to JSONValues. Parse gives null for text that
	/// is not one JSON object.
	/// </summary>
	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		/// <summary>
		/// keys holds each key exactly once, in insertion order, for writing and enumerating;
		/// values does the lookup.
		/// </summary>
		private readonly List<string> keys = new List<string>();
		private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

		public JSONValue this[string key]
		{
			get { return GetValue( key ); }
			set
			{
				// Only a new key is appended, so replacing a value keeps the key's first position;
				// a key repeated in parsed text keeps its first position and its last value.
				if ( !values.ContainsKey( key ) )
				{
					keys.Add( key );
				}
				values[key] = value ?? JSONValue.Null;
			}
		}

		public bool ContainsKey( string key )
		{
			return values.ContainsKey( key );
		}

		/// <summary>
		/// The value under key, or null when there is none.
		/// </summary>
		public JSONValue GetValue( string key )
		{
			JSONValue value;
			// A missing key gives C# null, while an explicit JSON null gives JSONValue.Null.
			values.TryGetValue( key, out value );
			return value;
		}

		/// <summary>
		/// The string under key; null when it is missing or not a string.
		/// </summary>
		public string GetString( string key )
		{
			JSONValue value = GetValue( key );
			// Str is null on every non-string type, so a number or an explicit null also gives
			// null.
			return value != null ? value.Str : null;
		}

		/// <summary>
		/// The number under key; NaN when it is missing or not a number.
		/// </summary>
		public double GetNumber( string key )
		{
			JSONValue value = GetValue( key );
			return value != null && value.Type == JSONValueType.Number ? value.Number : double.NaN;
		}

		public JSONObject GetObject( string key )
		{
			JSONValue value = GetValue( key );
			return value != null ? value.Obj : null;
		}

		/// <summary>
		/// The object as plain .NET values (see JSONValue.ToObject).
		/// </summary>
		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> dict = new Dictionary<string, object>( keys.Count );
			foreach ( string key in keys )
			{
				dict[key] = values[key].ToObject();
			}
			return dict;
		}

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
		{
			foreach ( string key in keys )
			{
				yield return new KeyValuePair<string, JSONValue>( key, values[key] );
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Write( builder );
			return builder.ToString();
		}

		internal void Write( StringBuilder builder )
		{
			builder.Append( '{' );
			for ( int i = 0; i < keys.Count; i++ )
			{
				if ( i > 0 )
				{
					builder.Append( ',' );
				}
				JSONValue.WriteString( builder, keys[i] );
				builder.Append( ':' );
				values[keys[i]].Write( builder );
			}
			builder.Append( '}' );
		}

		public static JSONObject Parse( string text )
		{
			if ( text == null )
			{
				return null;
			}
			// Parser errors surface only as FormatException, so malformed or truncated text gives
			// null rather than throwing.
			try
			{
				Parser parser = new Parser( text );
				parser.SkipSpace();
				// The top level must be an object; text such as [1] fails at Expect('{').
				JSONObject obj = parser.ReadObject();
				parser.SkipSpace();
				// Anything but whitespace after the closing brace, e.g. "{} x", makes the result
				// null.
				return parser.AtEnd ? obj : null;
			}
			catch ( FormatException )
			{
				return null;
			}
		}

		private class Parser
		{
			private readonly string text;
			private int pos;

			public Parser( string text )
			{
				this.text = text;
			}

			public bool AtEnd
			{
				get { return pos >= text.Length; }
			}

			public void SkipSpace()
			{
				while ( pos < text.Length && char.IsWhiteSpace( text[pos] ) )
				{
					pos++;
				}
			}

			private char Peek()
			{
				// Reading past the end throws FormatException, which Parse turns into null.
				if ( pos >= text.Length )
				{
					throw new FormatException( "Unexpected end of JSON" );
				}
				return text[pos];
			}

			private void Expect( char c )
			{
				if ( Peek() != c )
				{
					throw new FormatException( "Expected '" + c + "' at " + pos );
				}
				pos++;
			}

			public JSONObject ReadObject()
			{
				JSONObject obj = new JSONObject();
				Expect( '{' );
				SkipSpace();
				if ( Peek() == '}' )
				{
					pos++;
					return obj;
				}
				for ( ;; )
				{
					// After a comma a key string must follow, so a trailing comma as in {"a":1,}
					// throws.
					SkipSpace();
					string key = ReadString();
					SkipSpace();
					Expect( ':' );
					obj[key] = ReadValue();
					SkipSpace();
					if ( Peek() == ',' )
					{
						pos++;
						continue;
					}
					Expect( '}' );
					return obj;
				}
			}

			private JSONArray ReadArray()
			{
				JSONArray array = new JSONArray();
				Expect( '[' );
				SkipSpace();
				if ( Peek() == ']' )
				{
					pos++;
					return array;
				}
				for ( ;; )
				{
					// After a comma a value must follow; [1,] reaches ReadNumber with no digits
					// and throws.
					array.Add( ReadValue() );
					SkipSpace();
					if ( Peek() == ',' )
					{
						pos++;
						continue;
					}
					Expect( ']' );
					return array;
				}
			}

			private JSONValue ReadValue()
			{
				SkipSpace();
				char c = Peek();
				switch ( c )
				{
					case '{': return new JSONValue( ReadObject() );
					case '[': return new JSONValue( ReadArray() );
					case '"': return new JSONValue( ReadString() );
				}
				// ReadWord matches a prefix only; in [truex] the x is caught by the following
				// Expect(']').
				if ( ReadWord( "true" ) )
				{
					return new JSONValue( true );
				}
				if ( ReadWord( "false" ) )
				{
					return new JSONValue( false );
				}
				if ( ReadWord( "null" ) )
				{
					return JSONValue.Null;
				}
				return new JSONValue( ReadNumber() );
			}

			private bool ReadWord( string word )
			{
				// CompareOrdinal stops at the end of text, so a word cut off there simply does not
				// match.
				if ( string.CompareOrdinal( text, pos, word, 0, word.Length ) == 0 )
				{
					pos += word.Length;
					return true;
				}
				return false;
			}

			private double ReadNumber()
			{
				int start = pos;
				// The scan is loose; double.TryParse with the invariant culture decides, so +1, 01
				// or .5 are accepted and 1.2.3 is rejected.
				while ( pos < text.Length && "+-0123456789.eE".IndexOf( text[pos] ) >= 0 )
				{
					pos++;
				}
				double number;
				if ( pos == start || !double.TryParse( text.Substring( start, pos - start ), NumberStyles.Float, CultureInfo.InvariantCulture, out number ) )
				{
					throw new FormatException( "Bad JSON value at " + start );
				}
				return number;
			}

			private string ReadString()
			{
				Expect( '"' );
				StringBuilder builder = new StringBuilder();
				for ( ;; )
				{
					char c = Peek();
					pos++;
					if ( c == '"' )
					{
						return builder.ToString();
					}
					if ( c != '\\' )
					{
						builder.Append( c );
						continue;
					}
					char escape = Peek();
					pos++;
					switch ( escape )
					{
						case '"': builder.Append( '"' ); break;
						case '\\': builder.Append( '\\' ); break;
						case '/': builder.Append( '/' ); break;
						case 'b': builder.Append( '\b' ); break;
						case 'f': builder.Append( '\f' ); break;
						case 'n': builder.Append( '\n' ); break;
						case 'r': builder.Append( '\r' ); break;
						case 't': builder.Append( '\t' ); break;
						case 'u':
							// Checked before Substring, which would otherwise throw
							// ArgumentOutOfRangeException, an exception Parse does not catch.
							if ( pos + 4 > text.Length )
							{
								throw new FormatException( "Bad unicode escape" );
							}
							int code;
							if ( !int.TryParse( text.Substring( pos, 4 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code ) )
							{
								throw new FormatException( "Bad unicode escape" );
							}
							builder.Append( (char)code );
							pos += 4;
							break;
						default:
							throw new FormatException( "Bad escape at " + pos );
					}
				}
			}
		}
	}
}
