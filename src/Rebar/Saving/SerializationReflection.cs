/*
 * Works out, for each type, which fields and properties a save writes and in what order, and keeps
 * the answer. SerializedMembers.Get and Find read through a ThreadSafeDictionary whose factory is
 * Collect, so a type's list is built on its first lookup and stored for later ones. Collect reads
 * the base type's list through the same cache and puts it in front of the type's own members.
 * ReflectionUtils also supplies getter and setter delegates that call property accessors, private
 * ones included, through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Rebar.Saving.SerializationReflection
{
	/// <summary>
	/// Reflection helpers in the form of SimpleJson's ReflectionUtils, made public for the save
	/// serializer, TypeInfo and SerializedMember.
	/// </summary>
	public static class ReflectionUtils
	{
		public static readonly Type[] EmptyTypes = new Type[0];
		public static readonly object[] EmptyObjects = new object[0];

		public delegate object GetDelegate(object source);
		public delegate void SetDelegate(object source, object value);

		public delegate TValue ThreadSafeDictionaryValueFactory<TKey, TValue>(TKey key);

		public static GetDelegate GetGetMethod(PropertyInfo propertyInfo)
		{
			MethodInfo getMethodInfo = propertyInfo.GetGetMethod(true);
			// The accessor is looked up once, but every call of the delegate goes through
			// MethodInfo.Invoke with no arguments.
			return delegate(object source) { return getMethodInfo.Invoke(source, EmptyObjects); };
		}

		public static SetDelegate GetSetMethod(PropertyInfo propertyInfo)
		{
			MethodInfo setMethodInfo = propertyInfo.GetSetMethod(true);
			return delegate(object source, object value) { setMethodInfo.Invoke(source, new object[] { value }); };
		}

		/// <summary>
		/// Builds a missing value with the factory under a lock; reads of existing values take no
		/// lock, because the dictionary is replaced rather than changed.
		/// </summary>
		public sealed class ThreadSafeDictionary<TKey, TValue> : IDictionary<TKey, TValue>
		{
			private readonly object _lock = new object();
			private readonly ThreadSafeDictionaryValueFactory<TKey, TValue> _valueFactory;
			private Dictionary<TKey, TValue> _dictionary;

			public ThreadSafeDictionary(ThreadSafeDictionaryValueFactory<TKey, TValue> valueFactory)
			{
				_valueFactory = valueFactory;
			}

			private TValue Get(TKey key)
			{
				if (_dictionary == null)
				{
					return AddValue(key);
				}
				TValue value;
				if (!_dictionary.TryGetValue(key, out value))
				{
					return AddValue(key);
				}
				return value;
			}

			private TValue AddValue(TKey key)
			{
				// The factory runs before the lock is taken. Collect can therefore look up a base
				// type through this same dictionary from inside the factory. Two threads may both
				// build a value for one key; whichever stores first wins, and the other returns
				// the stored value at the TryGetValue check below.
				TValue value = _valueFactory(key);
				lock (_lock)
				{
					if (_dictionary == null)
					{
						_dictionary = new Dictionary<TKey, TValue>();
						_dictionary[key] = value;
					}
					else
					{
						TValue val;
						if (_dictionary.TryGetValue(key, out val))
						{
							return val;
						}
						// A new dictionary is filled and then swapped in, so a reader in Get that
						// takes no lock always holds either the old instance or the new one, never
						// one that is halfway through an insert.
						Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>(_dictionary);
						dict[key] = value;
						_dictionary = dict;
					}
				}
				return value;
			}

			public void Add(TKey key, TValue value) { throw new NotImplementedException(); }
			public bool ContainsKey(TKey key) { return _dictionary != null && _dictionary.ContainsKey(key); }
			public ICollection<TKey> Keys { get { return _dictionary.Keys; } }
			public bool Remove(TKey key) { throw new NotImplementedException(); }
			public bool TryGetValue(TKey key, out TValue value) { value = this[key]; return true; }
			public ICollection<TValue> Values { get { return _dictionary.Values; } }
			public TValue this[TKey key]
			{
				get { return Get(key); }
				set { throw new NotImplementedException(); }
			}
			public void Add(KeyValuePair<TKey, TValue> item) { throw new NotImplementedException(); }
			public void Clear() { throw new NotImplementedException(); }
			public bool Contains(KeyValuePair<TKey, TValue> item) { throw new NotImplementedException(); }
			public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { throw new NotImplementedException(); }
			/// <summary>
			/// This is 0 until the first lookup creates the dictionary.
			/// </summary>
			public int Count { get { return _dictionary == null ? 0 : _dictionary.Count; } }
			public bool IsReadOnly { get { throw new NotImplementedException(); } }
			public bool Remove(KeyValuePair<TKey, TValue> item) { throw new NotImplementedException(); }
			public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return _dictionary.GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return _dictionary.GetEnumerator(); }
		}
	}

	/// <summary>
	/// The members of a type that a save holds. Fields and properties are taken as the type's
	/// SerializationInclusionStrategy says (fields all, properties none when it has none);
	/// [Serialize] always takes a member in, [DoNotSerialize] and [NonSerialized] always leave it
	/// out. Base class members come first, each class in declaration order.
	/// </summary>
	public static class SerializedMembers
	{
		private static readonly IDictionary<Type, List<KeyValuePair<string, SerializedMember>>> Cache =
			new ReflectionUtils.ThreadSafeDictionary<Type, List<KeyValuePair<string, SerializedMember>>>(Collect);

		public static List<KeyValuePair<string, SerializedMember>> Get(Type type)
		{
			return Cache[type];
		}

		public static SerializedMember Find(Type type, string name)
		{
			// The scan is linear. If a base class and a derived class both have a member with the
			// same name, the base class entry comes first in the list, so that is the one
			// returned.
			foreach (KeyValuePair<string, SerializedMember> pair in Cache[type])
			{
				if (pair.Key == name)
				{
					return pair.Value;
				}
			}
			return null;
		}

		private static List<KeyValuePair<string, SerializedMember>> Collect(Type type)
		{
			List<KeyValuePair<string, SerializedMember>> members = new List<KeyValuePair<string, SerializedMember>>();
			// The walk stops at object and ValueType, so a struct or a class directly under object
			// starts with an empty list.
			if (type.BaseType != null && type.BaseType != typeof(object) && type.BaseType != typeof(ValueType))
			{
				members.AddRange(Cache[type.BaseType]);
			}

			InclusionStrategyLevel includeFields = InclusionStrategyLevel.All;
			InclusionStrategyLevel includeProperties = InclusionStrategyLevel.None;
			// With inherit false, each class in the chain follows only its own attribute; a class
			// without one falls back to all fields and no properties, whatever its base class
			// declares.
			object[] strategies = type.GetCustomAttributes(typeof(SerializationInclusionStrategyAttribute), false);
			if (strategies.Length > 0)
			{
				includeFields = ((SerializationInclusionStrategyAttribute)strategies[0]).IncludeFields;
				includeProperties = ((SerializationInclusionStrategyAttribute)strategies[0]).IncludeProperties;
			}

			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			List<MemberInfo> declared = new List<MemberInfo>();
			foreach (FieldInfo field in type.GetFields(flags))
			{
				// A field marked [NonSerialized] or one of a delegate type is dropped before
				// Included runs, so [Serialize] cannot bring it back.
				if (!field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(field.FieldType) && Included(field, field.IsPublic, includeFields))
				{
					declared.Add(field);
				}
			}
			foreach (PropertyInfo property in type.GetProperties(flags))
			{
				// Indexers and properties missing either accessor are skipped. For the Public
				// level, a property counts as public when its getter is public; for example, a
				// property with a public get and a private set is taken.
				if (property.GetIndexParameters().Length == 0 && property.GetGetMethod(true) != null && property.GetSetMethod(true) != null &&
					Included(property, property.GetGetMethod() != null, includeProperties))
				{
					declared.Add(property);
				}
			}
			// GetFields and GetProperties return two separate lists. Sorting them by metadata
			// token merges fields and properties into a single order.
			declared.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
			foreach (MemberInfo member in declared)
			{
				FieldInfo field = member as FieldInfo;
				SerializedMember serialized = field != null ? new SerializedMember(field) : new SerializedMember((PropertyInfo)member);
				members.Add(new KeyValuePair<string, SerializedMember>(member.Name, serialized));
			}
			return members;
		}

		private static bool Included(MemberInfo member, bool isPublic, InclusionStrategyLevel level)
		{
			// [DoNotSerialize] is checked first, so a member carrying both attributes is left out.
			if (member.IsDefined(typeof(DoNotSerializeAttribute), false))
			{
				return false;
			}
			if (member.IsDefined(typeof(SerializeAttribute), false))
			{
				return true;
			}
			return level == InclusionStrategyLevel.All || (level == InclusionStrategyLevel.Public && isPublic);
		}
	}
}
