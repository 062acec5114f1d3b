using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// The payloads that StreamElementsClient reads from the socket's "event" messages and hands to TipEvent,
// PurchaseEvent and RedemptionEvent (missing from the first commit; written from those constructors), and the log
// line that the clients raise.

/// <summary>A tip's data.</summary>
public class ChannelEventData
{
    [JsonProperty("tipId")]
    public string Id { get; set; }

    [JsonProperty("avatar")]
    public string Avatar { get; set; }

    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("amount")]
    public decimal Amount { get; set; }

    [JsonProperty("currency")]
    public string Currency { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }
}

/// <summary>A store purchase's data.</summary>
public class ChatMessageData
{
    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("currency")]
    public string Currency { get; set; }

    [JsonProperty("amount")]
    public decimal Amount { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("quantity")]
    public int Quantity { get; set; }

    [JsonProperty("items")]
    public List<PurchaseItem> Items { get; set; }

    [JsonProperty("avatar")]
    public string Avatar { get; set; }
}

public class PurchaseItem
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("price")]
    public decimal Price { get; set; }

    [JsonProperty("quantity")]
    public int Quantity { get; set; }
}

/// <summary>A loyalty-store redemption's data.</summary>
public class ChannelPayload
{
    [JsonProperty("redeemer")]
    public UserProfile Redeemer { get; set; }

    [JsonProperty("item")]
    public StoreItem Item { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    public class StoreItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("cost")]
        public int Cost { get; set; }
    }
}

/// <summary>A line for the log view: where it comes from, the text, and whether it reports a failure.</summary>
public class LogMessage : EventArgs
{
    public LogMessage(string source, string message, bool isError)
    {
        Source = source;
        Message = message;
        IsError = isError;
    }

    public string Source { get; }
    public string Message { get; }
    public bool IsError { get; }
}
