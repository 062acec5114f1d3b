/*
 * Pairs a set of user roles with an observable list of voice commands, both serialized with
 * Newtonsoft.Json. Only Permissions goes through the shared helper; Commands is a plain public
 * field.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

public class CommandPermissions : INotifyPropertyChanged {
    [JsonProperty("permissions")]
    public UserRoles Permissions {
        get { return _permissions; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _permissions, value,
                PropertyChanged, Module.p<string>(-1342312407));
        }
    }

    [JsonProperty("commands")] public ObservableCollection<VoiceCommand> Commands = new ObservableCollection<VoiceCommand>();

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The default joins five UserRoles values with bitwise OR, so a new or deserialized instance
    /// without "permissions" carries all five.
    /// </summary>
    private UserRoles _permissions = UserRoles.Broadcaster | UserRoles.Moderator | UserRoles.Subscriber | UserRoles.Vip | UserRoles.Regular;
}
