/*
 * Describes a voice by name, rate, volume and pitch, read and written as JSON under lowercase
 * keys, with value equality over all four settings.
 */
using System;
using Newtonsoft.Json;

public class VoicePreset : IEquatable<VoicePreset>
{
    /// <summary>
    /// A single shared instance with settable properties, so changing one here changes Default for
    /// every caller; Rate is left at 0.
    /// </summary>
    private static readonly VoicePreset _default = new VoicePreset
    {
        Name = "David",
        Volume = 1f,
        Pitch = 1.0,
    };

    [JsonProperty("name")]
    public string Name  { get; set; }
  
    [JsonProperty("rate")]
    public double Rate  { get; set; }
  
    [JsonProperty("volume")]
    public float  Volume { get; set; }
  
    [JsonProperty("pitch")]
    public double Pitch     { get; set; }
  
    public static VoicePreset Default => _default;

    public override bool Equals(object obj) => this.Equals(obj as VoicePreset);

    public bool Equals(VoicePreset other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        if (this.GetType() != other.GetType())
            return false;
        // Names match ignoring case, but the numbers must be exactly equal, so a pitch of 1.0 and
        // 1.0000001 differ.
        return string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase)
            && this.Rate == other.Rate
            && this.Volume == other.Volume
            && this.Pitch == other.Pitch;
    }

    public override int GetHashCode()
    {
        return string.Format("{0}|{1}|{2}|{3}", this.Name, this.Rate, this.Pitch, this.Volume).GetHashCode();
    }

    public override string ToString()
    {
        // For Default this gives "David (rate 0, pitch 1, volume 1)", with the numbers in the
        // current culture's format.
        return string.Format("{0} (rate {1}, pitch {2}, volume {3})", this.Name, this.Rate, this.Pitch, this.Volume);
    }

    public static bool operator ==(VoicePreset left, VoicePreset right)
    {
        return left is null ? right is null : left.Equals(right);
    }

    public static bool operator !=(VoicePreset left, VoicePreset right)
    {
        return !(left == right);
    }
}
