/*
 * Holds per-device engine settings that Json.NET maps to the keys deviceGuid, enabledEngines and
 * engineConfig. Only DeviceGuid has a setter, which passes its field by reference, the new value,
 * the handler chain and its name to a helper. The two collections are public fields with no change
 * hook. The PropertyChanged add and remove accessors swap the handler chain through a
 * compare-and-exchange retry loop, so concurrent subscribers are not lost.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

// ReSharper disable RedundantNameQualifier
public class DeviceEngineSettings : INotifyPropertyChanged
{
    private Guid? _deviceGuid;
    [JsonProperty("deviceGuid")]
    public Guid? DeviceGuid
    {
        get => _deviceGuid;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set =>
            _4za7uv1VZLZaniS4iknGTg5nFwG._MeWEI7KCFi9TBmueDRiyQynCWRx(this, ref _deviceGuid, value, _propertyChanged, nameof(DeviceGuid));
    }

    [JsonProperty("enabledEngines")]
    public HashSet<string> EnabledEngines = new HashSet<string>();

    [JsonProperty("engineConfig")]
    public Dictionary<string, JObject> EngineConfig = new Dictionary<string, JObject>();

    private PropertyChangedEventHandler _propertyChanged;
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            var current = _propertyChanged;
            while (true)
            {
                var previous = current;
                var combined = (PropertyChangedEventHandler)CombineHandlers(previous, value);

                // CompareExchange returns the chain it found, which equals previous only if no
                // other thread changed it in between; otherwise the loop rebuilds from that newer
                // chain.
                current = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, combined, previous);
                if ((object)current == previous)
                    return;
            }
        }
        remove
        {
            var previous = (PropertyChangedEventHandler)null;
            var current = _propertyChanged;

            while (true)
            {
                previous = current;
                // Delegate.Remove drops the last matching occurrence, leaves the chain unchanged
                // if the handler is absent, and yields null when the only handler is removed.
                var reduced = (PropertyChangedEventHandler)RemoveHandler(previous, value);

                current = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, reduced, previous);
                if ((object)current == previous)
                    break;
            }
        }
    }

    internal static Delegate CombineHandlers(Delegate first, Delegate second)
    {
        return Delegate.Combine(first, second);
    }

    internal static Delegate RemoveHandler(Delegate source, Delegate value)
    {
        return Delegate.Remove(source, value);
    }
}
