using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;  // For MethodImpl

public class SpeechProfile : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("id")]
    public Guid Id { get => _id; set => _id = value; }

    private Guid _id;

    [JsonProperty("name")]
    public string Name
    {
        get => _name;
        [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _name, value, PropertyChanged, Module.s<string>(964821648));
    }
    
    private string _name;

    [JsonProperty("voices")]
    public ObservableCollection<string> Voices =
            new ObservableCollection<string> { };

    [JsonProperty("locales")]
    public ObservableCollection<string> Locales =
            new ObservableCollection<string> { };
}
