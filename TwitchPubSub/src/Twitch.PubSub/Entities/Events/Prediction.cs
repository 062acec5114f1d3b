/*
 * Holds one prediction as Newtonsoft.Json reads it from snake_case keys: who created, locked and
 * ended it, its timing, status and outcomes. The ignored WinningOutcome property looks up
 * WinningOutcomeId in Outcomes on every read, so nothing is cached and changes to either property
 * show up at once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

public class Prediction
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("channel_id")]
    public string ChannelId { get; set; }

    [JsonProperty("created_at")]
    public DateTime CreatedAt { get; set; }

    [JsonProperty("created_by")]
    public PredictionUser CreatedBy { get; set; }

    /// <summary>
    /// Nullable, so a null or missing end time deserializes to null rather than DateTime.MinValue.
    /// </summary>
    [JsonProperty("ended_at")]
    public DateTime? EndedAt { get; set; }

    [JsonProperty("ended_by")]
    public PredictionUser EndedBy { get; set; }

    [JsonProperty("locked_at")]
    public DateTime? LockedAt { get; set; }

    [JsonProperty("locked_by")]
    public PredictionUser LockedBy { get; set; }

    [JsonProperty("outcomes")]
    public List<PredictionOutcome> Outcomes { get; set; }

    [JsonProperty("prediction_window_seconds")]
    public int PredictionWindowSeconds { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("winning_outcome_id")]
    public Guid? WinningOutcomeId { get; set; }

    [JsonIgnore]
    public PredictionOutcome WinningOutcome
    {
        get
        {
            // Reads Outcomes once so the null check and the search see the same list.
            var outcomes = Outcomes;
            if (outcomes == null)
            {
                return null;
            }
            // Returns the first outcome whose Id matches, or null when no outcome matches.
            return outcomes.FirstOrDefault(IsWinningOutcome);
        }
    }

    private bool IsWinningOutcome(PredictionOutcome outcome)
    {
        var outcomeId = outcome.Id;
        var winningId = WinningOutcomeId;
        // With no winner set, no outcome matches, so WinningOutcome is null even when Outcomes has
        // items.
        if (!winningId.HasValue)
        {
            return false;
        }
        return outcomeId == winningId.GetValueOrDefault();
    }
}
