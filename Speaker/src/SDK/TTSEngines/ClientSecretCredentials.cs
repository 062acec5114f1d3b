/// <summary>
/// Holds a client ID and secret key. Both are required settings and are read from JSON as
/// "clientId" and "secretKey".
/// </summary>
public class ClientSecretCredentials : CredentialsBase
{
	[BooleanSetting(Name = "clientId", Label = "Client ID", Required = true)]
	[Newtonsoft.Json.JsonProperty("clientId")]
	public string ClientId { get; set; }

	[BooleanSetting(Name = "secretKey", Label = "Secret Key", Required = true)]
	[Newtonsoft.Json.JsonProperty("secretKey")]
	public string SecretKey { get; set; }
}
