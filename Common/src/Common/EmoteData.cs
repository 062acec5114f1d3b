/*
 * Holds one emote as read from JSON by Newtonsoft.Json, with each property mapped to a snake_case
 * key by its JsonProperty attribute. The class has no logic of its own; each value passes straight
 * through the private field behind its property.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

public class EmoteData
{
    [JsonProperty("id")]
    public String Id { get => id; set => id = value; }
    [JsonProperty("name")]
    public String Name { get => name; set => name = value; }
    [JsonProperty("images")]
    public Dictionary<string, string> Images { get => images; set => images = value; }
    [JsonProperty("emote_type")]
    public String EmoteType { get => emoteType; set => emoteType = value; }
    [JsonProperty("emote_set_id")]
    public String EmoteSetId { get => emoteSetId; set => emoteSetId = value; }
    [JsonProperty("owner_id")]
    public String OwnerId { get => ownerId; set => ownerId = value; }
    [JsonProperty("format")]
    public List<string> Format { get => format; set => format = value; }
    [JsonProperty("scale")]
    public List<string> Scale { get => scale; set => scale = value; }
    [JsonProperty("theme_mode")]
    public List<string> ThemeMode { get => themeMode; set => themeMode = value; }
    /// <summary>
    /// The three lists and the Images dictionary start empty, so they are empty rather than null
    /// when their keys are missing from the JSON; the string fields stay null in that case.
    /// </summary>
    private String id; private String name; private Dictionary<string, string> images = new Dictionary<string, string>(); private String emoteType; private String emoteSetId; private String ownerId; private List<string> format = new List<string>(); private List<string> scale = new List<string>(); private List<string> themeMode = new List<string>();
}
