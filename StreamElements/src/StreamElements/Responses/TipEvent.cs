/*
 * Represents a tip as a JSON-mapped event with id, provider, tipper name and avatar, amount,
 * currency and message. Amount is decimal, so monetary values keep exact base-10 digits, e.g. 4.99
 * stays 4.99 rather than a binary approximation.
 */
using Newtonsoft.Json;

public class TipEvent : EventBase
{
    private string _id;
    private string _provider;
    private string _avatar;
    private string _username;
    private decimal _amount;
    private string _currency;
    private string _message;
    [JsonProperty(PropertyName = "id")]
    public string Id
    {
        get => _id;
        set => _id = value;
    }

    [JsonProperty(PropertyName = "provider")]
    public string Provider
    {
        get => _provider;
        set => _provider = value;
    }

    [JsonProperty(PropertyName = "avatar")]
    public string Avatar
    {
        get => _avatar;
        set => _avatar = value;
    }

    [JsonProperty(PropertyName = "username")]
    public string Username
    {
        get => _username;
        set => _username = value;
    }

    [JsonProperty(PropertyName = "amount")]
    public decimal Amount
    {
        get => _amount;
        set => _amount = value;
    }

    [JsonProperty(PropertyName = "currency")]
    public string Currency
    {
        get => _currency;
        set => _currency = value;
    }

    [JsonProperty(PropertyName = "message")]
    public string Message
    {
        get => _message;
        set => _message = value;
    }

    public TipEvent()
    {
    }

    /// <summary>
    /// Copies each field from data one to one; a null data throws NullReferenceException at the
    /// first access, before any field is set.
    /// </summary>
    public TipEvent(ChannelEventData data, string provider)
    {
        Id = data.Id;
        // Provider is the only value taken from the caller and is stored as given, including null.
        Provider = provider;
        Avatar = data.Avatar;
        Username = data.Username;
        Amount = data.Amount;
        Currency = data.Currency;
        Message = data.Message;
    }
}
