/*
 * Holds a permission flag set and a list of voice commands, serialized as "permissions" and
 * "commands". Only the Permissions property raises PropertyChanged; Commands is a plain field
 * whose changes are reported by the collection's own events.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class PermissionObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("permissions")]
    public EventPermission Permissions
    {
        get { return _Permission; }
        set { NotifyPropertyChangedExtensions.Set(this, ref _Permission, value, PropertyChanged, nameof(Permissions)); }
    }
    [JsonProperty("commands")]
    public ObservableCollection<VoiceCommand> Commands = new ObservableCollection<VoiceCommand>();

    /// <summary>
    /// By default all five listed roles are allowed, combined with bitwise OR.
    /// </summary>
    private EventPermission _Permission = EventPermission.Broadcaster | EventPermission.Moderator | EventPermission.Subscriber | EventPermission.Vip | EventPermission.Regular;
}
