/*
 * Describes one event type for JSON output by reading the attributes on its enum value. The
 * EventTypeAttribute supplies the type's display name and its source, and that source's
 * EventSourceAttribute supplies the source display name. If either lookup returns null, the event
 * is marked invalid. Only Source and Type are serialized.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Speaker.bot.Services.Events.Models;

public class DispatchEvent
{
    [JsonProperty("source")]
    public string Source => EventSource.ToString();

    [JsonProperty("type")]
    public string Type => EventSource == default ? Kind.ToString() : Kind.ToString().Replace(Source, "");

    [JsonIgnore]
    public EventType Kind => Event;
    [JsonIgnore]
    public EventSource EventSource => SourceValue;
    [JsonIgnore]
    public string TypeDisplayName => EventAttribute?.Name ?? string.Empty;
    [JsonIgnore]
    public string SourceDisplayName => SourceAttribute?.Name ?? string.Empty;
    [JsonIgnore]
    public bool IsValid => _isValid;
        
    private readonly EventType Event;
    private readonly EventSource SourceValue;
    private EventTypeAttribute EventAttribute;
    private EventSourceAttribute SourceAttribute;
    private readonly bool _isValid = true;
        
    public DispatchEvent(EventType type)
    {
        Event = type;

        EventAttribute = EnumAttributeLookup.GetEnumAttribute<EventTypeAttribute>(Kind);
        // Returning early leaves SourceValue at its default, so Type then serializes the full kind
        // name.
        if (EventAttribute == null)
        {
            _isValid = false;
            return;
        }

        SourceValue = EventAttribute.Source;
        SourceAttribute = EnumAttributeLookup.GetEnumAttribute<EventSourceAttribute>(EventSource);
        if (SourceAttribute == null)
        {
            _isValid = false;
            return;
        }
    }
}

/// <summary>
/// Custom attribute for attaching a display name to each event source
/// </summary>
[Serializable]
public class EventSourceAttribute : Attribute
{
    public string Name { get; set; }

    public EventSourceAttribute(string name)
    {
        Name = name;
    }
}
    
/// <summary>
/// Custom attribute for attaching a display name and a source to each event type
/// </summary>
[Serializable]
public class EventTypeAttribute : Attribute
{
    public EventSource Source { get; set; }
    /// <summary>
    /// A default source gives null, which serializers set to ignore nulls omit.
    /// </summary>
    public string JsonSource => Source != default ? Source.ToString() : null;
        
    public string Name { get; private set; }
        
    public EventTypeAttribute(string name)
    {
        Name = name;
    }

    internal EventTypeAttribute(EventSource source, string name)
    {
        Name = name;
        Source = source;
    }
}
