/*
 * Holds one output device's name, optional audio device Guid and its list of voice presets, and
 * raises PropertyChanged through ChangeNotifier when Name or AudioDevice is set. Initialize must
 * run after construction, because only then do edits to the Voices collection also raise a
 * notification. GetRandomVoice picks a preset from that list or falls back to VoicePreset.Default.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class DeviceModel : INotifyPropertyChanged
{
    private Guid id;
    private Guid? audioDevice;
    private string name;
    private ObservableCollection<VoicePreset> voices = new ObservableCollection<VoicePreset>();

    public event PropertyChangedEventHandler PropertyChanged;

    public DeviceModel()
    {
    }

    public void Initialize()
    {
        // Subscribes only to the collection held at this moment, and calling it twice would raise
        // each notification twice.
        Voices.CollectionChanged += OnVoicesChanged;
    }

    private void OnVoicesChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, nameof(AudioDevice));
    }

    public Guid Id
    {
        get => id; set => id = value;
    }

    public Guid? AudioDevice
    {
        get => audioDevice;
        set => ChangeNotifier.SetProperty(this, ref audioDevice, value, PropertyChanged, nameof(AudioDevice));
    }

    public string Name
    {
        get => name;
        set => ChangeNotifier.SetProperty(this, ref name, value, PropertyChanged, nameof(Name));
    }

    public ObservableCollection<VoicePreset> Voices
    {
        get => voices;
        set => voices = value;
    }

    public VoicePreset GetRandomVoice()
    {
        // An empty list returns VoicePreset.Default instead of indexing into nothing.
        if (Voices.Count == 0) return VoicePreset.Default;
        if (Voices.Count == 1) return Voices[0];
        var index = RandomSource.Next(0, Voices.Count - 1);
        return Voices[index];
    }
}
