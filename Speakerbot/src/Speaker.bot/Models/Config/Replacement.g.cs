using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;  // For MethodImpl

public class Replacement : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    [JsonProperty("enabled")]
    public bool Enabled { get => _enabled; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _enabled, value, PropertyChanged, Module.t<string>(501974646)); }
    private bool _enabled = true;

    [JsonProperty("replace")]
    public string Replace { get => _replace; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _replace, value, PropertyChanged, Module.s<string>(508044108)); }
    private string _replace;

    [JsonProperty("with")]
    public string With { get => _with; [MethodImpl(MethodImplOptions.NoInlining)] set => ChangeNotifier.SetProperty(this, ref _with, value, PropertyChanged, Module.s<string>(1442154819)); }
    private string _with;

    public Replacement() { }
    public Replacement(string replace, string with, bool enabled = true)
	{
		this.Enabled = enabled;
		this.Replace = replace;
		this.With = with;
	}
}
