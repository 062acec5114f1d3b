/*
 * Defines two property attributes: a marker with no data and a repeatable name-and-title alias.
 */
using System;

[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public class PropertyMarkerAttribute : Attribute { }

/// <summary>
/// One property may carry several of these aliases.
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
public class AliasAttribute : Attribute
{
    public string Name { get; set; }

    public string Title { get; set; }
}
