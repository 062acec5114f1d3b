/*
 * Models an audio source that raises change notifications for its device, name and voice list, and
 * a view that copies its name and id for display and comparison. The view listens to the source's
 * PropertyChanged to keep its name current. Edits to the voice list are only announced after
 * AttachVoiceEvents has been called.
 */
using Speaker.bot.Common.DataModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class AudioSource : INotifyPropertyChanged
{

    public AudioSource()
    {
    }

    /// <summary>
    /// Subscribes only to the collection held at call time, so a later replacement of Voices is not
    /// watched. Calling this twice makes each edit announce twice.
    /// </summary>
    public void AttachVoiceEvents()
    {
        this.Voices.CollectionChanged += Voices_CollectionChanged;
    }



    /// <summary>
    /// Event triggered when a property is changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    private Guid _id;

    public Guid Id { get => _id; set => _id = value; }

    Guid? _audioDevice;
    public Guid? AudioDevice
    {
        get => _audioDevice;
        set => this.SetProperty(ref _audioDevice, value, this.PropertyChanged);
    }
    string _name;
    public string Name
    {
        get => _name;
        set => this.SetProperty(ref _name, value, this.PropertyChanged);
    }

    public ObservableCollection<SpeechPreset> Voices { get; set; } = new ObservableCollection<SpeechPreset>();

    /// <summary>
    /// With no voices this falls back to SpeechPreset.Default. With one voice it returns that voice
    /// without drawing a random index.
    /// </summary>
    public SpeechPreset GetRandomVoice()
    {
        if (this.Voices.Count == 0) return SpeechPreset.Default;
        if (this.Voices.Count == 1) return this.Voices[0];

        int randomIndex = RandomProvider.Next(0, this.Voices.Count - 1);
        return this.Voices[randomIndex];
    }

    /// <summary>
    /// Turns any add, remove, move or reset on the voice list into one Voices notification, so
    /// listeners can refresh the count.
    /// </summary>
    private void Voices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        this.OnPropertyChanged(this.PropertyChanged, nameof(this.Voices));
    }
}

public class AudioSourceView : IEquatable<AudioSourceView>
{
    /// <summary>
    /// Null after the parameterless constructor, hence the check in PropogateChanges.
    /// </summary>
    readonly AudioSource speakerBank;

    public String Name { get; set; }
    public Guid? Id { get; set; }

    public AudioSourceView() { }

    public AudioSourceView(AudioSource bank)
    {
        this.speakerBank = bank;
        this.Name = this.speakerBank.Name;
        this.Id = this.speakerBank.Id;
        this.speakerBank.PropertyChanged += SpeakerBank_PropertyChanged;
    }

    /// <summary>
    /// Runs on every property change of the source, not only Name. Id is copied once, in the
    /// constructor.
    /// </summary>
    private void SpeakerBank_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        this.Name = this.speakerBank.Name;
    }

    /// <summary>
    /// Detaches from the source, after which Name stops following it.
    /// </summary>
    public void PropogateChanges()
    {
        if (this.speakerBank == null) return;
        this.speakerBank.PropertyChanged -= SpeakerBank_PropertyChanged;
    }


    public override string ToString()
    {
        return this.Name;
    }

    public override bool Equals(object obj)
    {
        if (obj is AudioSourceView bankItem)
            return bankItem.Equals(this);

        return false;
    }

    public bool Equals(AudioSourceView other)
    {
        if (other is null)
            return false;

        // Optimization for a common success case.
        if (Object.ReferenceEquals(this, other))
            return true;

        // If run-time types are not exactly the same, return false.
        if (this.GetType() != other.GetType())
            return false;

        // Two views whose Id is null compare equal.
        return (this.Id == other.Id);
    }

    public static bool operator ==(AudioSourceView left, AudioSourceView right)
    {
        return left is null ? right is null : left.Equals(right);
    }
    public static bool operator !=(AudioSourceView left, AudioSourceView right) => !(left == right);

    /// <summary>
    /// Hashes only Id to match Equals; a null Id hashes to zero.
    /// </summary>
    public override int GetHashCode()
    {
        return this.Id.GetHashCode();
    }
}
