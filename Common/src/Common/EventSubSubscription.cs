/*
 * Carries one subscription record deserialized through Newtonsoft.Json, with an
 * EventSubTransportData object nested under "transport" and a string map under "condition".
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

[Serializable]
public class EventSubSubscription
{
    [JsonProperty("id")]
    public String Id { get; set; }
    [JsonProperty("status")]
    public String Status { get => status; set => status = value; }
    [JsonProperty("type")]
    public String Type { get => type; set => type = value; }
    [JsonProperty("version")]
    public String Version { get => version; set => version = value; }
    [JsonProperty("condition")]
    public Dictionary<string, string> Condition { get => condition; set => condition = value; }
    [JsonProperty("transport")]
    public Twitch.Common.Models.Api.EventSubTransportData Transport { get => transport; set => transport = value; }
    [JsonProperty("created_at")]
    public System.DateTime CreatedAt { get => createdAt; set => createdAt = value; }
    [JsonProperty("cost")]
    public int Cost { get => cost; set => cost = value; }
    /// <summary>
    /// No field here has an initializer, so when their keys are absent Condition and Transport are
    /// null, CreatedAt is DateTime.MinValue and Cost is 0; Id keeps its value in the
    /// auto-property's own backing field instead.
    /// </summary>
    private String status; private String type; private String version; private Dictionary<string, string> condition; private Twitch.Common.Models.Api.EventSubTransportData transport; private System.DateTime createdAt; private int cost;
}
