/*
 * Defines the JSON shapes of incoming donation, host and merch payloads, which Newtonsoft.Json
 * maps through the JsonProperty names, and the event-argument classes built from them. Each
 * EventArgs constructor copies payload fields into a flat object that inherits the IsTest flag
 * from StreamEventArgs. Two enums number the packet types of a socket protocol and of its
 * underlying engine layer.
 */
using Newtonsoft.Json;
using System;

public class DonationPayload
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("isTest")]
    public bool IsTest { get; set; }

    [JsonProperty("formatted_amount")]
    public string FormattedAmount { get; set; }

    /// <summary>
    /// The decimal type holds the donated amount as a number, separate from the preformatted
    /// FormattedAmount string.
    /// </summary>
    [JsonProperty("amount")]
    public decimal Amount { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("currency")]
    public string Currency { get; set; }

    [JsonProperty("from")]
    public string From { get; set; }
}

public class HostPayload
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("isTest")]
    public bool IsTest { get; set; }

    [JsonProperty("viewers")]
    public int Viewers { get; set; }
}

public class MerchPayload
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("isTest")]
    public bool IsTest { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("from")]
    public string From { get; set; }

    [JsonProperty("product")]
    public string Product { get; set; }

    [JsonProperty("imageHref")]
    public string ImageHref { get; set; }

    [JsonProperty("condition")]
    public string Condition { get; set; }
}

/// <summary>
/// Base class for the three event-argument types, so a handler can read IsTest without knowing the
/// concrete kind.
/// </summary>
public class StreamEventArgs : EventArgs
{
    [JsonProperty("isTest")]
    public bool IsTest { get; set; }
}

public class HostEventArgs : StreamEventArgs
{
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("viewers")]
    public int Viewers { get; set; }

    public HostEventArgs() { }

    /// <summary>
    /// Copies every HostPayload field, so host event args carry the same data as the payload they
    /// come from.
    /// </summary>
    public HostEventArgs(HostPayload b) : base()
    {
        Name = b.Name;
        IsTest = b.IsTest;
        Viewers = b.Viewers;
    }
}

public class DonationEventArgs : StreamEventArgs
{

    [JsonProperty("from")]
    public string From { get; set; }

    [JsonProperty("amount")]
    public decimal Amount { get; set; }

    /// <summary>
    /// This key is camelCase, while DonationPayload reads formatted_amount, so serializing these
    /// args writes a different key from the one that was parsed.
    /// </summary>
    [JsonProperty("formattedAmount")]
    public string FormattedAmount { get; set; }

    [JsonProperty("currency")]
    public string Currency { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    public DonationEventArgs()
    {
    }

    public DonationEventArgs(DonationPayload data)
    {
        From = data.From;
        IsTest = data.IsTest;
        Amount = data.Amount;
        FormattedAmount = data.FormattedAmount;
        Currency = data.Currency;
        Message = data.Message;
    }
}

public class MerchEventArgs : StreamEventArgs
{

    [JsonProperty("from")]
    public string From { get; set; }
    [JsonProperty("product")]
    public string Product { get; set; }
    [JsonProperty("message")]
    public string Message { get; set; }
    [JsonProperty("image")]
    public string Image { get; set; }

    public MerchEventArgs()
    {
    }

    public MerchEventArgs(MerchPayload b) : base()
    {
        From = b.From;
        Product = b.Product;
        Message = b.Message;
        // Renames the payload's ImageHref to Image, which serializes under the key image.
        Image = b.ImageHref;
        IsTest = b.IsTest;
    }
}

/// <summary>
/// The declaration order sets the implicit values 0 through 6, so reordering or inserting members
/// shifts every later value.
/// </summary>
public enum SocketPacketType
{
    Connected,
    Disconnected,
    Event,
    Ack,
    Error,
    BinaryEvent,
    BinaryAck
}

/// <summary>
/// As with SocketPacketType, the numbers in the comments hold only while the members stay in this
/// order.
/// </summary>
public enum EnginePacketType
{
    // 0: open
    Open,
    // 1: close
    Close,
    // 2: ping
    Ping,
    // 3: pong
    Pong,
    // 4: message
    Message,
    // 5: upgrade
    Upgrade,
    // 6: noop
    Noop
}
