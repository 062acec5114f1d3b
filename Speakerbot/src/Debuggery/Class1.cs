/*
 * Holds voice playback settings, a proxy for a VoiceProfile, and log entries. PlaybackSettings
 * maps to JSON keys through Newtonsoft attributes and compares by name (ignoring case), rate,
 * volume and pitch. SourceProxy copies a profile's name and id, refreshes the name on the
 * profile's PropertyChanged event until Detach, and compares by id alone. LogEntry stamps a
 * message with local time for display.
 */
using Newtonsoft.Json;
using System;

public class PlaybackSettings : System.IEquatable<PlaybackSettings>
{
	[JsonProperty("name")]
	public string Name { get; set; }

	[JsonProperty("rate")]
	public double Rate { get; set; }

	[JsonProperty("volume")]
	public float Volume { get; set; }

	[JsonProperty("pitch")]
	public double Pitch { get; set; }

	/// <summary>
	/// Rate is left unset, so Default has rate 0 while pitch and volume are 1.
	/// </summary>
	public static PlaybackSettings Default { get; } = new PlaybackSettings
	{
		Name = "Default",
		Pitch = 1,
		Volume = 1f,
	};

	public override bool Equals(object b) => Equals(b as PlaybackSettings);

	public bool Equals(PlaybackSettings other)
	{
		if (other is null)
			return false;
		if (ReferenceEquals(this, other))
			return true;
		// Requiring the exact same type keeps a derived instance from equalling a base one, so
		// equality stays symmetric.
		return
			GetType() == other.GetType() &&
			string.Equals(Name, other.Name, System.StringComparison.OrdinalIgnoreCase) &&
			Rate == other.Rate &&
			Volume == other.Volume &&
			Pitch == other.Pitch;
	}

	public override int GetHashCode()
	{
		// Upper-casing the name keeps the hash consistent with the case-insensitive Equals: "Alto"
		// and "ALTO" with equal numbers build the same string and the same hash.
		return string.Format("{0}|{1}|{2}|{3}", Name?.ToUpperInvariant(), Rate, Pitch, Volume).GetHashCode();
	}

	public override string ToString()
	{
		return $"{Name}, {Rate}, {Pitch}, {Volume}";
	}

	public static bool operator ==(PlaybackSettings b, PlaybackSettings x)
	{
		if (b is null)
			return x is null;
		return b.Equals(x);
	}

	public static bool operator !=(PlaybackSettings b, PlaybackSettings x)
	{
		return !(b == x);
	}
}

public class SourceProxy : System.IEquatable<SourceProxy>
{
	private readonly VoiceProfile _profile;

	public string Name { get; set; }

	public System.Guid? Id { get; set; }

	public SourceProxy() { }
	public SourceProxy(VoiceProfile b)
	{
		_profile = b;
		Name = _profile.Name;
		Id = _profile.Id;
		// Any property change, not only Name, recopies the name, and the profile keeps this proxy
		// referenced until Detach runs.
		_profile.PropertyChanged += OnProfilePropertyChanged;
	}

	private void OnProfilePropertyChanged(object b, System.ComponentModel.PropertyChangedEventArgs x)
	{
		Name = _profile.Name;
	}

	public void Detach()
	{
		// A proxy built with the parameterless constructor has no profile, so there is nothing to
		// unsubscribe.
		if (_profile == null) return;
		_profile.PropertyChanged -= OnProfilePropertyChanged;
	}

	public override string ToString() => Name;

	public override bool Equals(object b) => Equals(b as SourceProxy);

	public bool Equals(SourceProxy other)
	{
		if (other is null)
			return false;
		if (ReferenceEquals(this, other))
			return true;
		// Only Id counts, so two proxies without an Id are equal, and a renamed proxy still
		// matches.
		return
			GetType() == other.GetType() &&
			Id == other.Id;
	}

	public override int GetHashCode() => Id.GetHashCode();

	public static bool operator ==(SourceProxy b, SourceProxy x)
	{
		if (b is null)
		{
			if (x is null) return true;
			return false;
		}
		return b.Equals(x);
	}

	public static bool operator !=(SourceProxy b, SourceProxy x) => !(b == x);
}

public class LogEntry
{
	private DateTime _timestamp;
	private string _category;
	private string _message;
	private ChannelInfo _level;

	/// <summary>
	/// Category must be non-null here because it is upper-cased.
	/// </summary>
	public string DisplayLabel => $"{Timestamp:yyyy-MM-dd HH:mm:ss.fff}: {Category.ToUpperInvariant()} {Message}";

	private DateTime Timestamp { get => _timestamp; set => _timestamp = value; }

	private string Category { get => _category; set => _category = value; }

	private string Message { get => _message; set => _message = value; }

	public ChannelInfo Level { get => _level; set => _level = value; }

	public LogEntry(string b, string x, ChannelInfo y)
	{
		Timestamp = DateTime.Now;
		Category = b;
		Message = x;
		Level = y;
	}
}
