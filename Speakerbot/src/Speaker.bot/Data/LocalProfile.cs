/*
 * SpeechProfile holds a profile's name, optional audio device and voice settings, and reports
 * changes through PropertyChanged so list rows and wrappers can refresh. ProfileWrapper copies a
 * profile's name and Id for display, keeps the name in step by subscribing to the profile, and
 * compares wrappers by that Id. Detach drops the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

public class SpeechProfile : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    public Guid Id { get; set; }

    private Guid? audioDevice;
    public Guid? AudioDevice
    {
        get => audioDevice;
        set => ChangeNotifier.SetField(this, ref audioDevice, value, PropertyChanged, nameof(AudioDevice));
    }

    private string name;
    public string Name
    {
        get => name;
        set => ChangeNotifier.SetField(this, ref name, value, PropertyChanged, nameof(Name));
    }

    public ObservableCollection<PlaybackSettings> Voices { get; set; } = new ObservableCollection<PlaybackSettings>();

    public SpeechProfile()
    {
    }

    /// <summary>
    /// Until this is called, adding or removing voices raises no PropertyChanged; afterwards every
    /// collection change is reported as a change to Voices.
    /// </summary>
    public void WatchVoices() =>
        Voices.CollectionChanged += Voices_CollectionChanged;

    private void Voices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
        ChangeNotifier.RaisePropertyChanged(this, PropertyChanged, nameof(Voices));

    public PlaybackSettings GetRandomVoice()
    {
        if (Voices.Count == 0)
            return PlaybackSettings.Default;

        else if (Voices.Count == 1)
            return Voices[0];

        else
        {
            // The upper bound is exclusive, so with three voices Next(0, 3) yields index 0, 1 or
            // 2.
            var index = new Random().Next(0, Voices.Count);

            return Voices[index];
        }
    }
}

public class ProfileWrapper : IEquatable<ProfileWrapper>
{
    private readonly SpeechProfile _source;

    public string DisplayName { get; set; }
    public Guid? DeviceId { get; set; }

    public ProfileWrapper()
    {

    }

    private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Runs on any property change of the profile, including AudioDevice and Voices, and raises
        // no notification of its own.
        DisplayName = _source.Name;
    }

    public ProfileWrapper(SpeechProfile source)
    {
        this._source = source;
        this.DisplayName = this._source.Name;
        // DeviceId holds the profile's Id rather than its AudioDevice, so equality and hashing
        // compare profiles.
        this.DeviceId = new Guid?(this._source.Id);
        this._source.PropertyChanged += Source_PropertyChanged;
    }

    public void Detach()
    {
        if (this._source != null)
            _source.PropertyChanged -= Source_PropertyChanged;
    }

    public override string ToString() => this.DisplayName;

    public override bool Equals(object obj) => Equals(obj as ProfileWrapper);

    /// <summary>
    /// Wrappers built with the parameterless constructor keep a null DeviceId, so all of them equal
    /// one another.
    /// </summary>
    public bool Equals(ProfileWrapper other)
    {
        return other != null &&
               (ReferenceEquals(this, other) ||
                (this.GetType() == other.GetType() &&
                 this.DeviceId == other.DeviceId));
    }

    public override int GetHashCode() => this.DeviceId.GetHashCode();

    public static bool operator ==(ProfileWrapper item, ProfileWrapper item2)
    {
        return EqualityComparer<ProfileWrapper>.Default.Equals(item, item2);
    }

    public static bool operator !=(ProfileWrapper item, ProfileWrapper item2)
    {
        return !(item == item2);
    }
}
