using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The TTS engines of this assembly: every class marked with <see cref="ServiceAttribute" />, ordered by name.
/// </summary>
public static class PluginRegistry
{
    public static List<TypeAttributePair2> Plugins { get; }

    public static Dictionary<string, TypeAttributePair2> PluginsById { get; }

    public static Dictionary<Type, TypeAttributePair2> PluginsByType { get; }

    static PluginRegistry()
    {
        Plugins = (
            from type in typeof(PluginRegistry).Assembly.GetTypes()
            let attributes = type.GetCustomAttributes(typeof(ServiceAttribute), true)
            where attributes.Length != 0
            select new TypeAttributePair2 { Type = type, Attribute = attributes.Cast<ServiceAttribute>().First() } into plugin
            orderby plugin.Attribute.Name
            select plugin
        ).ToList();
        PluginsById = Plugins.ToDictionary(plugin => plugin.Attribute.Id);
        PluginsByType = Plugins.ToDictionary(plugin => plugin.Type);
    }
}
