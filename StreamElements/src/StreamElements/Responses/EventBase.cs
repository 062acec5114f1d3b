/*
 * Base for the shown event classes, adding a JSON-mapped isTest flag.
 */
using Newtonsoft.Json;
using System;

public class EventBase : EventArgs
{
    private bool _isTest;
    [JsonProperty(PropertyName = "isTest")]
    public bool IsTest
    {
        get => _isTest;
        set => _isTest = value;
    }
}
