/*
 * Marks an event type with a name and, through the internal constructor, the source that
 * EventDescriptor uses as its origin.
 */
using System;
using Speaker.bot.Services.Events.Models;

[Serializable]
public class EventTypeAttribute : Attribute
{
    public EventSource Source { get; set; }

    public string Name { get; private set; }

    public EventTypeAttribute(string name)
    {
        Name = name;
    }

    internal EventTypeAttribute(EventSource eventSource, string name)
    {
        Name = name;
        Source = eventSource;
    }

    /// <summary>
    /// Null while Source still holds its default.
    /// </summary>
    public string SourceName => Source != default ? Source.ToString() : null;
}
