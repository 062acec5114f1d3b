/*
 * Holds one chat viewer's state as a mutable record that Newtonsoft.Json reads and writes, with
 * several properties stored under JSON keys that differ from their C# names. Each property simply
 * reads or writes its backing field with no checks. IsMarked, Voice and ResolvedId are
 * JSON-ignored, so they live only in memory and hold their default values after loading. The
 * Viewer2 constructor copies the identity fields and marks the viewer as present now.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using Twitch.Common.Enums;

public class Viewer
{
	private string _id;
	private string _name;
	private string _display;
	private ViewerRole _role;
	private bool _isFollower;
	private string _displayName;
	private bool _present;
	private DateTime _lastActive;
	private bool _isMarked;
	private bool _isRegular;
	private bool _isFavorite;
	private bool _isDefault;
	private string _displayNameOverride;
	private bool _randomVoice;
	private Guid? _deviceId;
	private VoiceProfile3 _voice;
	private Guid? _resolvedId;
	[JsonProperty("id")]
	public string Id
	{
		get
		{
			return _id;
		}
		set
		{
			_id = value;
		}
	}

	[JsonProperty("name")]
	public string Name
	{
		get
		{
			return _name;
		}
		set
		{
			_name = value;
		}
	}

	[JsonProperty("display")]
	public string Display
	{
		get
		{
			return _display;
		}
		set
		{
			_display = value;
		}
	}

	[JsonProperty("role")]
	public ViewerRole Role
	{
		get
		{
			return _role;
		}
		set
		{
			_role = value;
		}
	}

	/// <summary>
	/// Stored under the key "subscribed"; both the Viewer2 constructor and the converters fill it
	/// from GetIsSubscribed.
	/// </summary>
	[JsonProperty("subscribed")]
	public bool IsFollower
	{
		get
		{
			return _isFollower;
		}
		set
		{
			_isFollower = value;
		}
	}

	/// <summary>
	/// Stored under the key "type"; every construction path in this code sets it from the same
	/// Module.p call, not from the source object.
	/// </summary>
	[JsonProperty("type")]
	public string DisplayName
	{
		get
		{
			return _displayName;
		}
		set
		{
			_displayName = value;
		}
	}

	[JsonProperty("present")]
	public bool Present
	{
		get
		{
			return _present;
		}
		set
		{
			_present = value;
		}
	}

	[JsonProperty("lastActive")]
	public DateTime LastActive
	{
		get
		{
			return _lastActive;
		}
		set
		{
			_lastActive = value;
		}
	}

	/// <summary>
	/// Not persisted, so every viewer loaded from JSON starts unmarked.
	/// </summary>
	[JsonIgnore]
	public bool IsMarked
	{
		get
		{
			return _isMarked;
		}
		set
		{
			_isMarked = value;
		}
	}

	[JsonProperty("regular")]
	public bool IsRegular
	{
		get
		{
			return _isRegular;
		}
		set
		{
			_isRegular = value;
		}
	}

	[JsonProperty("forced")]
	public bool IsFavorite
	{
		get
		{
			return _isFavorite;
		}
		set
		{
			_isFavorite = value;
		}
	}

	[JsonProperty("ignored")]
	public bool IsDefault
	{
		get
		{
			return _isDefault;
		}
		set
		{
			_isDefault = value;
		}
	}

	[JsonProperty("nickname")]
	public string DisplayNameOverride
	{
		get
		{
			return _displayNameOverride;
		}
		set
		{
			_displayNameOverride = value;
		}
	}

	[JsonProperty("randomVoice")]
	public bool RandomVoice
	{
		get
		{
			return _randomVoice;
		}
		set
		{
			_randomVoice = value;
		}
	}

	/// <summary>
	/// Stored under the key "voice" and null when no value is held; the VoiceProfile3 object itself
	/// sits in Voice, which is not persisted.
	/// </summary>
	[JsonProperty("voice")]
	public Guid? DeviceId
	{
		get
		{
			return _deviceId;
		}
		set
		{
			_deviceId = value;
		}
	}

	[JsonIgnore]
	public VoiceProfile3 Voice
	{
		get
		{
			return _voice;
		}
		set
		{
			_voice = value;
		}
	}

	[JsonIgnore]
	public Guid? ResolvedId
	{
		get
		{
			return _resolvedId;
		}
		set
		{
			_resolvedId = value;
		}
	}

	public Viewer()
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public Viewer(Viewer2 viewer)
		: this()
	{
		// Id is a string, so the Viewer2 id is turned into text with ToString.
		Id = viewer.GetId().ToString();
		Name = viewer.GetName();
		Display = viewer.GetDisplay();
		Role = viewer.GetRole();
		// Local time, not UTC; fields not set here, such as IsRegular or DeviceId, keep their
		// defaults of false and null.
		LastActive = DateTime.Now;
		Present = true;
		IsFollower = viewer.GetIsSubscribed();
		DisplayName = Module.p<string>(1385340195);
	}
}
