/*
 * Holds a voice profile that raises change notifications, a snapshot of it that tracks its name
 * and compares by Id, and a list row that shows its name and voice count. Both the snapshot and
 * the row subscribe to the profile's PropertyChanged event. Voices edits only reach that event
 * after SubscribeVoiceChanges has been called.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Serilog;

public class VoiceProfile2 : INotifyPropertyChanged
{
    private Guid? _audioDevice;
    private string _name;

    public Guid Id { get; set; }
    public Guid? AudioDevice 
    {
        get => _audioDevice;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangedHelper.SetField(this, ref _audioDevice, value, PropertyChanged, nameof(AudioDevice));
    }
    public string Name
    {
        get => _name;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangedHelper.SetField(this, ref _name, value, PropertyChanged, nameof(Name));
    }

    public ObservableCollection<VoiceProfile3> Voices { get; set; } = new ObservableCollection<VoiceProfile3>();


    /// <summary>
    /// Returns a shared empty voice when the collection has none and the only voice when it has
    /// one, so the random draw runs only with two or more voices.
    /// </summary>
    public VoiceProfile3 PickRandomVoice()
    {
        if (Voices.Count == 0)
        {
            return VoiceProfile3.EmptyVoice;
        }
        if (Voices.Count == 1)
        {
            return Voices[0];
        }
        var r = RandomSource.Next(0, Voices.Count - 1);
        return Voices[r];

    }
    public VoiceProfile2()
    {
    }

    /// <summary>
    /// Until this is called, adding or removing voices raises no PropertyChanged, so views showing
    /// the voice count stay stale.
    /// </summary>
    public void SubscribeVoiceChanges()
    {
        Voices.CollectionChanged += CollectionChanged;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        PropertyChangedHelper.RaisePropertyChanged(this, PropertyChanged, nameof(Voices));
    }
    public event PropertyChangedEventHandler PropertyChanged;
}

/// <summary>
/// The parameterless constructor leaves the profile reference null, so such a snapshot never tracks
/// a name and Unsubscribe does nothing for it.
/// </summary>
public class ProfileSnapshot : IEquatable<ProfileSnapshot>
{
    private readonly VoiceProfile2 _audioLocation;

    public string Name { get; set; }

    public Guid? Id { get; set; }

    public ProfileSnapshot()
    {
    }

    public ProfileSnapshot(VoiceProfile2 audioLocation)
    {
        _audioLocation = audioLocation;
        Name = _audioLocation.Name;
        Id = _audioLocation.Id;
        _audioLocation.PropertyChanged += PropertyChangedEventHandler;
    }

    /// <summary>
    /// Any property change on the profile, including AudioDevice or Voices, re-copies Name; Id is
    /// not refreshed.
    /// </summary>
    private void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
    {
        Name = _audioLocation.Name;
    }

    /// <summary>
    /// Call this when the snapshot is discarded, or the profile's event keeps a reference to it.
    /// </summary>
    public void Unsubscribe()
    {
        if (_audioLocation == null)
        {
            return;
        }
        _audioLocation.PropertyChanged -= PropertyChangedEventHandler;
    }

    public override string ToString()
    {
        return Name;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ProfileSnapshot);
    }

    public bool Equals(ProfileSnapshot other)
    {
        if (ReferenceEquals(other, null))
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Exact runtime types must match, so a subclass instance never equals a base instance with
        // the same Id.
        if (GetType() != other.GetType())
        {
            return false;
        }
        // Only Id counts: two snapshots with different names but the same Id are equal, and two
        // with null Ids are equal too.
        return Id == other.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public static bool operator ==(ProfileSnapshot left, ProfileSnapshot right)
    {
        if (ReferenceEquals(left, null))
        {
            return ReferenceEquals(right, null);
        }
        return left.Equals(right);
    }

    public static bool operator !=(ProfileSnapshot left, ProfileSnapshot right)
    {
        return !(left == right);
    }
}

public class NAudioAudioLocationListViewItem : System.Windows.Forms.ListViewItem
{
    private readonly VoiceProfile2 _audioLocation;
    public VoiceProfile2 Profile => _audioLocation;

    public NAudioAudioLocationListViewItem(VoiceProfile2 audioLocation)
    {
        _audioLocation = audioLocation;
        Tag = audioLocation;
        _audioLocation.PropertyChanged += _audioLocation_PropertyChanged;
        Text = audioLocation.Name;
        SubItems.Add(audioLocation.Voices.Count.ToString());
    }

    private void _audioLocation_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The event may come from a non-UI thread, so the handler re-queues itself on the
        // ListView's thread and updates the cells only there.
        if (this.ListView.InvokeRequired)
        {
            this.ListView.BeginInvoke(new Action(() => _audioLocation_PropertyChanged(sender, e)));
            return;
        }
        // Sub-item 0 is the row's own Text, so this updates the name column; sub-item 1 is the
        // voice count added in the constructor.
        SubItems[0].Text = _audioLocation.Name;
        SubItems[1].Text = _audioLocation.Voices.Count.ToString();
    }

}
