/*
 * Holds a community goal's state as update event data. It has the same fields, JSON keys and
 * message mapping as GoalSnapshotEventArgs but derives directly from EventArgs, so it is not a
 * GoalSnapshotEventArgs, and a change to either mapping does not carry over to the other. The
 * message constructor copies the timestamp from the message's Data and the title, description,
 * amounts, duration and stock flag from Data.CommunityGoal. It takes the test flag from its
 * caller.
 */
using Newtonsoft.Json;
using System;

public class GoalUpdateEventArgs : EventArgs
{
	private DateTime _timestamp;

	private string _channelId;

	private string _id;

	private string _title;

	private string _description;

	private bool _inStock;

	private int _amount;

	private int _contributed;

	private int _duration;

	private bool _isTest;

	/// <summary>
	/// The JSON key is dateTime while the property is named Timestamp.
	/// </summary>
	[JsonProperty("dateTime")]
	public DateTime Timestamp
	{
		get
		{
			return _timestamp;
		}
		set
		{
			_timestamp = value;
		}
	}

	[JsonProperty("channelId")]
	public string ChannelId
	{
		get
		{
			return _channelId;
		}
		set
		{
			_channelId = value;
		}
	}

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

	[JsonProperty("title")]
	public string Title
	{
		get
		{
			return _title;
		}
		set
		{
			_title = value;
		}
	}

	[JsonProperty("description")]
	public string Description
	{
		get
		{
			return _description;
		}
		set
		{
			_description = value;
		}
	}

	[JsonProperty("inStock")]
	public bool InStock
	{
		get
		{
			return _inStock;
		}
		set
		{
			_inStock = value;
		}
	}

	[JsonProperty("amount")]
	public int Amount
	{
		get
		{
			return _amount;
		}
		set
		{
			_amount = value;
		}
	}

	[JsonProperty("contributed")]
	public int Contributed
	{
		get
		{
			return _contributed;
		}
		set
		{
			_contributed = value;
		}
	}

	[JsonProperty("duration")]
	public int Duration
	{
		get
		{
			return _duration;
		}
		set
		{
			_duration = value;
		}
	}

	[JsonProperty("isTest")]
	public bool IsTest
	{
		get
		{
			return _isTest;
		}
		set
		{
			_isTest = value;
		}
	}

	public GoalUpdateEventArgs()
	{
	}

	/// <summary>
	/// There are no null checks, so a message whose Data or Data.CommunityGoal is null throws
	/// NullReferenceException.
	/// </summary>
	public GoalUpdateEventArgs(RewardMessage message, bool isTest)
	{
		Timestamp = message.Data.Timestamp;
		ChannelId = message.Data.CommunityGoal.ChannelId;
		Id = message.Data.CommunityGoal.Id;
		Title = message.Data.CommunityGoal.Title;
		Description = message.Data.CommunityGoal.Description;
		InStock = message.Data.CommunityGoal.InStock;
		Amount = message.Data.CommunityGoal.Amount;
		Contributed = message.Data.CommunityGoal.Contributed;
		Duration = message.Data.CommunityGoal.Duration;
		IsTest = isTest;
	}
}
