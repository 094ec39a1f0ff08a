using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rebar.Util
{
	/// <summary>
	/// Lookups that give a default instead of throwing. Every form accepts a null dictionary. The
	/// Dictionary&lt;string, object&gt; forms (parsed JSON) convert the stored value to the type asked
	/// for: numbers between numeric types, strings to enums, anything to string; a value that does
	/// not convert gives the default.
	/// </summary>
	public static class DictionaryExtensions
	{
		public static TValue Get<TKey, TValue>( this IDictionary<TKey, TValue> dict, TKey key )
		{
			return Get( dict, key, default( TValue ) );
		}

		public static TValue Get<TKey, TValue>( this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue )
		{
			TValue value;
			if ( dict != null && key != null && dict.TryGetValue( key, out value ) )
			{
				return value;
			}
			return defaultValue;
		}

		// Declared on the pairs rather than the dictionary so that, when the types are inferred, the
		// two-type form above is the better match; this form is for explicit type arguments.
		public static TResult Get<TResult, TKey, TValue>( this IEnumerable<KeyValuePair<TKey, TValue>> dict, TKey key, TResult defaultValue = default( TResult ) )
		{
			TResult result;
			return TryGetValue( dict as IDictionary<TKey, TValue>, key, out result ) ? result : defaultValue;
		}

		public static bool TryGetValue<TResult, TKey, TValue>( this IDictionary<TKey, TValue> dict, TKey key, out TResult result )
		{
			TValue value;
			if ( dict != null && key != null && dict.TryGetValue( key, out value ) )
			{
				return TryConvert( value, out result );
			}
			result = default( TResult );
			return false;
		}

		public static T Get<T>( this Dictionary<string, object> dict, string key, T defaultValue = default( T ) )
		{
			return Get<T, string, object>( dict, key, defaultValue );
		}

		public static string Get( this Dictionary<string, object> dict, string key, string defaultValue )
		{
			return Get<string, string, object>( dict, key, defaultValue );
		}

		/// <summary>
		/// The child dictionary stored under key, or null.
		/// </summary>
		public static Dictionary<string, object> Get( this Dictionary<string, object> dict, string key )
		{
			return Get<Dictionary<string, object>, string, object>( dict, key, null );
		}

		public static T GetValueType<T>( this Dictionary<string, object> dict, string key, T defaultValue ) where T : struct
		{
			return Get<T, string, object>( dict, key, defaultValue );
		}

		public static void Put<TKey, TValue>( this IDictionary<TKey, TValue> dict, TKey key, TValue value )
		{
			dict[key] = value;
		}

		public static Dictionary<string, object> GetChildDictionary( this Dictionary<string, object> dict, string key )
		{
			return Get( dict, key );
		}

		/// <summary>
		/// Follows path through nested dictionaries; null as soon as a step is missing.
		/// </summary>
		public static Dictionary<string, object> GetChildDictionary( this Dictionary<string, object> dict, string[] path )
		{
			foreach ( string key in path )
			{
				dict = Get( dict, key );
			}
			return dict;
		}

		/// <summary>
		/// A new dictionary holding dict's entries overridden by other's; nested dictionaries present
		/// in both are merged the same way.
		/// </summary>
		public static Dictionary<string, object> MergeDictionary( this Dictionary<string, object> dict, Dictionary<string, object> other )
		{
			Dictionary<string, object> merged = dict != null ? new Dictionary<string, object>( dict ) : new Dictionary<string, object>();
			if ( other != null )
			{
				foreach ( var pair in other )
				{
					Dictionary<string, object> mine = merged.Get( pair.Key );
					Dictionary<string, object> theirs = pair.Value as Dictionary<string, object>;
					merged[pair.Key] = ( mine != null && theirs != null ) ? mine.MergeDictionary( theirs ) : pair.Value;
				}
			}
			return merged;
		}

		/// <summary>
		/// The list stored under key, or null when there is none.
		/// </summary>
		public static List<object> GetList( this Dictionary<string, object> dict, string key )
		{
			return Get<List<object>, string, object>( dict, key, null );
		}

		/// <summary>
		/// As GetList, but a string value is split at separator into a list of its trimmed parts.
		/// </summary>
		public static List<object> GetList( this Dictionary<string, object> dict, string key, char separator )
		{
			string text = Get<object, string, object>( dict, key, null ) as string;
			if ( text == null )
			{
				return GetList( dict, key );
			}
			List<object> parts = new List<object>();
			foreach ( string part in text.Split( separator ) )
			{
				parts.Add( part.Trim() );
			}
			return parts;
		}

		/// <summary>
		/// The list stored under key with each element converted to T (elements that do not convert
		/// are left out); an empty list when there is none.
		/// </summary>
		public static List<T> GetList<T>( this Dictionary<string, object> dict, string key )
		{
			List<T> result = new List<T>();
			List<object> list = GetList( dict, key );
			if ( list != null )
			{
				foreach ( object element in list )
				{
					T converted;
					if ( TryConvert( element, out converted ) )
					{
						result.Add( converted );
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The date under key, as a date string (read as UTC unless it says otherwise) or as seconds
		/// since 1970. ifMissing when there is no value, ifBad when it does not parse.
		/// </summary>
		public static DateTime GetDateTime( this Dictionary<string, object> dict, string key, DateTime ifMissing, DateTime ifBad )
		{
			object value = Get<object, string, object>( dict, key, null );
			if ( value == null )
			{
				return ifMissing;
			}
			string text = value as string;
			if ( text != null )
			{
				DateTime date;
				if ( DateTime.TryParse( text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date ) )
				{
					return date;
				}
				return ifBad;
			}
			double seconds;
			if ( TryConvert( value, out seconds ) )
			{
				return new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddSeconds( seconds );
			}
			return ifBad;
		}

		private static bool TryConvert<T>( object value, out T result )
		{
			if ( value is T )
			{
				result = (T)value;
				return true;
			}
			result = default( T );
			if ( value == null )
			{
				return !typeof( T ).IsValueType || Nullable.GetUnderlyingType( typeof( T ) ) != null;
			}

			Type type = Nullable.GetUnderlyingType( typeof( T ) ) ?? typeof( T );
			try
			{
				if ( type == typeof( string ) )
				{
					result = (T)(object)value.ToStringInvariant();
					return true;
				}
				if ( type.IsEnum )
				{
					object parsed = value is string ? Enum.Parse( type, (string)value, true ) : Enum.ToObject( type, Convert.ToInt64( value, CultureInfo.InvariantCulture ) );
					result = (T)parsed;
					return true;
				}
				if ( value is IConvertible && typeof( IConvertible ).IsAssignableFrom( type ) )
				{
					result = (T)Convert.ChangeType( value, type, CultureInfo.InvariantCulture );
					return true;
				}
			}
			catch ( Exception )
			{
			}
			return false;
		}
	}

	public static class ListExtensions
	{
		/// <summary>
		/// Removes and returns the last element.
		/// </summary>
		public static T Pop<T>( this List<T> list )
		{
			T last = list[list.Count - 1];
			list.RemoveAt( list.Count - 1 );
			return last;
		}

		/// <summary>
		/// Removes and returns the first element.
		/// </summary>
		public static T Dequeue<T>( this List<T> list )
		{
			T first = list[0];
			list.RemoveAt( 0 );
			return first;
		}
	}
}
