/// <summary>
/// Holds a user ID paired with an API key. Both are required and serialize under camelCase JSON
/// names.
/// </summary>
public class UserApiKeyCredentials : CredentialsBase
{
	[BooleanSetting(Name = "userId", Label = "User ID", Required = true)]
	[Newtonsoft.Json.JsonProperty("userId")]
	public string UserId { get; set; }

	[BooleanSetting(Name = "apiKey", Label = "API Key", Required = true)]
	[Newtonsoft.Json.JsonProperty("apiKey")]
	public string ApiKey { get; set; }
}
