using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Moderation action notice
/// </summary>
public class ModerationEventArgs : System.EventArgs
{
	/// <summary>
	/// Channel Id
	/// </summary>
	[JsonProperty("channel_id")]
	public string ChannelId { get; set; }

	/// <summary>
	/// Target user Id
	/// </summary>
	[JsonProperty("target_user_id")]
	public string TargetUserId { get; set; }

	/// <summary>
	/// Target user login
	/// </summary>
	[JsonProperty("target_user_login")]
	public string TargetUserLogin { get; set; }

	/// <summary>
	/// Target user display name
	/// </summary>
	[JsonProperty("target_user_display")]
	public string TargetUserDisplay;

	/// <summary>
	/// Date and time the action was performed
	/// </summary>
	[JsonProperty("created_at")]
	public DateTime? CreatedAt { get; set; }

	/// <summary>
	/// Id of user who performed task
	/// </summary>
	[JsonProperty("created_by_user_id")]
	public string CreatedByUserId { get; set; }

	/// <summary>
	/// Login of user who performed task
	/// </summary>
	[JsonProperty("created_by")]
	public string CreatedBy { get; set; }

	/// <summary>
	/// User's action
	/// </summary>
	[JsonProperty("moderation_action")]
	public string ModerationAction { get; set; }

	/// <summary>
	/// Arguments of the action
	/// </summary>
	[JsonProperty("args")]
	public List<string> Args { get; set; }

	/// <summary>
	/// Type of action performed
	/// </summary>
	[JsonProperty("type")]
	public string EventType { get; set; }

	/// <summary>
	/// Duration of the time-out
	/// </summary>
	[JsonProperty("duration")]
	public long Duration { get; set; }

	/// <summary>
	/// Reason for action
	/// </summary>
	[JsonProperty("reason")]
	public string Reason { get; set; }

	/// <summary>
	/// Is this a test message
	/// </summary>
	[JsonProperty("isTest")]
	public bool IsTest { get; set; }

	/// <summary>
	/// Creates a new instance of the <see cref="ModerationEventArgs"/> class.
	/// </summary>
	public ModerationEventArgs()
	{
	}

	/// <summary>
	/// Creates a new instance of the <see cref="ModerationEventArgs"/> class.
	/// </summary>
	public ModerationEventArgs(ModerationMessage b)
	{
		ChannelId = b.Data.ChannelId;
		TargetUserId = b.Data.TargetUserId;
		TargetUserLogin = b.Data.TargetUserLogin;
		CreatedAt = b.Data.CreatedAt;
		CreatedByUserId = b.Data.CreatedByUserId;
		CreatedBy = b.Data.CreatedBy;
		ModerationAction = b.Data.ModerationAction;
		EventType = b.Data.Type;
		// With no action, only the shared fields are set; display name, duration and reason keep
		// their defaults.
		if (string.IsNullOrEmpty(b.Data.ModerationAction))
		{
			return;
		}
		// Lower-cased so the action comparisons below ignore case.
		string text = b.Data.ModerationAction.ToLowerInvariant();
		if (text == Module.s<string>(968086735))
		{
			// Exactly three arguments in order: display name, duration, reason. Any other count
			// leaves those fields at their defaults.
			if (b.Data.Args.Count == 3)
			{
				TargetUserDisplay = b.Data.Args[0];
				// Convert.ToInt64 throws on non-numeric text; a null argument gives 0.
				Duration = Convert.ToInt64(b.Data.Args[1]);
				Reason = b.Data.Args[2];
			}
			return;
		}
		if (text == Module.o<string>(1247849596))
		{
			// Two arguments: display name, then reason.
			if (b.Data.Args.Count == 2)
			{
				TargetUserDisplay = b.Data.Args[0];
				Reason = b.Data.Args[1];
			}
			return;
		}
		// Both of these actions carry only the display name. Unmatched actions set nothing
		// further.
		if (text == Module.s<string>(1767789526) || text == Module.q<string>(986666179))
		{
			if (b.Data.Args.Count == 1)
			{
				TargetUserDisplay = b.Data.Args[0];
			}
		}
	}
}
