/*
 * Event-argument classes hold prediction, raid and shoutout data and serialize with Json.NET under
 * the camel-case names in their JsonProperty attributes. Each class has a parameterless
 * constructor, plus a constructor that copies fields from one incoming message object. The
 * prediction and raid constructors stamp the local clock time at construction rather than reading
 * a time from the message. The raid and shoutout constructors rewrite the "{width}" and "{height}"
 * placeholders in the profile image URL to 300 through a static ReplaceText helper in each class.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Holds one prediction update, combining the change kind and status from the message wrapper with
/// the prediction body from its EventPrediction.
/// </summary>
public class PredictionEventArgs : EventArgs {
	private DateTime _DateTime;
	private string _ChannelId;
	private ResourceChangeKind _TwitchPredictionType;
	private PredictionStatus _TwitchPredictionStatus;
	private Guid _Id;
	private string _Title;
	private DateTime _CreatedAt;
	/// <summary>
	/// The end and lock times are nullable, so they serialize as JSON null when the message carries
	/// no value.
	/// </summary>
	private DateTime? _EndedAt;
	private DateTime? _LockedAt;
	private PredictionUser _CreatedBy;
	private PredictionUser _EndedBy;
	private PredictionUser _LockedBy;
	private int _PredictionWindow;

	[JsonProperty("dateTime")]
	public DateTime Timestamp { get => _DateTime; set => _DateTime = value; }

	[JsonProperty("channelId")]
	public string ChannelId { get => _ChannelId; set => _ChannelId = value; }

	[JsonProperty("type")]
	public ResourceChangeKind PredictionType { get => _TwitchPredictionType; set => _TwitchPredictionType = value; }

	[JsonProperty("status")]
	public PredictionStatus Status { get => _TwitchPredictionStatus; set => _TwitchPredictionStatus = value; }

	[JsonProperty("id")]
	public Guid Id { get => _Id; set => _Id = value; }

	[JsonProperty("title")]
	public string Title { get => _Title; set => _Title = value; }

	[JsonProperty("createdAt")]
	public DateTime CreatedAt { get => _CreatedAt; set => _CreatedAt = value; }

	[JsonProperty("endedAt")]
	public DateTime? EndedAt { get => _EndedAt; set => _EndedAt = value; }

	[JsonProperty("lockedAt")]
	public DateTime? LockedAt { get => _LockedAt; set => _LockedAt = value; }

	[JsonProperty("createdBy")]
	public PredictionUser CreatedBy { get => _CreatedBy; set => _CreatedBy = value; }

	[JsonProperty("endedBy")]
	public PredictionUser EndedBy { get => _EndedBy; set => _EndedBy = value; }

	[JsonProperty("lockedBy")]
	public PredictionUser LockedBy { get => _LockedBy; set => _LockedBy = value; }

	[JsonProperty("predictionWindow")]
	public int PredictionWindow { get => _PredictionWindow; set => _PredictionWindow = value; }

	[JsonProperty("outcomes")]
	public List<PredictionOutcome> Outcomes;

	/// <summary>
	/// Leaves every member at its default, with Outcomes null until something assigns it.
	/// </summary>
	public PredictionEventArgs() { }

	public PredictionEventArgs(TwitchPubSubMessageEventArgs b) {
		// DateTime.Now is local time at construction, so two args built from one message get
		// different timestamps.
		Timestamp = DateTime.Now;
		ChannelId = b.EventPrediction.ChannelId;
		PredictionType = b.Action;
		Status = b.Status;
		Id = b.EventPrediction.Id;
		Title = b.EventPrediction.Title;
		CreatedAt = b.EventPrediction.CreatedAt;
		CreatedBy = b.EventPrediction.CreatedBy;
		EndedAt = b.EventPrediction.EndedAt;
		EndedBy = b.EventPrediction.EndedBy;
		LockedAt = b.EventPrediction.LockedAt;
		LockedBy = b.EventPrediction.LockedBy;
		PredictionWindow = b.EventPrediction.PredictionWindow;
		// The list reference is shared with the source message, so changes to either list show in
		// both.
		Outcomes = b.EventPrediction.Outcomes;
	}
}

/// <summary>
/// Adds no members and only forwards to the base constructors, so it carries exactly the
/// PredictionEventArgs data under a different type.
/// </summary>
public class PredictionSnapshot : PredictionEventArgs {
	public PredictionSnapshot() { }

	public PredictionSnapshot(TwitchPubSubMessageEventArgs b) : base(b) { }
}

public class RaidEventArgs : EventArgs {
	private DateTime _DateTime;
	private Guid _Id;
	private ResponseAction _TwitchNoticeType;
	private int _Viewers;
	/// <summary>
	/// The target fields start as null explicitly, which matches their default when the
	/// parameterless constructor is used.
	/// </summary>
	private string _TargetUserId = null;
	private string _TargetUsername = null;
	private string _TargetDisplayName = null;
	private string _TargetProfileImage = null;
	private bool _IsTest;

	[JsonProperty("dateTime")]
	public DateTime OccurredAt { get => _DateTime; set => _DateTime = value; }

	[JsonProperty("id")]
	public Guid Id { get => _Id; set => _Id = value; }

	[JsonProperty("type")]
	public ResponseAction EventType { get => _TwitchNoticeType; set => _TwitchNoticeType = value; }

	[JsonProperty("viewers")]
	public int ViewerCount { get => _Viewers; set => _Viewers = value; }

	[JsonProperty("targetUserId")]
	public string TargetUserId { get => _TargetUserId; set => _TargetUserId = value; }

	[JsonProperty("targetUsername")]
	public string TargetUsername { get => _TargetUsername; set => _TargetUsername = value; }

	[JsonProperty("targetDisplayName")]
	public string TargetDisplayName { get => _TargetDisplayName; set => _TargetDisplayName = value; }

	[JsonProperty("targetProfileImage")]
	public string TargetProfileImage { get => _TargetProfileImage; set => _TargetProfileImage = value; }

	[JsonProperty("isTest")]
	public bool IsTest { get => _IsTest; set => _IsTest = value; }

	public RaidEventArgs() { }
	public RaidEventArgs(JoinMessageData b, bool isTest) {
		OccurredAt = DateTime.Now;
		// Guid.Parse throws FormatException if the message id is not a valid GUID string, so no
		// args object is produced for such a message.
		Id = Guid.Parse(b.SystemMessage.Id);
		EventType = b.NoticeType;
		ViewerCount = b.SystemMessage.Viewers;
		TargetUserId = b.SystemMessage.TargetUserId;
		TargetUsername = b.SystemMessage.TargetUsername;
		TargetDisplayName = b.SystemMessage.TargetDisplayName;
		// The inner call replaces "{width}" and the outer call replaces "{height}", so
		// ".../{width}x{height}.png" becomes ".../300x300.png". The URL must be non-null because
		// Replace is called on it directly.
		TargetProfileImage = ReplaceText(ReplaceText(b.SystemMessage.TargetProfileImage, "{width}", "300"), "{height}", "300");
		IsTest = isTest;
	}

	/// <summary>
	/// Replaces every occurrence of oldValue, not only the first one.
	/// </summary>
	internal static string ReplaceText(string text, string oldValue, string newValue) {
		return text.Replace(oldValue, newValue);
	}
}


/// <summary>
/// Copies shoutout data straight from the socket message's Data object, with no timestamp or id
/// parsing.
/// </summary>
public class ShoutoutEventArgs : EventArgs {
	private string _ShoutoutID;
	private string _BroadcasterUserID;
	private string _TargetUserID;
	private string _TargetLogin;
	private string _TargetUserDisplayName;
	private string _TargetUserPrimaryColorHex;
	private string _TargetUserProfileImageURL;
	private string _SourceUserID;
	private string _SourceLogin;

	[JsonProperty("shoutoutID")]
	public string ShoutoutId { get => _ShoutoutID; set => _ShoutoutID = value; }

	[JsonProperty("broadcasterUserID")]
	public string BroadcasterUserId { get => _BroadcasterUserID; set => _BroadcasterUserID = value; }

	[JsonProperty("targetUserID")]
	public string TargetUserID { get => _TargetUserID; set => _TargetUserID = value; }

	[JsonProperty("targetLogin")]
	public string TargetLogin { get => _TargetLogin; set => _TargetLogin = value; }

	[JsonProperty("targetUserDisplayName")]
	public string TargetDisplayName { get => _TargetUserDisplayName; set => _TargetUserDisplayName = value; }

	[JsonProperty("targetUserPrimaryColorHex")]
	public string TargetUserPrimaryColorHex { get => _TargetUserPrimaryColorHex; set => _TargetUserPrimaryColorHex = value; }

	[JsonProperty("targetUserProfileImageURL")]
	public string TargetProfileImageUrl { get => _TargetUserProfileImageURL; set => _TargetUserProfileImageURL = value; }

	[JsonProperty("sourceUserID")]
	public string SourceUserID { get => _SourceUserID; set => _SourceUserID = value; }

	[JsonProperty("sourceLogin")]
	public string SourceLogin { get => _SourceLogin; set => _SourceLogin = value; }

	public ShoutoutEventArgs() { }
	public ShoutoutEventArgs(SocketMessage b) {
		ShoutoutId = b.Data.ShoutoutID;
		BroadcasterUserId = b.Data.BroadcasterUserID;
		TargetUserID = b.Data.TargetUserID;
		TargetLogin = b.Data.TargetLogin;
		TargetDisplayName = b.Data.TargetUserDisplayName;
		TargetUserPrimaryColorHex = b.Data.TargetUserPrimaryColorHex;
		// This uses the same two-step placeholder substitution as the raid constructor, so a null
		// image URL here throws NullReferenceException.
		TargetProfileImageUrl = ReplaceText(ReplaceText(b.Data.TargetUserProfileImageURL, "{width}", "300"), "{height}", "300");
		SourceUserID = b.Data.SourceUserID;
		SourceLogin = b.Data.SourceLogin;
	}

	/// <summary>
	/// This duplicates RaidEventArgs.ReplaceText, so a change to the substitution must be made in
	/// both classes.
	/// </summary>
	internal static string ReplaceText(string text, string oldValue, string newValue) {
		return text.Replace(oldValue, newValue);
	}
}
