/*
 * For one reflected property or field, caches the value accessors and the delegates used when
 * saving, which decide whether the value differs, is trivial, is valid, and which differences to
 * collect. Each delegate starts from the shared TypeInfo.TypeCache entry for the member's declared
 * type and is then adjusted by attributes on the member. IgnoreDifferences and
 * IgnoreNonTrivialValue leave DiffersFrom or IsTrivial unset. TrivialValue changes what IsTrivial
 * compares against, Optional and AllowNullEntries are bound into Validate, and
 * DoNotCollectDifferences swaps in a collector that does nothing.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using Rebar.Saving.SerializationReflection;


namespace Rebar.Saving
{
	public class SerializedMember
	{

        public SerializedMember(PropertyInfo propertyInfo)
        {
            Setter = ReflectionUtils.GetSetMethod(propertyInfo);
            Getter = ReflectionUtils.GetGetMethod(propertyInfo);
			Type = propertyInfo.PropertyType;
			// Type must be assigned before this call, because SetupAttributeValueCache looks up
			// TypeInfo.TypeCache[Type].
			SetupAttributeValueCache(propertyInfo);
        }

        public SerializedMember(FieldInfo fieldInfo)
        {
            Setter = fieldInfo.SetValue;
            Getter = fieldInfo.GetValue;
			Type = fieldInfo.FieldType;
			SetupAttributeValueCache(fieldInfo);
        }
		
		public ReflectionUtils.GetDelegate Getter { get; private set; }
        public ReflectionUtils.SetDelegate Setter { get; private set; }
        
        
        public Type Type { get; private set; }
        
        /// <summary>
        /// When true, DiffersFrom is left null, so callers must check this flag before calling it.
        /// </summary>
        public bool IgnoreDifferences { get; private set; }
        public Func<object, object, bool> DiffersFrom { get; private set; }
        
        /// <summary>
        /// When true, IsTrivial is left null, so callers must check this flag before calling it.
        /// </summary>
        public bool AlwaysTrivial { get; private set; }
        public Func<object, bool> IsTrivial { get; private set; }
        
        public bool Optional { get; private set; }
        public Func<object, bool> Validate { get; private set; }

        public TypeInfo.CollectDifferencesMethod CollectDifferences { get; private set; }

        private void SetupAttributeValueCache(MemberInfo info)
        {
            IgnoreDifferences = info.GetCustomAttributes(typeof(IgnoreDifferencesAttribute), false).Length > 0;
            if (!IgnoreDifferences)
            {
                DiffersFrom = TypeInfo.TypeCache[Type].DiffersFrom;
            }
			
			AlwaysTrivial = info.GetCustomAttributes(typeof(IgnoreNonTrivialValueAttribute), false).Length > 0;
			if (!AlwaysTrivial)
			{
				object trivialValue;
				object[] trivialValues = info.GetCustomAttributes(typeof(TrivialValueAttribute), false);
				if (trivialValues.Length > 0)
				{
					trivialValue = ((TrivialValueAttribute)trivialValues[0]).Value;
				}
				else
				{
					// Without a TrivialValue attribute, the member is trivial at its type's
					// default: null for reference types, or a zero-filled instance such as 0 or
					// false for value types.
					trivialValue = null;
					if (Type.IsValueType)
					{
						trivialValue = Activator.CreateInstance(Type);
					}
				}
				
				Func<object, object, bool> isTrivialWithExplicitTrivialValue = TypeInfo.TypeCache[Type].IsTrivial;
				// The trivial value is captured once here, so IsTrivial needs only the member
				// value. For example, for an int member with trivial value 5, IsTrivial(5) is true
				// and IsTrivial(0) is false under the plain equality check.
				IsTrivial = obj => isTrivialWithExplicitTrivialValue(obj, trivialValue);
			}
			
			Optional = info.GetCustomAttributes(typeof(OptionalAttribute), false).Length > 0;
			bool recursivelyAllowNullEntries = info.GetCustomAttributes(typeof(AllowNullEntriesAttribute), false).Length > 0;
			Func<object, bool, bool, bool> typeValidateMethod = TypeInfo.TypeCache[Type].Validate;
			// Optional lets the member itself be null, and AllowNullEntries is passed on as the
			// flag that lets collection entries, and their nested entries, be null.
			Validate = obj => typeValidateMethod(obj, Optional, recursivelyAllowNullEntries);

			bool ignoreCollectionDifferences = info.GetCustomAttributes(typeof(DoNotCollectDifferencesAttribute), false).Length > 0;
			if (ignoreCollectionDifferences)
			{
				CollectDifferences = CollectNoDifferences;
			}
			else
			{
				CollectDifferences = TypeInfo.TypeCache[Type].CollectDifferences;
			}
        }

        private void CollectNoDifferences(object updated, object original, List<Difference> differences, string prefix, string name, CollectDifferencesContext context)
        {
        }
    }
}
