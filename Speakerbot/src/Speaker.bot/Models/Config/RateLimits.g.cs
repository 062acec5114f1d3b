using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;  // For MethodImpl

public class ConnectionOptions2 : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("autoConnect")]
    public bool AutoConnect { get => _autoConnect; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _autoConnect, value, PropertyChanged, Module.r<string>(1487872146)); }
    private bool _autoConnect;

    [JsonProperty("autoReconnect")]
    public bool AutoReconnect { get => _autoReconnect; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _autoReconnect, value, PropertyChanged, Module.p<string>(-49915384)); }
    private bool _autoReconnect;

    [JsonProperty("retryInterval")]
    public Int32 RetryInterval { get => _retryInterval; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _retryInterval, value, PropertyChanged, Module.q<string>(1623661899)); }
    private int _retryInterval;
}
