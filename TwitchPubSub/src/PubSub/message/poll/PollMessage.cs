using System;
using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// The basic message being used in any Twitch PubSub Poll message.
/// </summary>
public class PollDetails
{
    /// <summary>
    /// A unique identifier for this poll instance.
    /// </summary>
    [JsonProperty("poll_id")]
    public Guid Id { get; set; }
    /// <summary>
    /// The ChannelID of the channel in which this poll originated.
    /// </summary>
    [JsonProperty("owned_by")]
    public string Channel { get; set; }
    /// <summary>
    /// The ChannelID of the Twitch user account that created the poll, this is typically the channel owner or one of the channel's mods.
    /// </summary>
    [JsonProperty("created_by")]
    public string CreatedBy { get; set; }
    /// <summary>
    /// The title of the poll, as chosen at creation.
    /// </summary>
    [JsonProperty("title")]
    public string Title { get; set; }
    /// <summary>
    /// The start time of the poll, expressed in RFC 3339 format.
    /// </summary>
    [JsonProperty("started_at")]
    public DateTime StartedAt { get; set; }
    /// <summary>
    /// The end time of the poll, expressed in RFC 3339 format. If this is a null value, the poll is still active.
    /// </summary>
    [JsonProperty("ended_at")]
    public DateTime? EndedAt { get; set; }
    /// <summary>
    /// The ChannelID of the Twitch user who ended the poll, assuming a user ended it. The poll can also end if time runs out or if the streamer ends it. This parameter is mostly useful to figure out who ended a poll when there are multiple mods.
    /// </summary>
    [JsonProperty("ended_by")]
    public string EndedBy { get; set; }
    /// <summary>
    /// The duration of the poll in seconds. This is equal to the duration chosen when the poll is created. Animations may be shortened by the client, but the actual poll length should always be this value. The poll is likely to have ended the event this value is reached.
    /// </summary>
    [JsonProperty("duration_seconds")]
    public int DurationSeconds { get; set; }
    /// <summary>
    /// Settings for the poll.
    /// </summary>
    [JsonProperty("settings")]
    public VoteSettings Settings { get; set; }
    /// <summary>
    /// The status of the poll. Possible statuses are:
    /// ACTIVE - the poll is still active and votes can be accepted.
    /// COMPLETED - the poll has ended, either because time ran out or because someone ended it via the Twitch client.
    /// TERMINATED - this is the cancelled status. The poll had ended early and the results should not count.
    /// ARCHIVED - the poll has ended and cannot be accessed. No winner is necessarily declared.
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; }
    /// <summary>
    /// A list of choices available in the poll.
    /// </summary>
    [JsonProperty("choices")]
    public List<PollChoice> Choices { get; set; }
    /// <summary>
    /// A mapping between choice IDs and a number representing the number of votes that choice has received.
    /// </summary>
    [JsonProperty("votes")]
    public VoteTotals Votes { get; set; }
    /// <summary>
    /// A mapping between choice IDs and a number representing the number of channel points or Twitch Bits worth of votes that choice has received. If a streamer isn't using channel points or bits for votes, these values will be 0.
    /// </summary>
    [JsonProperty("tokens")]
    public ChannelPointBalance Tokens { get; set; }
    /// <summary>
    /// The total unique number of users who have participated in at least one vote.
    /// </summary>
    [JsonProperty("total_voters")]
    public int TotalVoters { get; set; }
    /// <summary>
    /// The remaining duration of the poll in milliseconds. This is a countdown to the UTC point in time where this poll ends.
    /// </summary>
    [JsonProperty("remaining_duration_milliseconds")]
    public int RemainingDurationMS { get; set; }
    /// <summary>
    /// Deserialized as PollTop, so the same JSON object also supplies user_id and display_name
    /// through UserRef. Stays null when the field is absent or null.
    /// </summary>
    [JsonProperty("top_channel_points_contributor")]
    public PollTop TopContributor { get; set; }
}
