/*
 * Maps a room id to its list of GuestSlot entries; Guests stays null until it is set or
 * deserialized.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

[Serializable]
public class GuestRoom
{
    [JsonProperty("id")]
    public String Id { get; set; }
    [JsonProperty("guests")]
    public List<GuestSlot> Guests { get => guests; set => guests = value; }
    private List<GuestSlot> guests;
}
