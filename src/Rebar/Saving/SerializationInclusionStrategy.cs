/*
 * Declares attributes for types, fields and properties: one type-level attribute holding separate
 * inclusion levels for properties and fields, one field or property attribute holding a value, and
 * the rest empty markers with no behavior of their own.
 */
using System;

namespace Rebar.Saving
{
    /// <summary>
    /// AllowMultiple is false, so a class or struct carries at most one strategy.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public class SerializationInclusionStrategyAttribute : Attribute
    {
        /// <summary>
        /// Properties come first and fields second, so (X, Y) sets IncludeProperties to X and
        /// IncludeFields to Y; a bare usage sets both to All.
        /// </summary>
        public SerializationInclusionStrategyAttribute(InclusionStrategyLevel includeProperties = InclusionStrategyLevel.All, InclusionStrategyLevel includeFields = InclusionStrategyLevel.All)
        {
            IncludeFields     = includeFields;
            IncludeProperties = includeProperties;
        }

        /// <summary>
        /// Public setters let named arguments in an attribute usage override either level.
        /// </summary>
        public InclusionStrategyLevel IncludeFields     { get; set; }
        public InclusionStrategyLevel IncludeProperties { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DoNotSerializeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class IgnoreDifferencesAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TrivialValueAttribute : Attribute
    {
        /// <summary>
        /// Attribute arguments must be constants, typeof expressions or arrays of them, so Value is
        /// limited to those.
        /// </summary>
        public TrivialValueAttribute(object trivialValue)
        {
            Value = trivialValue;
        }

        public object Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class IgnoreNonTrivialValueAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OptionalAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowNullEntriesAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DoNotCollectDifferencesAttribute : Attribute
    {
    }
}
