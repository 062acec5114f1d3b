/*
 * Defines a text replacement rule: a string to find, the string to put in its place, and an on/off
 * flag. Each of the three properties raises PropertyChanged through the shared helper when set,
 * and is serialized under "enabled", "replace" and "with".
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

public class ReplacementRule : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private string _orgstring;
    private string _repstring;
    [JsonProperty("enabled")]
    public bool Enabled
    {
        get { return _enabled; }
        set { NotifyPropertyChangedExtensions.Set(this, ref _enabled, value, PropertyChanged, nameof(Enabled)); }
    }
    [JsonProperty("replace")]
    public string Replace
    {
        get { return _orgstring; }
        set { NotifyPropertyChangedExtensions.Set(this, ref _orgstring, value, PropertyChanged, nameof(Replace)); }
    }
    [JsonProperty("with")]
    public string With
    {
        get { return _repstring; }
        set { NotifyPropertyChangedExtensions.Set(this, ref _repstring, value, PropertyChanged, nameof(With)); }
    }

    /// <summary>
    /// New rules start enabled unless a constructor argument says otherwise.
    /// </summary>
    private bool _enabled = true;
    public ReplacementRule()
    {
    }

    /// <summary>
    /// Assigns through the properties rather than the fields, so the same set logic runs as for
    /// later edits.
    /// </summary>
    public ReplacementRule(string replace, string _with, bool enabled = true)
    {
        Enabled = enabled;
        Replace = replace;
        With = _with;
    }
}
