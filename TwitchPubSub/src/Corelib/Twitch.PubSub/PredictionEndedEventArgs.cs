using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Poll ended
/// </summary>
public class PredictionEndedEventArgs : PredictionEventArgs
{
	/// <summary>
	/// When poll was ended
	/// </summary>
	[JsonProperty("endedAt")]
	public DateTime EndedAt { get; set; }

	/// <summary>
	/// Choice with the most voters
	/// </summary>
	[JsonProperty("winningChoice")]
	public PollChoice WinningOutcome { get; set; }

	/// <summary>
	/// Creates a new instance of the <see cref="PredictionEndedEventArgs"/> class.
	/// </summary>
	public PredictionEndedEventArgs()
	{
	}

	/// <summary>
	/// Creates a new instance of the <see cref="PredictionEndedEventArgs"/> class.
	/// </summary>
	public PredictionEndedEventArgs(PollMessage b) : base(b)
	{
		DateTime? text = b.Poll.EndedAt;
		// A missing end time falls back to the local current time, not UTC.
		EndedAt = text.HasValue ? text.Value : System.DateTime.Now;
		// OrderByDescending is stable, so on tied voter counts the earliest choice wins. First
		// throws if there are no choices.
		WinningOutcome = b.Poll.Choices.OrderByDescending(choice => choice.TotalVoters).First<PollChoice>();
	}
}
