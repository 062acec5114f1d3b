using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;  // For MethodImpl

public class CommandSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("permissions")]
    public UserRoles Permissions
    {
        get => _permissions;
        [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _permissions, value, PropertyChanged, Module.r<string>(2082480483));
    }

    [JsonProperty("commands")]
    public ObservableCollection<VoiceCommand> Commands = new ObservableCollection<VoiceCommand>();

    private UserRoles _permissions =
        UserRoles.Broadcaster |
        UserRoles.Moderator |
        UserRoles.Subscriber |
        UserRoles.Vip |
        UserRoles.Regular;
}
