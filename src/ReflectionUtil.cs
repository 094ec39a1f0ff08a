using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Reads and writes fields and properties found by name (stats screens, node connections).
/// </summary>
public static class ReflectionUtil
{
    private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// The field or property called name on target's type. Throws MissingMemberException when
    /// there is none.
    /// </summary>
    public static MemberInfo GetMemberInfo(string name, object target)
    {
        Type type = target.GetType();
        MemberInfo member = (MemberInfo)type.GetField(name, MemberFlags) ?? type.GetProperty(name, MemberFlags);
        if (member == null)
        {
            throw new MissingMemberException(type.Name, name);
        }
        return member;
    }

    public static object GetMemberValue(MemberInfo member, object target)
    {
        FieldInfo field = member as FieldInfo;
        if (field != null)
        {
            return field.GetValue(target);
        }
        return ((PropertyInfo)member).GetValue(target, null);
    }

    /// <summary>
    /// Sets the field or property, converting value to its type when it is not already one
    /// (e.g. 0 into a float field).
    /// </summary>
    public static void SetMemberValue(MemberInfo member, object target, object value)
    {
        FieldInfo field = member as FieldInfo;
        Type type = field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
        if (value != null && !type.IsInstanceOfType(value) && value is IConvertible)
        {
            value = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        if (field != null)
        {
            field.SetValue(target, value);
        }
        else
        {
            ((PropertyInfo)member).SetValue(target, value, null);
        }
    }
}
