/*
 * Scans this assembly once for types marked with ServiceOptionAttribute, then exposes them as a
 * list sorted by Name plus lookups by Id and by Type, all built together in the static
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class AttributedTypeRegistry 
{
    public static List<TtsEngine> AvailableTtsEngines => _ttsEngines;

    public static Dictionary<string, TtsEngine> EntriesById => _ttsEnginesById;

    public static Dictionary<Type, TtsEngine> EntriesByType => _ttsEnginesByType;

    private static readonly List<TtsEngine> _ttsEngines;

    private static readonly Dictionary<string, TtsEngine> _ttsEnginesById;

    private static readonly Dictionary<Type, TtsEngine> _ttsEnginesByType;

    /// <summary>
    /// Has no body; calling it only makes the static constructor run if it has not run yet.
    /// </summary>
    public static void Initialize()
    {
    }

    static AttributedTypeRegistry()
    {
        // Inherited attributes count too, and a type carrying several keeps only the first.
        _ttsEngines = (
            from x in (
                from x in typeof(AttributedTypeRegistry).Assembly.GetTypes()
                select new { Kind = x, attributes = x.GetCustomAttributes(typeof(ServiceOptionAttribute), true) }
            ).Where(x => x.attributes != null && x.attributes.Length != 0).ToList()
            select new TtsEngine
            {
                Type = x.Kind,
                Attribute = x.attributes.Cast<ServiceOptionAttribute>().First()
            } into x
            orderby x.Attribute.Name
            select x
        ).ToList();
        // Two engines with the same Id make ToDictionary throw, so the type initializer fails.
        _ttsEnginesById = _ttsEngines.ToDictionary((TtsEngine x) => x.Attribute.Id);
        _ttsEnginesByType = _ttsEngines.ToDictionary((TtsEngine x) => x.Type);
    }
}
