/*
 * An enable flag from SettingsBase plus an integer cost.
 */
using Newtonsoft.Json;

public class PricedFeature : SettingsBase
{
    [JsonProperty("cost")]
    public int Cost { get; set; }
}
