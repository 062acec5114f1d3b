/*
 * Records a store-item redemption as a JSON-mapped event: who redeemed, the item name and cost, a
 * message, and when it happened.
 */
using Newtonsoft.Json;
using System;

public class RedemptionEvent : EventBase
{
    private DateTime _redeemedAt;
    private string _username;
    private string _message;
    private int _cost;
    private string _itemName;
    [JsonProperty(PropertyName = "redeemedAt")]
    public DateTime RedeemedAt
    {
        get => _redeemedAt;
        set => _redeemedAt = value;
    }

    [JsonProperty(PropertyName = "username")]
    public string Username
    {
        get => _username;
        set => _username = value;
    }

    [JsonProperty(PropertyName = "message")]
    public string Message
    {
        get => _message;
        set => _message = value;
    }

    [JsonProperty(PropertyName = "cost")]
    public int Cost
    {
        get => _cost;
        set => _cost = value;
    }

    [JsonProperty(PropertyName = "itemName")]
    public string ItemName
    {
        get => _itemName;
        set => _itemName = value;
    }

    public RedemptionEvent()
    {
    }

    /// <summary>
    /// Requires payload, payload.Redeemer and payload.Item to be non-null, otherwise a
    /// NullReferenceException is thrown.
    /// </summary>
    public RedemptionEvent(ChannelPayload payload)
    {
        // The time comes from the local clock at construction, not from the payload, whereas
        // UserProfile defaults to UTC.
        RedeemedAt = DateTime.Now;
        Username = payload.Redeemer.Username;
        Message = payload.Message;
        Cost = payload.Item.Cost;
        ItemName = payload.Item.Name;
    }
}
