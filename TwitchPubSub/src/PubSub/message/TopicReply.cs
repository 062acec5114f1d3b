/*
 * Deserializes a poll reply: the type string gives a lifecycle action, and data holds the poll
 * details.
 */
using Newtonsoft.Json;

public class TopicReply : EventBase
{
    [JsonProperty("type")]
    public string MessageKind { get; set; }
    [JsonIgnore]
    public ContentLifecycleAction CurrentState
    {
        get
        {
            // Matching is exact and case-sensitive, so any other string, including null, yields
            // Unknown.
            switch (MessageKind)
            {
                case "create-poll": return ContentLifecycleAction.Create;
                case "update-poll": return ContentLifecycleAction.Update;
                case "terminate-poll": return ContentLifecycleAction.Terminate;
                case "complete-poll": return ContentLifecycleAction.Complete;
                case "archive-poll": return ContentLifecycleAction.Archive;
                default: return ContentLifecycleAction.Unknown;
            }

        }
    }
    [JsonIgnore]
    public PollDetails Poll { get { return Data.Poll; } }
    [JsonProperty("data")]
    public EventData Data { get; set; }

}
