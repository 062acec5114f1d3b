/*
 * Defines two attributes for properties: a flag that carries no data, and a name-and-alias pair.
 */
using System;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class MarkerAttribute : Attribute{
}


/// <summary>
/// AllowMultiple lets one property carry several name and alias pairs.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
public class AliasAttribute : Attribute
{
    private string _name;
    private string _alias;

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string Alias
    {
        get => _alias;
        set => _alias = value;
    }
}
