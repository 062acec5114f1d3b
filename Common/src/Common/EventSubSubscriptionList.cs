/*
 * Wraps a list of EventSubSubscription records together with the count and cost totals sent beside
 * them; Data starts as an empty list, and the three ints default to 0 when their keys are absent.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

[Serializable]
public class EventSubSubscriptionList
{
    [JsonProperty("data")]
    public List<EventSubSubscription> Data { get => data; set => data = value; }
    [JsonProperty("total")]
    public int Total { get => total; set => total = value; }
    [JsonProperty("total_cost")]
    public int TotalCost { get => totalCost; set => totalCost = value; }
    [JsonProperty("max_total_cost")]
    public int MaxTotalCost { get => maxTotalCost; set => maxTotalCost = value; }
    private List<EventSubSubscription> data = new List<EventSubSubscription>(); private int total; private int totalCost; private int maxTotalCost;
}
