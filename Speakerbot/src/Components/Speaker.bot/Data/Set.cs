/*
 * Describes a named voice set with an id and lists of voice and locale strings, serialized with
 * Newtonsoft.Json. Only Name raises PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class Voice : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private String _Name;
    [Newtonsoft.Json.JsonProperty("id")]
    public Guid Id { get; set; }
    [Newtonsoft.Json.JsonProperty("name")]
    public String Name
    {
        get { return _Name; }
        set { NotifyPropertyChangedExtensions.Set(this, ref _Name, value, PropertyChanged, nameof(Name)); }
    }
    [Newtonsoft.Json.JsonProperty("voices")]
    public ObservableCollection<String> Voices = new ObservableCollection<String>();
    [Newtonsoft.Json.JsonProperty("locales")]
    public ObservableCollection<String> Locales = new ObservableCollection<String>();
}
