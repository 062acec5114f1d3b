/*
 * Holds a purchase as a JSON-mapped event: buyer, amount and currency, quantity, message, item
 * list and avatar. Deserialization uses the parameterless constructor. The other constructor
 * copies a ChatMessageData and takes the provider name from the caller rather than from the data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class PurchaseEvent : EventBase
{
    private string _provider;
    private string _username;
    private string _currency;
    private decimal _amount;
    private string _message;
    private int _quantity;
    private List<PurchaseItem> _items;
    private string _avatar;
    [JsonProperty(PropertyName = "provider")]
    public string Provider
    {
        get => _provider;
        set => _provider = value;
    }

    [JsonProperty(PropertyName = "username")]
    public string Username
    {
        get => _username;
        set => _username = value;
    }

    [JsonProperty(PropertyName = "currency")]
    public string Currency
    {
        get => _currency;
        set => _currency = value;
    }

    [JsonProperty(PropertyName = "amount")]
    public decimal Amount
    {
        get => _amount;
        set => _amount = value;
    }

    [JsonProperty(PropertyName = "message")]
    public string Message
    {
        get => _message;
        set => _message = value;
    }

    [JsonProperty(PropertyName = "quantity")]
    public int Quantity
    {
        get => _quantity;
        set => _quantity = value;
    }

    [JsonProperty(PropertyName = "items")]
    public List<PurchaseItem> Items
    {
        get => _items;
        set => _items = value;
    }

    [JsonProperty(PropertyName = "avatar")]
    public string Avatar
    {
        get => _avatar;
        set => _avatar = value;
    }

    public PurchaseEvent()
    {
    }

    /// <summary>
    /// A null data throws NullReferenceException; IsTest is not set here and stays false.
    /// </summary>
    public PurchaseEvent(ChatMessageData data, string provider)
    {
        Provider = provider;
        Username = data.Username;
        Currency = data.Currency;
        Amount = data.Amount;
        Message = data.Message;
        Quantity = data.Quantity;
        // The list reference is shared, not copied, so later changes to data.Items show up in this
        // event too.
        Items = data.Items;
        Avatar = data.Avatar;
    }
}
