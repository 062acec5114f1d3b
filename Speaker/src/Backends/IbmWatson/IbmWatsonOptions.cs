/*
 * Holds a single API key, serialized as apiKey and marked required.
 */
using Newtonsoft.Json;

public class
	ApiKeyCredentials : SettingsBase
{
	private string _apiKey;

	[RequiredField( Name = "apiKey", DisplayName = "API Key", Required = true )]
	[JsonProperty( "apiKey" )]
	public string ApiKey { get => _apiKey; set => _apiKey = value; }
}
