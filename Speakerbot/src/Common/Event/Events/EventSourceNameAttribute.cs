/*
 * Gives an event source value a name that EventDescriptor reads back.
 */
using System;

[Serializable]
public class EventSourceNameAttribute : Attribute
{
    public string Name { get; set; }

    public EventSourceNameAttribute(string name)
    {
        this.Name = name;
    }
}
