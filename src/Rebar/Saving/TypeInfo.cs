/*
 * Builds, once per runtime type, the delegates the saving code uses to compare two values, decide
 * whether a value is trivial, validate it, and collect the differences between two versions. For
 * each operation the constructor prefers a public method the type declares itself (DiffersFrom,
 * HasNontrivialData, Validate, CollectDifferences). Failing that, it falls back to handlers for
 * arrays, IList and IDictionary, and finally to a plain handler. The collection handlers recurse
 * through TypeCache, keyed by each element's runtime type, so nested collections and custom types
 * inside them use their own entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Rebar.Saving.SerializationReflection;


namespace Rebar.Saving
{
	public class TypeInfo
	{
		public TypeInfo(Type type)
		{
			MethodInfo differsFromMethod = type.GetMethod("DiffersFrom", new Type[] { type });
			if (differsFromMethod != null)
			{
				// Nulls are settled before invoking, because the type's method is an instance
				// method called on obj1: one null side differs, and two nulls are equal.
				DiffersFrom = delegate(object obj1, object obj2)
				{
					if ((obj1 == null) != (obj2 == null))
					{
						return true;
					}
					if (obj1 == null)
					{
						return false;
					}
					return (bool)differsFromMethod.Invoke(obj1, new object[] { obj2 });
				};
			}
			else if (type.IsArray)
			{
				DiffersFrom = ArrayDiffersFrom;
			}
			else if (typeof(IList).IsAssignableFrom(type))
			{
				DiffersFrom = ListDiffersFrom;
			}
			else if (typeof(IDictionary).IsAssignableFrom(type))
			{
				DiffersFrom = DictionaryDiffersFrom;
			}
			else
			{
				DiffersFrom = GenericDiffersFrom;
			}
			
			
			// The overload taking the trivial value wins over the parameterless one, and either
			// must return bool to be used.
			MethodInfo nontrivialMethodWithParameter = type.GetMethod("HasNontrivialData", new Type[] { typeof(object) });
			if (nontrivialMethodWithParameter != null && nontrivialMethodWithParameter.ReturnType == typeof(bool))
			{
				IsTrivial = delegate(object obj, object trivial)
				{
					// Null is trivial here; any other value is judged by the type's own method,
					// which is given the trivial value.
					if (obj != null)
					{
						return !(bool)nontrivialMethodWithParameter.Invoke(obj, new object[] { trivial });
					}
					return true;
				};
			}
			else
			{
				MethodInfo nontrivialMethod = type.GetMethod("HasNontrivialData", ReflectionUtils.EmptyTypes);
				if (nontrivialMethod != null && nontrivialMethod.ReturnType == typeof(bool))
				{
					IsTrivial = delegate(object obj, object trivial)
					{
						// Equality with the trivial value, or null, short-circuits to trivial
						// before the parameterless method is asked.
						if (!object.Equals(obj, trivial) && obj != null)
						{
							return !(bool)nontrivialMethod.Invoke(obj, ReflectionUtils.EmptyObjects);
						}
						return true;
					};
				}
				else if (type.IsArray)
				{
					IsTrivial = ArrayIsTrivial;
				}
				else if (typeof(IList).IsAssignableFrom(type))
				{
					IsTrivial = ListIsTrivial;
				}
				else if (typeof(IDictionary).IsAssignableFrom(type))
				{
					IsTrivial = DictionaryIsTrivial;
				}
				else
				{
					// Plain types are trivial only when equal to the trivial value, for example an
					// int 0 against a trivial 0.
					IsTrivial = delegate(object obj, object trivial)
					{
						return object.Equals(trivial, obj);
					};
				}
			}

			// IsTrivialDefault compares against the type's default, which is a zero-filled
			// instance for value types and null otherwise; the collection handlers use it for
			// their elements.
			object defaultValue = null;
			if (type.IsValueType)
			{
				defaultValue = Activator.CreateInstance(type);
			}
			IsTrivialDefault = delegate(object obj)
			{
				return IsTrivial(obj, defaultValue);
			};
			
			
			MethodInfo validateMethod = type.GetMethod("Validate", ReflectionUtils.EmptyTypes);
			// A type-declared Validate() must return bool to be used. Null passes only when
			// optional, non-null values are checked by that method, and the recursive flag is not
			// used.
			bool objectCanBeNull = validateMethod != null && validateMethod.ReturnType == typeof(bool);
			if (objectCanBeNull)
			{
				Validate = delegate(object obj, bool optional, bool recursive)
				{
					return (optional || obj != null) && (obj == null || (bool)validateMethod.Invoke(obj, ReflectionUtils.EmptyObjects));
				};
			}
			else if (type.IsArray)
			{
				Validate = ArrayValidate;
			}
			else if (typeof(IList).IsAssignableFrom(type))
			{
				Validate = ListValidate;
			}
			else if (typeof(IDictionary).IsAssignableFrom(type))
			{
				Validate = DictionaryValidate;
			}
			else
			{
				Validate = ValidateOtherObjects;
			}



			
			// The type's own method receives the path already joined from prefix and name, and is
			// invoked on the updated value with the original as its argument.
			MethodInfo collectDifferenceMethod = type.GetMethod("CollectDifferences", new Type[] { type, typeof(List<Difference>), typeof(string), typeof(CollectDifferencesContext) });
			if (collectDifferenceMethod != null)
			{
				CollectDifferences = delegate(object updated, object original, List<Difference> differences, string prefix, string name, CollectDifferencesContext context) {
					collectDifferenceMethod.Invoke(updated, new object[] { original, differences, Difference.AppendPath(prefix, name), context });
				};
			}
			else if (type.IsArray || typeof(IList).IsAssignableFrom(type))
			{
				CollectDifferences = EnumerableCollectDifferences;
			}
			else if (typeof(IDictionary).IsAssignableFrom(type))
			{
				CollectDifferences = DictionaryCollectDifferences;
			}
			else
			{
				CollectDifferences = OtherCollectDifferences;
			}
		}
		
		/// <summary>
		/// Static cache shared by all TypeInfo users; the TypeValueFactory handed to it builds the
		/// TypeInfo for a Type.
		/// </summary>
		public static readonly IDictionary<Type, TypeInfo> TypeCache = new ReflectionUtils.ThreadSafeDictionary<Type, TypeInfo>(TypeValueFactory);
		
		
		public Func<object, object, bool> DiffersFrom { get; private set; }
		
		public Func<object, object, bool> IsTrivial { get; private set; }
		public Func<object, bool> IsTrivialDefault { get; private set; }
				
		public Func<object, bool, bool, bool> Validate { get; private set; }
		
		/// <summary>
		/// Arguments run updated, then original; implementations append what they find to the list
		/// under the path formed from prefix and name.
		/// </summary>
		public delegate void CollectDifferencesMethod(object updated, object original, List<Difference> differences, string prefix, string name, CollectDifferencesContext context);
		public CollectDifferencesMethod CollectDifferences { get; private set; }


		private static bool GenericDiffersFrom(object obj1, object obj2)
		{
			return !object.Equals(obj1, obj2);
		}

		private static bool ArrayDiffersFrom(object obj1, object obj2)
		{
			if ((obj1 == null) != (obj2 == null))
			{
				return true;
			}
			if (obj1 == null)
			{
				return false;
			}
			Array array1 = (Array)obj1;
			Array array2 = (Array)obj2;
			// Lengths of dimension 0 are compared, and elements are read with a single index.
			if (array1.GetLength(0) != array2.GetLength(0))
			{
				return true;
			}

			int length = array1.GetLength(0);
			for (int i = 0; i < length; i++)
			{
				object value1 = array1.GetValue(i);
				object value2 = array2.GetValue(i);
				// Elements are compared position by position, so {1,2} and {2,1} differ.
				if (CollectionValuesDiffer(value1, value2))
				{
					return true;
				}
			}
			return false;
		}
		
		private static bool ListDiffersFrom(object obj1, object obj2)
		{
			if ((obj1 == null) != (obj2 == null))
			{
				return true;
			}
			if (obj1 == null)
			{
				return false;
			}
			IList list1 = (IList)obj1;
			IList list2 = (IList)obj2;
			if (list1.Count != list2.Count)
			{
				return true;
			}

			int count = list1.Count;
			for (int i = 0; i < count; i++)
			{
				object value1 = list1[i];
				object value2 = list2[i];
				if (CollectionValuesDiffer(value1, value2))
				{
					return true;
				}
			}
			return false;
		}

		private static bool DictionaryDiffersFrom(object obj1, object obj2)
		{
			if ((obj1 == null) != (obj2 == null))
			{
				return true;
			}
			if (obj1 == null)
			{
				return false;
			}
			IDictionary dictionary1 = (IDictionary)obj1;
			IDictionary dictionary2 = (IDictionary)obj2;
			if (dictionary1.Count != dictionary2.Count)
			{
				return true;
			}
			// Equal counts, plus every key of the first dictionary being present in the second,
			// means both hold the same keys. For example, {a:1,b:2} against {a:1,c:2} fails at b.
			foreach (object key in dictionary1.Keys)
			{
				object value1 = dictionary1[key];
				if (!dictionary2.Contains(key))
				{
					return true;
				}
				object value2 = dictionary2[key];
				if (CollectionValuesDiffer(value1, value2))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Values of different runtime types differ even when they look equal, such as boxed int 1
		/// against long 1; values of the same type use that type's DiffersFrom.
		/// </summary>
		private static bool CollectionValuesDiffer(object value1, object value2)
		{
			if ((value1 == null) != (value2 == null))
			{
				return true;
			}
			if (value1 == null)
			{
				return false;
			}
			Type value1Type = value1.GetType();
			if (value1Type != value2.GetType())
			{
				return true;
			}
			return TypeCache[value1Type].DiffersFrom(value1, value2);
		}
		
		private static bool ArrayIsTrivial(object obj, object trivial)
		{
			// The trivial argument is compared only with the whole array; elements are checked
			// against their own type's default, so an int[] {0,0} is trivial and {0,3} is not.
			// Null elements are skipped.
			if (object.Equals(obj, trivial) || obj == null)
			{
				return true;
			}
			
			Array array = (Array)obj;
			foreach (object subObj in array)
			{
				if (subObj != null && !TypeCache[subObj.GetType()].IsTrivialDefault(subObj))
				{
					return false;
				}
			}
			return true;
		}
		
		private static bool ListIsTrivial(object obj, object trivial)
		{
			if (object.Equals(obj, trivial) || obj == null)
			{
				return true;
			}
			
			IList list = (IList)obj;
			// As with arrays, each non-null element must be trivial at its own type's default.
			foreach (object subObj in list)
			{
				if (subObj != null && !TypeCache[subObj.GetType()].IsTrivialDefault(subObj))
				{
					return false;
				}
			}
			return true;
		}
		
		private static bool DictionaryIsTrivial(object obj, object trivial)
		{
			if (object.Equals(obj, trivial) || obj == null)
			{
				return true;
			}
			
			IDictionary dictionary = (IDictionary)obj;
			foreach (DictionaryEntry pair in dictionary)
			{
				// Both keys and values must be trivial at their type's default for the dictionary
				// to count as trivial.
				if (pair.Key != null && !TypeCache[pair.Key.GetType()].IsTrivialDefault(pair.Key))
				{
					return false;
				}
				if (pair.Value != null && !TypeCache[pair.Value.GetType()].IsTrivialDefault(pair.Value))
				{
					return false;
				}
			}
			return true;
		}
		
		private static bool ArrayValidate(object obj, bool nullAllowed, bool nullEntriesAllowed)
		{
			if (obj == null)
			{
				// The collection itself may be null only when nullAllowed; its entries follow the
				// separate nullEntriesAllowed flag.
				return nullAllowed;
			}

			Array array = (Array)obj;
			foreach (object entry in array)
			{
				if (!ValidateEntry(entry, nullEntriesAllowed))
				{
					return false;
				}
			}
			return true;
		}

		private static bool ValidateEntry(object obj, bool nullEntriesAllowed)
		{
			if (obj == null)
			{
				return nullEntriesAllowed;
			}

			// nullEntriesAllowed is passed as both the optional and the recursive flag, so nested
			// collections apply the same null rule to themselves and to their entries.
			return TypeCache[obj.GetType()].Validate(obj, nullEntriesAllowed, nullEntriesAllowed);
		}
		
		private static bool ListValidate(object obj, bool nullAllowed, bool nullEntriesAllowed)
		{
			if (obj == null)
			{
				return nullAllowed;
			}
			
			IList list = (IList)obj;
			foreach (object entry in list)
			{
				if (!ValidateEntry(entry, nullEntriesAllowed))
				{
					return false;
				}
			}
			return true;
		}
		
		private static bool DictionaryValidate(object obj, bool nullAllowed, bool nullEntriesAllowed)
		{
			if (obj == null)
			{
				return nullAllowed;
			}

			IDictionary dictionary = (IDictionary)obj;
			foreach (DictionaryEntry pair in dictionary)
			{
				if (!ValidateEntry(pair.Key, nullEntriesAllowed))
				{
					return false;
				}
				if (!ValidateEntry(pair.Value, nullEntriesAllowed))
				{
					return false;
				}
			}
			return true;
		}

		private static bool ValidateOtherObjects(object obj, bool nullAllowed, bool nullEntriesAllowed)
		{
			if (obj == null)
			{
				return nullAllowed;
			}
			// Types with no Validate of their own and no collection handler accept any non-null
			// value.
			return true;
		}
		
		private static void EnumerableCollectDifferences(object updated, object original, List<Difference> differences, string prefix, string name, CollectDifferencesContext context)
		{
			// CollectEnumerableDifferences takes the original before the updated sequence, and the
			// callback routes each pair of elements back through AddIfDifferent.
			Difference.CollectEnumerableDifferences(differences, Difference.AppendPath(prefix, name), (IEnumerable)original, (IEnumerable)updated, null,
				delegate(List<Difference> ldiffs, string lprefix, string lname, object lorig, object lnewv)
				{
					AddIfDifferent(ldiffs, lprefix, lname, lorig, lnewv, context);
				}
			);
		}

		private static void DictionaryCollectDifferences(object updated, object original, List<Difference> differences, string prefix, string name, CollectDifferencesContext context)
		{
			Difference.CollectDictionaryDifferences(differences, Difference.AppendPath(prefix, name), (IDictionary)original, (IDictionary)updated, null, null,
				delegate(List<Difference> ldiffs, string lprefix, string lname, object lorig, object lnewv)
				{
					AddIfDifferent(ldiffs, lprefix, lname, lorig, lnewv, context);
				}
			);
		}

		private static void OtherCollectDifferences(object updated, object original, List<Difference> differences, string prefix, string name, CollectDifferencesContext context)
		{
			// Prefix and name are passed separately here, whereas the collection handlers join
			// them into one path first.
			Difference.AddNewIfDifferent(differences, prefix, name, original, updated);
		}
		
		private static void AddIfDifferent(List<Difference> differences, string prefix, string name, object originalValue, object newValue, CollectDifferencesContext context)
		{
			// A value appearing or vanishing is recorded directly, and two nulls record nothing.
			// Otherwise the original's runtime type picks the collector, which receives the
			// updated value before the original.
			if ((originalValue == null) != (newValue == null))
			{
				Difference.AddNewIfDifferent(differences, prefix, name, originalValue, newValue);
				return;
			}
			if (originalValue == null)
			{
				return;
			}
			TypeCache[originalValue.GetType()].CollectDifferences(newValue, originalValue, differences, prefix, name, context);
		}

		
		private static TypeInfo TypeValueFactory(Type type)
		{
			// All the reflection for a type happens once, in the constructor, when its entry is
			// built.
			return new TypeInfo(type);
		}

	}
}
