#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Speaker.bot.Services.Events.Models;

internal static class EventLookupTables
{
    internal static Dictionary<string, List<string>> TypeNamesBySourceName;

    internal static Dictionary<EventSource, List<EventType>> TypesBySource;

    internal static Dictionary<EventType, EventMetadata> EntriesByType;

    internal static Dictionary<Tuple<string, string>, EventType> TypesByNameKey;

    static EventLookupTables()
    {
        var allMetadata = Enum.GetValues(typeof(EventType)).Cast<EventType>().Select(_ => new EventMetadata(_)).ToList();

        TypesBySource = allMetadata
            .GroupBy(_ => _.SourceKind, (source, entries) => new SourceTypePair<EventSource, List<EventType>>(source, entries.Select(entry => entry.Kind).ToList()))
            .ToDictionary(_ => _.Source, _ => _.Types);

        TypeNamesBySourceName = allMetadata
            .GroupBy(_ => _.SourceKind, (source, entries) => new SourceTypePair<EventSource, List<string>>(source, entries.Select(entry => entry.Type).ToList()))
            .ToDictionary(_ => _.Source == EventSource.Custom ? "_" : _.Source.ToString(), _ => _.Types);

        EntriesByType = allMetadata.ToDictionary(_ => _.Kind, _ => _);

        TypesByNameKey = allMetadata.ToDictionary(_ => Tuple.Create((_.SourceKind == EventSource.Custom ? "_" : _.Source.ToLowerInvariant()), _.Type.ToLowerInvariant()), _ => _.Kind);
    }
}
