/*
 * Flattens poll snapshots from response data into event-argument objects that are also
 * JSON-serializable. The prediction-based event classes rely on the base constructor of
 * PredictionEventArgs and add only winner fields for the ended case. The parameterless
 * constructors let Newtonsoft.Json rebuild these objects from their JSON property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class ChannelPointsEvent : EventArgs
{
    [JsonProperty("dateTime")]
    public DateTime Timestamp { get; set; }

    [JsonProperty("channelId")]
    public string ChannelId { get; set; }

    [JsonProperty("type")]
    public ContentLifecycleAction PollType { get; set; }

    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("startedAt")]
    public DateTime StartedAt { get; set; }

    [JsonProperty("duration")]
    public int Duration { get; set; }

    [JsonProperty("settings")]
    public VoteSettings Settings { get; set; }

    [JsonProperty("choices")]
    public List<PollChoice> Choices { get; set; }

    [JsonProperty("votes")]
    public VoteTotals Votes { get; set; }

    [JsonProperty("tokens")]
    public ChannelPointBalance Tokens { get; set; }

    [JsonProperty("totalVotes")]
    public int TotalVotes { get; set; }

    [JsonProperty("remainingDurationMilliseconds")]
    public int RemainingMilliseconds { get; set; }

    public ChannelPointsEvent()
    {
    }

    /// <summary>
    /// Copies the nested Poll fields onto flat properties. The list and object fields share
    /// references with the response rather than copying them.
    /// </summary>
    public ChannelPointsEvent(CommunityPointsResponseData rStatus)
    {
        // This is the local time when the object is built, not a time taken from the response.
        Timestamp = DateTime.Now;
        ChannelId = rStatus.Poll.ChannelId;
        // The event kind comes from the response's CurrentState, not from the Poll.
        PollType = rStatus.CurrentState;
        Id = rStatus.Poll.Id;
        Title = rStatus.Poll.Title;
        StartedAt = rStatus.Poll.CreatedAt;
        Duration = rStatus.Poll.DurationSeconds;
        Settings = rStatus.Poll.Settings;
        Choices = rStatus.Poll.Choices;
        Votes = rStatus.Poll.Votes;
        Tokens = rStatus.Poll.Tokens;
        TotalVotes = rStatus.Poll.TotalVotes;
        RemainingMilliseconds = rStatus.Poll.RemainingDurationMilliseconds;
    }
}

public class EndedPollInfo : ChannelPointsEvent
{
    [JsonProperty("endedAt")]
    public DateTime EndedAt { get; set; }

    [JsonProperty("endedBy")]
    public string EndedBy { get; set; }

    [JsonProperty("winningChoice")]
    public PollChoice WinningChoice { get; set; }

    public EndedPollInfo()
    {
    }

    /// <summary>
    /// The base constructor fills the shared fields first, so only the end-specific fields are set
    /// here.
    /// </summary>
    public EndedPollInfo(CommunityPointsResponseData rStatus) : base(rStatus) 
    {
        // A null end time falls back to local construction time.
        EndedAt = rStatus.Poll.EndedAt ?? DateTime.Now;
        EndedBy = rStatus.Poll.EndedBy;
        // Choice with most TotalVoters wins; on a tie the earliest in list order wins because LINQ
        // ordering is stable. An empty Choices list makes First throw InvalidOperationException.
        WinningChoice = rStatus.Poll.Choices.OrderByDescending(x => x.TotalVoters).First();
    }
}


public class PollStartedInfo : ChannelPointsEvent
{
    public PollStartedInfo()
    {
    }

    public PollStartedInfo(CommunityPointsResponseData rStatus) : base(rStatus)
    {
    }
}

public class PollCreatedEvent : PredictionEventArgs
{
    public PollCreatedEvent()
    {
    }

    public PollCreatedEvent(PredictionResponseData rStatus) : base(rStatus)
    {
    }
}

public class PollEndedEvent : PredictionEventArgs
{
    [JsonProperty("winningOutcomeId")]
    public Guid WinningOutcomeId { get; set; }

    [JsonProperty("winningOutcome")]
    public PredictionOutcome WinningOutcome { get; set; }

    public PollEndedEvent()
    {
    }

    public PollEndedEvent(PredictionResponseData rStatus) : base(rStatus)
    {
        // A missing winner id becomes Guid.Empty rather than null.
        WinningOutcomeId = rStatus.EventPrediction.WinningOutcomeId ?? Guid.Empty;
        WinningOutcome = rStatus.EventPrediction.WinningOutcome;
    }
}

public class PollUpdatedEvent : PredictionEventArgs
{
    public PollUpdatedEvent()
    {
    }

    public PollUpdatedEvent(PredictionResponseData rStatus) : base(rStatus)
    {
    }
}
