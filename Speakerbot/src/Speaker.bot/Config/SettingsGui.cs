/*
 * Holds settings records that Newtonsoft.Json reads and writes under the lowercase keys fixed by
 * their JsonProperty attributes. WeightedSetting, ConnectionSettings, RetrySettings and
 * ServerSettings implement INotifyPropertyChanged. Each of their setters passes
 * PropertyChangeHelper.SetField the backing field by reference, the new value and the
 * PropertyChanged event, so bound views can follow edits. UiSettings stores values directly and
 * raises no notifications. Field initializers supply the value an object keeps when its key is
 * missing from the JSON.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class WeightedSetting : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private float _weight;
    private string _string;
    /// <summary>
    /// Enabled defaults to true, so an entry built by the parameterless constructor, or read from
    /// JSON with no "enabled" key, counts as enabled.
    /// </summary>
    private bool _enabled = true;

    /// <summary>
    /// The stored key comes from the attribute, not the C# name. Renaming the property keeps old
    /// files readable, but changing this string does not.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("weight")]
    public float Weight
    {
        get => _weight;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _weight, value, PropertyChanged, Module.p<string>(2098191530));
    }

    [Newtonsoft.Json.JsonProperty("string")]
    public string String
    {
        get => _string;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _string, value, PropertyChanged, Module.r<string>(-311112012));
    }

    [Newtonsoft.Json.JsonProperty("enabled")]
    public bool Enabled
    {
        get => _enabled;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _enabled, value, PropertyChanged, Module.s<string>(-1189551085));
    }

    /// <summary>
    /// The parameterless constructor lets the JSON deserializer create an instance and then fill it
    /// through the property setters.
    /// </summary>
    public WeightedSetting()
    {
    }

    /// <summary>
    /// Assigns through the properties rather than the fields, so each value goes through SetField
    /// like any later edit. No handler can be attached while the constructor runs, so no listener
    /// sees these first values.
    /// </summary>
    public WeightedSetting(float weight, string text, bool enabled = true)
    {
        Weight = weight;
        String = text;
        Enabled = enabled;
    }
}

/// <summary>
/// ConnectionSettings and RetrySettings declare the same three properties under the same JSON keys,
/// so one stored object can be read as either type.
/// </summary>
public class ConnectionSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private bool _autoConnect;
    private bool _autoReconnect;
    /// <summary>
    /// RetryInterval has no initializer and no range check here. It is 0 unless the JSON supplies a
    /// value or a caller sets one.
    /// </summary>
    private int _retryInterval;

    [Newtonsoft.Json.JsonProperty("autoConnect")]
    public bool AutoConnect
    {
        get => _autoConnect;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _autoConnect, value, PropertyChanged, Module.t<string>(-37937040));
    }

    [Newtonsoft.Json.JsonProperty("autoReconnect")]
    public bool AutoReconnect
    {
        get => _autoReconnect;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _autoReconnect, value, PropertyChanged, Module.p<string>(2065939898));
    }

    [Newtonsoft.Json.JsonProperty("retryInterval")]
    public int RetryInterval
    {
        get => _retryInterval;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _retryInterval, value, PropertyChanged, Module.t<string>(-2116795763));
    }
}

public class RetrySettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private bool _autoConnect;
    private bool _autoReconnect;
    private int _retryInterval;

    [Newtonsoft.Json.JsonProperty("autoConnect")]
    public bool AutoConnect
    {
        get => _autoConnect;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _autoConnect, value, PropertyChanged, Module.t<string>(-37937040));
    }

    [Newtonsoft.Json.JsonProperty("autoReconnect")]
    public bool AutoReconnect
    {
        get => _autoReconnect;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _autoReconnect, value, PropertyChanged, Module.q<string>(665763837));
    }

    [Newtonsoft.Json.JsonProperty("retryInterval")]
    public int RetryInterval
    {
        get => _retryInterval;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _retryInterval, value, PropertyChanged, Module.p<string>(941671967));
    }
}

public class ServerSettings : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private bool _autoStart;
    private string _address = Module.p<string>(-85926218);
    /// <summary>
    /// Port starts at 7580. Like Address and Endpoint, this default is replaced only when the JSON
    /// holds the matching key.
    /// </summary>
    private int _port = 7580;
    private string _endpoint = Module.s<string>(1841976167);

    [Newtonsoft.Json.JsonProperty("autoStart")]
    public bool AutoStart
    {
        get => _autoStart;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _autoStart, value, PropertyChanged, Module.p<string>(843101763));
    }

    [Newtonsoft.Json.JsonProperty("address")]
    public string Address
    {
        get => _address;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _address, value, PropertyChanged, Module.r<string>(741090536));
    }

    [Newtonsoft.Json.JsonProperty("port")]
    public int Port
    {
        get => _port;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _port, value, PropertyChanged, Module.t<string>(301631708));
    }

    [Newtonsoft.Json.JsonProperty("endpoint")]
    public string Endpoint
    {
        get => _endpoint;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => PropertyChangeHelper.SetField(this, ref _endpoint, value, PropertyChanged, Module.r<string>(433378729));
    }
}

/// <summary>
/// UiSettings has no PropertyChanged event, and its setters only store the value. Changes here
/// reach no bound listener and must be read back explicitly.
/// </summary>
public class UiSettings
{
    private bool _minimizeToTray;
    /// <summary>
    /// Close confirmation is on by default, while the other two flags start false.
    /// </summary>
    private bool _closeConfirmation = true;
    private bool _disableViewersTab;

    [Newtonsoft.Json.JsonProperty("minimizeToTray")]
    public bool MinimizeToTray
    {
        get => _minimizeToTray;
        set => _minimizeToTray = value;
    }

    [Newtonsoft.Json.JsonProperty("closeConfirmation")]
    public bool CloseConfirmation
    {
        get => _closeConfirmation;
        set => _closeConfirmation = value;
    }

    [Newtonsoft.Json.JsonProperty("disableViewersTab")]
    public bool DisableViewersTab
    {
        get => _disableViewersTab;
        set => _disableViewersTab = value;
    }
}
