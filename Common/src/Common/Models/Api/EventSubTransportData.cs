/*
 * Holds the transport part of a subscription, nested in EventSubSubscription.Transport.
 */
using System;

using Newtonsoft.Json;

namespace Twitch.Common.Models.Api
{
    [Serializable]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class EventSubTransportData
    {
        [JsonProperty("method")]
        public String Method { get => method; set => method = value; }
        [JsonProperty("session_id")]
        public String SessionId { get => sessionId; set => sessionId = value; }
        [JsonProperty("connected_at")]
        public DateTime? ConnectedAt { get => connectedAt; set => connectedAt = value; }
        [JsonProperty("disconnected_at")]
        public DateTime? DisconnectedAt { get => disconnectedAt; set => disconnectedAt = value; }
        private String method; private String sessionId; private DateTime? connectedAt; private DateTime? disconnectedAt;
    }
}
