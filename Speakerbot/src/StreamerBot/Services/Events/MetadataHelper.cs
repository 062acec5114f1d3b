/*
 * Builds lookup tables over every EventType value once, at type initialization, by wrapping each
 * value in an EventDescriptor and indexing the descriptors by source, by kind and by lowercased
 * names.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Speaker.bot.Services.Events.Models;

internal static class EventDescriptorRegistry
{
    internal static Dictionary<string, List<string>> AvailableEvents;

    internal static Dictionary<EventSource, List<EventType>> TypesBySource;

    internal static Dictionary<EventType, EventDescriptor> EventMappings;

    internal static Dictionary<Tuple<string, string>, EventType> EventMap;

    static EventDescriptorRegistry()
    {
        // All four tables come from this one list, so they cover the same set of events.
        var allMetadata = Enum.GetValues(typeof(EventType)).Cast<EventType>().Select(_ => new EventDescriptor(_)).ToList();

        TypesBySource = allMetadata
            .GroupBy(_ => _.Origin)
            .ToDictionary(_ => _.Key, _ => _.Select(entry => entry.EventKind).ToList());

        AvailableEvents = allMetadata
            .GroupBy(_ => _.Origin)
            .ToDictionary(_ => _.Key.ToString(), _ => _.Select(entry => entry.TypeName).ToList());

        EventMappings = allMetadata.ToDictionary(_ => _.EventKind, _ => _);

        // Callers must lowercase both name parts to hit a key. Two descriptors with the same
        // lowercased pair make ToDictionary throw, which fails type initialization.
        EventMap = allMetadata.ToDictionary(_ => Tuple.Create(_.SourceName.ToLowerInvariant(), _.TypeName.ToLowerInvariant()), _ => _.EventKind);
    }
}
