/*
 * Holds broadcaster and team details deserialized by Newtonsoft.Json, with each property bound to
 * a snake_case JSON key through JsonProperty. Every value, timestamps and URLs included, stays a
 * raw string with no parsing or checks, and the class is marked Serializable.
 */
using Newtonsoft.Json;

[System.Serializable]
public class BroadcasterInfo
{
	private string _broadcasterLogin;

	private string _backgroundImageUrl;

	private string _banner;

	private string _createdAt;

	private string _updatedAt;

	private string _info;

	private string _thumbnailUrl;

	private string _teamName;

	private string _teamDisplayName;

	private string _teamId;

	/// <summary>
	/// The broadcaster's own id comes from broadcaster_id, while the bare id key is bound to TeamId
	/// below.
	/// </summary>
	[JsonProperty("broadcaster_id")]
	public string Id { get; set; }

	[JsonProperty("broadcaster_login")]
	public string BroadcasterLogin
	{
		get
		{
			return _broadcasterLogin;
		}
		set
		{
			_broadcasterLogin = value;
		}
	}

	[JsonProperty("broadcaster_name")]
	public string Name { get; set; }

	[JsonProperty("background_image_url")]
	public string BackgroundImageUrl
	{
		get
		{
			return _backgroundImageUrl;
		}
		set
		{
			_backgroundImageUrl = value;
		}
	}

	[JsonProperty("banner")]
	public string Banner
	{
		get
		{
			return _banner;
		}
		set
		{
			_banner = value;
		}
	}

	/// <summary>
	/// Kept as the raw JSON text, so callers must parse it to a date themselves.
	/// </summary>
	[JsonProperty("created_at")]
	public string CreatedAt
	{
		get
		{
			return _createdAt;
		}
		set
		{
			_createdAt = value;
		}
	}

	[JsonProperty("updated_at")]
	public string UpdatedAt
	{
		get
		{
			return _updatedAt;
		}
		set
		{
			_updatedAt = value;
		}
	}

	[JsonProperty("info")]
	public string Info
	{
		get
		{
			return _info;
		}
		set
		{
			_info = value;
		}
	}

	[JsonProperty("thumbnail_url")]
	public string ThumbnailUrl
	{
		get
		{
			return _thumbnailUrl;
		}
		set
		{
			_thumbnailUrl = value;
		}
	}

	[JsonProperty("team_name")]
	public string TeamName
	{
		get
		{
			return _teamName;
		}
		set
		{
			_teamName = value;
		}
	}

	[JsonProperty("team_display_name")]
	public string TeamDisplayName
	{
		get
		{
			return _teamDisplayName;
		}
		set
		{
			_teamDisplayName = value;
		}
	}

	/// <summary>
	/// Bound to the plain id key, not a team_ prefixed one, unlike the other team fields.
	/// </summary>
	[JsonProperty("id")]
	public string TeamId
	{
		get
		{
			return _teamId;
		}
		set
		{
			_teamId = value;
		}
	}
}
