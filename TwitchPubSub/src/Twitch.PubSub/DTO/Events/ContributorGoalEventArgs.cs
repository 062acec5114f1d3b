/*
 * Holds the data for one contribution to a goal. The message-based constructor copies the
 * timestamp, goal details and contributing user out of a nested reward message into flat
 * properties. The JsonProperty attributes set the JSON names of the user fields.
 */
using Newtonsoft.Json;

public class ContributorGoalEventArgs : GoalUpdateEventArgs
{
	private string _userId;

	private string _userName;

	private string _displayName;

	[JsonProperty("userId")]
	public string UserId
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

	[JsonProperty("userName")]
	public string UserName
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

	[JsonProperty("displayName")]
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

	/// <summary>
	/// Leaves every property unset, so Newtonsoft.Json can build the object and fill it by property
	/// name.
	/// </summary>
	public ContributorGoalEventArgs()
	{
	}

	public ContributorGoalEventArgs(RewardMessage message, bool isTest)
	{
		Timestamp = message.Data.Timestamp;
		ChannelId = message.Data.Contribution.ChannelId;
		Id = message.Data.Contribution.Goal.Id;
		Description = message.Data.Contribution.Goal.Description;
		InStock = message.Data.Contribution.Goal.InStock;
		Amount = message.Data.Contribution.Goal.Amount;
		// Contributed takes the contribution's own amount, while Amount above holds the goal's
		// amount.
		Contributed = message.Data.Contribution.Amount;
		Duration = message.Data.Contribution.Goal.Duration;
		UserId = message.Data.Contribution.User.Id;
		UserName = message.Data.Contribution.User.Login;
		DisplayName = message.Data.Contribution.User.Display;
		Title = message.Data.Contribution.Goal.Title;
		IsTest = isTest;
	}
}
