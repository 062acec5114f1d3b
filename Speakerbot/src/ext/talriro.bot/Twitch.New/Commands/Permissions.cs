/*
 * Holds a role mask and a voice command list, stored by Newtonsoft.Json under "permissions" and
 * "commands"; assigning Permissions raises PropertyChanged.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

public class ObservableModel : INotifyPropertyChanged
{
    /// <summary>
    /// A new instance allows all five listed roles until changed.
    /// </summary>
    private ChatterRoles _permissions = ChatterRoles.Broadcaster | ChatterRoles.Moderator | ChatterRoles.Subscriber | ChatterRoles.Vip | ChatterRoles.Regular;

    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("permissions")]
    public ChatterRoles Permissions
    {
        get => this._permissions;
        set => ChangeNotifier.RaiseAndSetIfChanged(this, ref this._permissions, value, this.PropertyChanged, nameof(Permissions));
    }

    [JsonProperty("commands")]
    public ObservableCollection<VoiceCommand> Commands = new ObservableCollection<VoiceCommand>();
}
