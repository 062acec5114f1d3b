/*
 * Describes a named voice profile keyed by a Guid, with observable lists of voice and locale
 * strings, serialized with Newtonsoft.Json.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

public class VoiceProfile : INotifyPropertyChanged
{
    [JsonProperty("id")]
    public Guid Id
    {
        get { return _id; }
        // Unlike Name, Id writes its field directly and never touches the PropertyChanged event.
        set { _id = value; }
    }

    [JsonProperty("name")]
    public string Name
    {
        get { return _name; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _name, value, PropertyChanged, Module.r<string>(1690494843));
        }
    }

    /// <summary>
    /// Voices and Locales are fields, so their collections report item changes themselves, but
    /// swapping in a new collection instance raises nothing.
    /// </summary>
    [JsonProperty("voices")] public ObservableCollection<string> Voices = new ObservableCollection<string>();
    
    [JsonProperty("locales")]
    public ObservableCollection<string> Locales = new ObservableCollection<string>();

    public event PropertyChangedEventHandler PropertyChanged;
    private Guid _id;
    
    private string _name;
}
