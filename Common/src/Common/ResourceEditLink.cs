/*
 * Pairs a resource id with its edit URL string, read from the JSON keys "id" and "edit_url".
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class ResourceEditLink
{
    [JsonProperty("id")]
    public String Id { get; set; }
    [JsonProperty("edit_url")]
    public String EditUrl { get => editUrl; set => editUrl = value; }
    private String editUrl;
}
