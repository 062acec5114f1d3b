/*
 * Wraps a prediction message: a type string plus a data payload holding a timestamp and a
 * Prediction. Action and Status turn the raw type and status strings into enum values by exact,
 * case-sensitive comparison against stored constants, falling back to Unknown when nothing
 * matches. Both are recomputed on every read and are ignored by the serializer.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

public class PredictionEvent : EventBase
{
    [JsonProperty("type")]
    public string MessageType { get; set; }

    [JsonIgnore]
    public Prediction EventPrediction => Data.Prediction;

    [JsonProperty("data")]
    public PredictionEventData Data { get; set; }


    [JsonIgnore]
    public ResourceChangeKind Action
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            var type = MessageType;
            // Checks run in order and the first match wins; any type matching neither constant
            // gives Unknown.
            if (SameText(type, Module.q<string>(1719071811)))
            {
                return ResourceChangeKind.Created;
            }
            if (SameText(type, Module.r<string>(-958004537)))
            {
                return ResourceChangeKind.Updated;
            }
            return ResourceChangeKind.Unknown;
        }
    }

    [JsonIgnore]
    public PredictionStatus Status
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // Null-conditional access lets a missing Data or Prediction pass null into the
            // comparisons instead of throwing.
            var status = Data?.Prediction?.Status;
            if (SameText(status, Module.s<string>(1857446758)))
            {
                return PredictionStatus.Active;
            }
            if (SameText(status, Module.o<string>(-1084166033)))
            {
                return PredictionStatus.Locked;
            }
            if (SameText(status, Module.q<string>(1090650195)))
            {
                return PredictionStatus.ResolvePending;
            }
            if (SameText(status, Module.o<string>(-306014345)))
            {
                return PredictionStatus.Resolved;
            }
            if (SameText(status, Module.q<string>(-1371044261)))
            {
                return PredictionStatus.CancelPending;
            }
            if (SameText(status, Module.s<string>(-1637817747)))
            {
                return PredictionStatus.Canceled;
            }
            return PredictionStatus.Unknown;
        }
    }

    /// <summary>
    /// Uses the string == operator: ordinal and case-sensitive, and true when both sides are null.
    /// </summary>
    internal static bool SameText(string left, string right)
    {
        return left == right;
    }
}
