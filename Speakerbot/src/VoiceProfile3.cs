/*
 * Describes a voice setting as a name plus rate, volume and pitch values, serialized to JSON under
 * the lowercase keys in its attributes. Two profiles are equal when the three numbers match
 * exactly and the names match ignoring case. The hash formats the upper-cased name and the numbers
 * into a string, so names that differ only in case hash alike. A single shared Default instance
 * supplies a pitch and volume of 1.
 */
using System;
using Module = _596RRGpEc77xrLIuVbsDesu3KfA.n3MECFLtve91Q1ZJKTHDJzqenKC;
using Newtonsoft.Json;

public class VoiceProfile3 : IEquatable<VoiceProfile3> {
    string _name;

    double _deviceAddress;

    float _level;

    double _pitch;

    /// <summary>
    /// Returns the same instance on every access, so setting its properties changes it for all
    /// callers; its DeviceAddress stays at 0.
    /// </summary>
    public static VoiceProfile3 Default {
        get { return _default; }
    }

    [JsonProperty("name")]
    public string Name {
        get { return _name; }
        set { _name = value; }
    }

    [JsonProperty("rate")]
    public double DeviceAddress {
        get { return _deviceAddress; }
        set { _deviceAddress = value; }
    }

    [JsonProperty("volume")]
    public float Level {
        get { return _level; }
        set { _level = value; }
    }

    [JsonProperty("pitch")]
    public double Pitch {
        get { return _pitch; }
        set { _pitch = value; }
    }

    public override bool Equals(object obj) {
        return Equals(obj as VoiceProfile3);
    }

    public bool Equals(VoiceProfile3 other) {
        if (other is null) {
            return false;
        }

        if (ReferenceEquals(this, other)) {
            return true;
        }

        // These are exact floating-point comparisons, so 1.0 and 1.0000001 are unequal and values
        // must match precisely.
        if (DeviceAddress != other.DeviceAddress) {
            return false;
        }

        if (Level != other.Level) {
            return false;
        }

        if (Pitch != other.Pitch) {
            return false;
        }

        if (!string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)) {
            return false;
        }

        return GetType() == other.GetType();
    }

    public override int GetHashCode() {
        return string.Format(Module.q<string>(-339866919), Name?.ToUpperInvariant(), DeviceAddress, Pitch, Level).GetHashCode();
    }

    public override string ToString() {
        return string.Format(Module.q<string>(-539704860), Name, DeviceAddress, Pitch, Level);
    }

    public static bool operator == (VoiceProfile3 left, VoiceProfile3 right) {
        if (ReferenceEquals(left, null)) {
            return right is null;
        }

        return left.Equals(right);
    }

    public static bool operator != (VoiceProfile3 left, VoiceProfile3 right) {
        return !(left == right);
    }

    static readonly VoiceProfile3 _default = new VoiceProfile3 {
        Name = Module.s<string>(429556999),
        Pitch = 1.0,
        Level = 1f
    };
}
