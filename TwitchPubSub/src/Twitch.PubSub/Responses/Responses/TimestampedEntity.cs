/*
 * Base for the campaign responses: a JSON "dateTime" and "id", set from a CampaignSnapshot's id
 * plus the local time at construction.
 */
using Newtonsoft.Json;
using System;

public class TimestampedEntity
{
    [JsonProperty("dateTime")]
    public DateTime Timestamp
    {
        get;
        set;
    }
    [JsonProperty("id")]
    public string Id
    {
        get;
        set;
    }
    public TimestampedEntity()
    {

    }
    public TimestampedEntity(CampaignSnapshot b)
    {
        Timestamp = DateTime.Now;
        Id = b.Id;
    }
}
