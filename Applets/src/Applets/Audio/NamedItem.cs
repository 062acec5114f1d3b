/*
 * Holds a display name and optional Guid for a selectable entry, formatting it with a suffix
 * unless suppressed, and supplies one shared entry with no Id.
 */
using System;

public class NamedItem
{
    private string _name;
    private Guid? _id;
    private bool _suppressSuffix;

    public string Name { get => _name; set => _name = value; }
    public Guid? Id { get => _id; set => _id = value; }
    public bool SuppressSuffix { get => _suppressSuffix; set => _suppressSuffix = value; }

    public override string ToString()
    {
        // No separator is added, so Name "Speakers" yields "Speakers(Multimedia)"; a null Name
        // yields just "(Multimedia)".
        return Name + (SuppressSuffix ? "" : "(Multimedia)");
    }

    public static NamedItem Default
    {
        get
        {
            return DefaultInstance;
        }
    }

    /// <summary>
    /// Default returns this same object each time, so property changes made through either member
    /// are seen by all callers.
    /// </summary>
    public static readonly NamedItem DefaultInstance = new NamedItem() { Name = "<All Devices>", Id = null, SuppressSuffix = true };
}
