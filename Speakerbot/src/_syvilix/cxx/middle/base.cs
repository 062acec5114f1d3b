/// <summary>
/// Holds JSON-bound settings objects: a weighted text entry with an enabled flag, two retry option
/// sets with the same three keys, a server endpoint with a default address and port, and plain UI
/// toggles. Every type except UiSettings implements INotifyPropertyChanged with a hand-written
/// event, whose add and remove accessors swap the handler chain lock-free through
/// Interlocked.CompareExchange. Their setters never write fields directly. Each setter passes the
/// object, the backing field by reference, the new value and the handler chain as read at that
/// moment to one shared static helper. UiSettings stores values straight into its fields.
/// Newtonsoft.Json maps each property to the lowercase key in its attribute, so field initializers
/// supply the value for any key missing from the input.
/// </summary>
public class WeightRecord : System.ComponentModel.INotifyPropertyChanged {
    /// <summary>
    /// Backing chain for PropertyChanged. It is null while no handler is attached, and because
    /// delegates are immutable, each add or remove replaces it with a new chain.
    /// </summary>
    private System.ComponentModel.PropertyChangedEventHandler _propertyChanged;
    private float _weight;
    private string _string;

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
        add {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler, propertyChangedEventHandler2;
            // Snapshot of the current chain; each loop pass builds the new chain from this value.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = _propertyChanged;
            while (true) {
                propertyChangedEventHandler = propertyChanged;
                // With a null snapshot, Combine yields just value. Adding the same handler twice
                // puts it in the chain twice, so it runs twice.
                propertyChangedEventHandler2 = (System.ComponentModel.PropertyChangedEventHandler)CombineWeightHandlers(propertyChangedEventHandler, value);
                // Installs the new chain only if the field still holds the snapshot, and returns
                // whatever the field held just before the call.
                propertyChanged = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, propertyChangedEventHandler2, propertyChangedEventHandler);
                // A different result means another thread changed the chain between the read and
                // the swap, so the loop retries from that newer chain and neither update is lost.
                // Example: threads A and B both read null, and A installs [a]. B's swap then fails
                // and returns [a], so B's next pass builds [a, b].
                if ((object)propertyChanged != (object)propertyChangedEventHandler) continue;
                break;
            }
        }
        remove {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler, propertyChangedEventHandler2;
            // Same compare-and-swap retry as the add accessor, applied to removal.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = _propertyChanged;
            while (true) {
                propertyChangedEventHandler = propertyChanged;
                // Delegate.Remove drops the last occurrence of value. If value is absent, the
                // snapshot comes back unchanged and the swap still succeeds. Removing the only
                // handler yields null.
                propertyChangedEventHandler2 = (System.ComponentModel.PropertyChangedEventHandler)RemoveWeightHandler(propertyChangedEventHandler, value);
                propertyChanged = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, propertyChangedEventHandler2, propertyChangedEventHandler);
                if ((object)propertyChanged != (object)propertyChangedEventHandler) continue;
                break;
            }
        }
    }

    /// <summary>
    /// Serialized under "weight"; this class applies no range check to it.
    /// </summary>
    [Newtonsoft.Json.JsonPropertyAttribute("weight")]
    public float Weight {
        get {
            return _weight;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            // The field goes by reference so the helper can write it, along with the chain as read
            // now; a handler attached after this read is not part of this call.
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _weight, value, _propertyChanged);
        }
    }

    [Newtonsoft.Json.JsonPropertyAttribute("string")]
    public string String {
        get {
            return _string;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            // Same helper path as Weight, used for the text value.
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _string, value, _propertyChanged);
        }
    }

    /// <summary>
    /// Starts true, so a record built by the parameterless constructor, or read from JSON without
    /// "enabled", is enabled.
    /// </summary>
    private bool _enabled = true;

    [Newtonsoft.Json.JsonPropertyAttribute("enabled")]
    public bool Enabled {
        get {
            return _enabled;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _enabled, value, _propertyChanged);
        }
    }

    public WeightRecord() {
    }

    /// <summary>
    /// Assigns through the properties rather than the fields, so each value passes through the
    /// setter helper with a null chain, since no handler can be attached yet. The parameters
    /// argument ends up in String, and the order is Weight, Enabled, String.
    /// </summary>
    public WeightRecord(float weight, string parameters, bool enabled = true) {
        Weight = weight;
        Enabled = enabled;
        String = parameters;
    }

    /// <summary>
    /// Wrapper over Delegate.Combine used by the add accessor; when either argument is null, the
    /// other is returned.
    /// </summary>
    internal static System.Delegate CombineWeightHandlers(System.Delegate source, System.Delegate value) {
        return System.Delegate.Combine(source, value);
    }

    /// <summary>
    /// Wrapper over Delegate.Remove used by the remove accessor; a null source yields null.
    /// </summary>
    internal static System.Delegate RemoveWeightHandler(System.Delegate source, System.Delegate value) {
        return System.Delegate.Remove(source, value);
    }
}

/// <summary>
/// All three retry values start at their type defaults (false, false, 0), since no initializer or
/// constructor body sets them.
/// </summary>
public class ReconnectSettings : System.ComponentModel.INotifyPropertyChanged {
    private System.ComponentModel.PropertyChangedEventHandler _propertyChanged;

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
        add {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler, propertyChangedEventHandler2;
            // Same lock-free add loop as in WeightRecord: it repeats until CompareExchange returns
            // the snapshot that the new chain was built from.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = _propertyChanged;
            while (true) {
                propertyChangedEventHandler = propertyChanged;
                propertyChangedEventHandler2 = (System.ComponentModel.PropertyChangedEventHandler)CombineReconnectHandlers(propertyChangedEventHandler, value);
                propertyChanged = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, propertyChangedEventHandler2, propertyChangedEventHandler);
                if ((object)propertyChanged != (object)propertyChangedEventHandler) continue;
                break;
            }
        }
        remove {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler, propertyChangedEventHandler2;
            // Removal loop; it ends once the swap succeeds, including when the handler was absent
            // and the unchanged chain is written back.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = _propertyChanged;
            while (true) {
                propertyChangedEventHandler = propertyChanged;
                propertyChangedEventHandler2 = (System.ComponentModel.PropertyChangedEventHandler)RemoveReconnectHandler(propertyChangedEventHandler, value);
                propertyChanged = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, propertyChangedEventHandler2, propertyChangedEventHandler);
                if ((object)propertyChanged != (object)propertyChangedEventHandler) continue;
                break;
            }
        }
    }

    private bool _autoConnect;

    [Newtonsoft.Json.JsonPropertyAttribute("autoConnect")]
    public bool AutoConnect {
        get {
            return _autoConnect;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            // Routes the write through the shared helper with the field by reference and the
            // current chain.
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _autoConnect, value, _propertyChanged);
        }
    }

    private bool _autoReconnect;

    [Newtonsoft.Json.JsonPropertyAttribute("autoReconnect")]
    public bool AutoReconnect {
        get {
            return _autoReconnect;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _autoReconnect, value, _propertyChanged);
        }
    }

    /// <summary>
    /// Plain int with no bounds check in this class; zero is its value until a setter or JSON
    /// assigns one.
    /// </summary>
    private int _retryInterval;

    [Newtonsoft.Json.JsonPropertyAttribute("retryInterval")]
    public int RetryInterval {
        get {
            return _retryInterval;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _retryInterval, value, _propertyChanged);
        }
    }

    public ReconnectSettings() {
    }

    /// <summary>
    /// Combine wrapper for this type's add accessor.
    /// </summary>
    internal static System.Delegate CombineReconnectHandlers(System.Delegate source, System.Delegate value) {
        return System.Delegate.Combine(source, value);
    }

    /// <summary>
    /// Remove wrapper for this type's remove accessor.
    /// </summary>
    internal static System.Delegate RemoveReconnectHandler(System.Delegate source, System.Delegate value) {
        return System.Delegate.Remove(source, value);
    }
}

/// <summary>
/// Uses the same three JSON keys and defaults as ReconnectSettings, with its own handler chain and
/// wrappers, so both types serialize to the same shape.
/// </summary>
public class ConnectionOptions2 : System.ComponentModel.INotifyPropertyChanged {
    private System.ComponentModel.PropertyChangedEventHandler _propertyChanged;

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
        add {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler, propertyChangedEventHandler2;
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = _propertyChanged;
            while (true) {
                propertyChangedEventHandler = propertyChanged;
                // Builds the candidate chain from the snapshot; the loop retries if another thread
                // swapped first.
                propertyChangedEventHandler2 = (System.ComponentModel.PropertyChangedEventHandler)CombineConnectionHandlers(propertyChangedEventHandler, value);
                propertyChanged = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, propertyChangedEventHandler2, propertyChangedEventHandler);
                if ((object)propertyChanged != (object)propertyChangedEventHandler) continue;
                break;
            }
        }
        remove {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler, propertyChangedEventHandler2;
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = _propertyChanged;
            while (true) {
                propertyChangedEventHandler = propertyChanged;
                // Removal candidate; if the handler is absent, the snapshot comes back unchanged.
                propertyChangedEventHandler2 = (System.ComponentModel.PropertyChangedEventHandler)RemoveConnectionHandler(propertyChangedEventHandler, value);
                propertyChanged = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, propertyChangedEventHandler2, propertyChangedEventHandler);
                if ((object)propertyChanged != (object)propertyChangedEventHandler) continue;
                break;
            }
        }
    }

    private bool _autoConnect;

    [Newtonsoft.Json.JsonPropertyAttribute("autoConnect")]
    public bool AutoConnect {
        get {
            return _autoConnect;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            // Same helper call as in the other setters, carrying this type's chain.
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _autoConnect, value, _propertyChanged);
        }
    }

    private bool _autoReconnect;

    [Newtonsoft.Json.JsonPropertyAttribute("autoReconnect")]
    public bool AutoReconnect {
        get {
            return _autoReconnect;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _autoReconnect, value, _propertyChanged);
        }
    }

    private int _retryInterval;

    [Newtonsoft.Json.JsonPropertyAttribute("retryInterval")]
    public int RetryInterval {
        get {
            return _retryInterval;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _retryInterval, value, _propertyChanged);
        }
    }

    public ConnectionOptions2() {
    }

    internal static System.Delegate CombineConnectionHandlers(System.Delegate source, System.Delegate value) {
        return System.Delegate.Combine(source, value);
    }

    internal static System.Delegate RemoveConnectionHandler(System.Delegate source, System.Delegate value) {
        return System.Delegate.Remove(source, value);
    }
}

/// <summary>
/// Defaults come from field initializers, which run before the empty constructor body, so a new or
/// partly deserialized instance keeps them.
/// </summary>
public class ServerEndpoint : System.ComponentModel.INotifyPropertyChanged {
    private System.ComponentModel.PropertyChangedEventHandler _propertyChanged;

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
        add {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler, propertyChangedEventHandler2;
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = _propertyChanged;
            while (true) {
                propertyChangedEventHandler = propertyChanged;
                // Same compare-and-swap add loop, using this type's Combine wrapper.
                propertyChangedEventHandler2 = (System.ComponentModel.PropertyChangedEventHandler)CombineServerHandlers(propertyChangedEventHandler, value);
                propertyChanged = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, propertyChangedEventHandler2, propertyChangedEventHandler);
                if ((object)propertyChanged != (object)propertyChangedEventHandler) continue;
                break;
            }
        }
        remove {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedEventHandler, propertyChangedEventHandler2;
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = _propertyChanged;
            while (true) {
                propertyChangedEventHandler = propertyChanged;
                // Same compare-and-swap remove loop, using this type's Remove wrapper.
                propertyChangedEventHandler2 = (System.ComponentModel.PropertyChangedEventHandler)RemoveServerHandler(propertyChangedEventHandler, value);
                propertyChanged = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, propertyChangedEventHandler2, propertyChangedEventHandler);
                if ((object)propertyChanged != (object)propertyChangedEventHandler) continue;
                break;
            }
        }
    }

    /// <summary>
    /// Starts false unless JSON or a caller sets "autoStart".
    /// </summary>
    private bool _autoStart;

    [Newtonsoft.Json.JsonPropertyAttribute("autoStart")]
    public bool AutoStart {
        get {
            return _autoStart;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _autoStart, value, _propertyChanged);
        }
    }

    /// <summary>
    /// Default is the IPv4 loopback address, so only the same machine can reach it until this is
    /// changed.
    /// </summary>
    private string _address = "127.0.0.1";

    [Newtonsoft.Json.JsonPropertyAttribute("address")]
    public string Address {
        get {
            return _address;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _address, value, _propertyChanged);
        }
    }

    /// <summary>
    /// Used when the JSON has no "port" key; this class does not check the port range.
    /// </summary>
    private int _port = 7580;

    [Newtonsoft.Json.JsonPropertyAttribute("port")]
    public int Port {
        get {
            return _port;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _port, value, _propertyChanged);
        }
    }

    /// <summary>
    /// Starts as an empty string rather than null, so readers need no null check until a setter or
    /// JSON assigns null.
    /// </summary>
    private string _endpoint = "";

    [Newtonsoft.Json.JsonPropertyAttribute("endpoint")]
    public string Endpoint {
        get {
            return _endpoint;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set {
            _wUgg3rC46tfAGPxio46dmCCbLwaA._3qNpUqZkDw8iQXFGFbzvH9f6b1e(this, ref _endpoint, value, _propertyChanged);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ServerEndpoint() {
    }

    /// <summary>
    /// Combine wrapper for the endpoint's add accessor.
    /// </summary>
    internal static System.Delegate CombineServerHandlers(System.Delegate source, System.Delegate value) {
        return System.Delegate.Combine(source, value);
    }

    /// <summary>
    /// Remove wrapper for the endpoint's remove accessor.
    /// </summary>
    internal static System.Delegate RemoveServerHandler(System.Delegate source, System.Delegate value) {
        return System.Delegate.Remove(source, value);
    }
}

/// <summary>
/// Setters store values straight into the fields. The class declares no PropertyChanged event, so
/// code-side changes notify nobody.
/// </summary>
public class UiSettings {
    private bool _minimizeToTray;

    [Newtonsoft.Json.JsonPropertyAttribute("minimizeToTray")]
    public bool MinimizeToTray {
        get {
            return _minimizeToTray;
        }
        set {
            _minimizeToTray = value;
        }
    }

    /// <summary>
    /// Defaults to true; the other two flags default to false.
    /// </summary>
    private bool _closeConfirmation = true;

    [Newtonsoft.Json.JsonPropertyAttribute("closeConfirmation")]
    public bool CloseConfirmation {
        get {
            return _closeConfirmation;
        }
        set {
            _closeConfirmation = value;
        }
    }

    /// <summary>
    /// Serialized under "disableViewersTab"; it stays false when the key is missing.
    /// </summary>
    private bool _disableViewersTab;

    [Newtonsoft.Json.JsonPropertyAttribute("disableViewersTab")]
    public bool DisableViewersTab {
        get {
            return _disableViewersTab;
        }
        set {
            _disableViewersTab = value;
        }
    }

    /// <summary>
    /// Empty constructor; the field initializers alone set the defaults.
    /// </summary>
    public UiSettings() {
    }
}
