/*
 * Pairs a message timestamp with the prediction carried under the JSON key "event".
 */
using Newtonsoft.Json;
using System;

public class PredictionEventData
{
    [JsonProperty("timeStamp")]
    public DateTime TimeStamp { get; set; }

    [JsonProperty("event")]
    public Prediction Prediction { get; set; }

}
