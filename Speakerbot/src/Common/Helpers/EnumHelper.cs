using System;
using System.Reflection;

/// <summary>Reads the attribute on an enum value (missing from the first commit; written from its caller, EventDescriptor).</summary>
internal static class EnumHelper
{
    public static T ParseAttribute<T>(Enum value) where T : Attribute =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
}
