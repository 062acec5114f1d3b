/*
 * Defines a Json.NET-serializable device configuration that raises PropertyChanged when its device
 * GUID is set. Also defines enums for action kinds, combinable user roles and spam filtering, plus
 * small interfaces for reconnecting engines and resolving values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public partial class DeviceConfig : INotifyPropertyChanged
{
    private Guid? _deviceGuid;

    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("deviceGuid")] public Guid? DeviceGuid
    {
        get => _deviceGuid;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetField(ref _deviceGuid, value);
    }

    [JsonProperty("enabledEngines")] public HashSet<string> enabledEngines = new HashSet<string>();
    [JsonProperty("engineConfig")] public Dictionary<string, JObject> EngineConfig = new Dictionary<string, JObject>();

    /// <summary>
    /// CallerMemberName makes the compiler pass the calling property's name, so the DeviceGuid
    /// setter reports "DeviceGuid" without spelling it out.
    /// </summary>
    private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null) =>
        ChangeNotifier.SetField(this, ref field, value, PropertyChanged, propertyName);
}

public enum ActionKind
{
    Message = 0,
    Action = 1,
}

public interface IRefreshable
{
    void ConnectEngines();
}

/// <summary>
/// Each role is a distinct bit, so roles combine with bitwise OR; for example, Moderator | Vip
/// gives 10.
/// </summary>
[Flags]
public enum UserRoles
{
    Broadcaster = 1,
    Moderator = 2,
    Subscriber = 4,
    Vip = 8,
    Regular = 16,
    Forced = 32,
    Ignored = 64,
    Viewer = 256,
}

public enum SpamFilterMode
{
    Disabled = 0,
    Strip = 1,
    YeetAll = 2,
}

public interface IValueSource<T>
{
    T Resolve();
}
