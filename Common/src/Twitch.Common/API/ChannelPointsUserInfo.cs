/*
 * Holds one user's channel point totals from JSON: user_id, user_login and user_name map to Id,
 * UserLogin and Name, and the used and won counts map to ints.
 */
using Newtonsoft.Json;

public class ChannelPointsUserInfo
{
	private string _userId;

	private string _userLogin;

	private string _userName;

	/// <summary>
	/// Both counts stay 0 when their keys are absent from the JSON.
	/// </summary>
	private int _channelPointsUsed;

	private int _channelPointsWon;

	[JsonProperty("user_id")]
	public string Id
	{
		get
		{
			return _userId;
		}
		set
		{
			_userId = value;
		}
	}

	[JsonProperty("user_login")]
	public string UserLogin
	{
		get
		{
			return _userLogin;
		}
		set
		{
			_userLogin = value;
		}
	}

	[JsonProperty("user_name")]
	public string Name
	{
		get
		{
			return _userName;
		}
		set
		{
			_userName = value;
		}
	}

	[JsonProperty("channel_points_used")]
	public int ChannelPointsUsed
	{
		get
		{
			return _channelPointsUsed;
		}
		set
		{
			_channelPointsUsed = value;
		}
	}

	[JsonProperty("channel_points_won")]
	public int ChannelPointsWon
	{
		get
		{
			return _channelPointsWon;
		}
		set
		{
			_channelPointsWon = value;
		}
	}
}
