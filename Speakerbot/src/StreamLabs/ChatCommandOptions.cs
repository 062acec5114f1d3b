/*
 * Holds one replace/with text pair and an enabled flag, serialized with Newtonsoft.Json under
 * lowercase keys. Each setter passes four things to one shared helper: the instance, its backing
 * field by reference, the new value, and the PropertyChanged event along with a string key.
 */
using System.ComponentModel;
using Newtonsoft.Json;

public class ChatCommandOptions : INotifyPropertyChanged {
    public ChatCommandOptions() {
    }

    /// <summary>
    /// Enabled is assigned first. All three values go through their property setters rather than
    /// straight into the fields. If enabled is omitted it is true.
    /// </summary>
    public ChatCommandOptions(string replace, string with, bool enabled = true) {
        Enabled = enabled;
        Replace = replace;
        With = with;
    }

    [JsonProperty("enabled")]
    public bool Enabled {
        get { return _enabled; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _enabled, value,
                PropertyChanged, Module.s<string>(1802049112));
        }
    }

    [JsonProperty("replace")]
    public string Replace {
        get { return _replace; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _replace, value,
                PropertyChanged, Module.s<string>(-2061629281));
        }
    }

    [JsonProperty("with")]
    public string With {
        get { return _with; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _with, value,
                PropertyChanged, Module.r<string>(-1774924256));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private string _replace;
    private string _with;

    /// <summary>
    /// Starts as true, so an instance made by the parameterless constructor, or read from JSON that
    /// has no "enabled" key, counts as enabled.
    /// </summary>
    private bool _enabled = true;
}
