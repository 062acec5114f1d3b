using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;  // For MethodImpl

public class WeightedEntry : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("weight")]
    public float Weight { get => _weight; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _weight, value, PropertyChanged, Module.q<string>(-107129584)); }
    private float _weight;
    
    [JsonProperty("string")]
    public string String { get => _string; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _string, value, PropertyChanged, Module.s<string>(1927648469)); }
    private string _string;

    [JsonProperty("enabled")]
    public bool Enabled { get => _enabled; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _enabled, value, PropertyChanged, Module.p<string>(-1900829854)); }
    private bool _enabled = true;

    public WeightedEntry() { }
    public WeightedEntry(float weight, string result, bool enabled = true)
	{
        this.Weight = weight;
        this.Enabled = enabled;
        this.String = result;
	}
}
