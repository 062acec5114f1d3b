/*
 * Pairs two string-to-string dictionaries read from the JSON keys "animated" and "static"; both
 * start empty, so a missing key leaves an empty dictionary rather than null.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

[Serializable]
public class EmoteImageSet
{
    [JsonProperty("animated")]
    public Dictionary<string, string> AnimatedImages { get => animatedImages; set => animatedImages = value; }
    [JsonProperty("static")]
    public Dictionary<string, string> StaticImages { get => staticImages; set => staticImages = value; }
    private Dictionary<string, string> animatedImages = new Dictionary<string, string>(); private Dictionary<string, string> staticImages = new Dictionary<string, string>();
}
