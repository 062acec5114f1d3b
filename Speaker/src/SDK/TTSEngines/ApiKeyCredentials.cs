/// <summary>
/// Holds a single required API key, serialized as "apiKey".
/// </summary>
public class ApiKeyCredentials : CredentialsBase
{
	[BooleanSetting(Name = "apiKey", Label = "API Key", Required = true)]
	[Newtonsoft.Json.JsonProperty("apiKey")]
	public string ApiKey { get; set; }
}
