/*
 * Builds Chatter records from Twitch identity sources and defines how each chatter is read and
 * written as JSON. The two extension methods copy identity fields only, while the constructor also
 * marks the chatter present and stamps its activity time.
 */
using System;
using System.Runtime.CompilerServices;
using Common;
using Newtonsoft.Json;
using Streamer.bot.Website;
using Streamer.bot.Website.Common;
using Twitch.Common.Enums;

public static class ChatterExtensions
{
	/// <summary>
	/// Id is converted to a string with ToString; Present stays false and LastActive keeps its
	/// default of DateTime.MinValue.
	/// </summary>
	public static Chatter GetChatter(this IIdentity b) => new()
	{
		Id = b.Id.ToString(),
		Name = b.Name,
		Display = b.Display,
		Role = b.Role,
		Subscribed = b.Subscribed,
		ChatterType = nameof(TwitchTarget)
	};

	/// <summary>
	/// Unlike the PageItem constructor, this leaves Present false and LastActive at its default.
	/// </summary>
	public static Chatter GetChatter(this PageItem b) => new()
	{
		Id = b.Id,
		Name = b.Name,
		Display = b.Display,
		Role = b.Role,
		Subscribed = b.Subscribed,
		ChatterType = nameof(TwitchTarget)
	};
}

public class Chatter
{
	public Chatter() { }

	/// <summary>
	/// Sets Present to true and LastActive to local time, which neither extension method does.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public Chatter(PageItem b) : this()
	{
		Id = b.Id.ToString();
		Name = b.Name;
		Display = b.Display;
		Role = b.Role;
		Subscribed = b.Subscribed;

		Present = true;

		// nameof yields the literal string "TwitchTarget", not a value read from an object.
		ChatterType = nameof(TwitchTarget);

		LastActive = DateTime.Now;
	}

	[JsonProperty("id")]
	public string Id { get; set; }

	[JsonProperty("name")]
	public string Name { get; set; }

	[JsonProperty("display")]
	public string Display { get; set; }

	[JsonProperty("role")]
	public ViewerRole Role { get; set; }

	[JsonProperty("subscribed")]
	public bool Subscribed { get; set; }

	[JsonProperty("type")]
	public string ChatterType { get; set; }

	[JsonProperty("present")]
	public bool Present { get; set; }

	[JsonProperty("lastActive")]
	public DateTime LastActive { get; set; }

	/// <summary>
	/// Flagged, Presence and ConnectionId are marked JsonIgnore, so they are never written to or
	/// read from JSON.
	/// </summary>
	[JsonIgnore]
	public bool Flagged { get; set; }

	[JsonProperty("regular")]
	public bool Regular { get; set; }

	[JsonProperty("forced")]
	public bool Forced { get; set; }

	[JsonProperty("ignored")]
	public bool Ignored { get; set; }

	[JsonProperty("nickname")]
	public string Nickname { get; set; }

	[JsonProperty("randomVoice")]
	public bool RandomVoice { get; set; }

	[JsonProperty("voice")]
	public Guid? VoiceId { get; set; }

	[JsonIgnore]
	public SpeechPreset Presence { get; set; }

	[JsonIgnore]
	public Guid? ConnectionId { get; set; }
}
