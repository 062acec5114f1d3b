/// <summary>
/// Holds a subscription key and a service region. Only the key is marked required, so the region
/// may be left empty.
/// </summary>
public class SubscriptionKeyCredentials : CredentialsBase
{
	[BooleanSetting(Name = "subscriptionKey", Label = "Subscription Key", Required = true)]
	[Newtonsoft.Json.JsonProperty("subscriptionKey")]
	public string SubscriptionKey { get; set; }

	[BooleanSetting(Name = "serviceRegion", Label = "Service Region")]
	[Newtonsoft.Json.JsonProperty("serviceRegion")]
	public string ServiceRegion { get; set; }
}
