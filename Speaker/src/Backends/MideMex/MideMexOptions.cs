/*
 * Holds a client id and secret key as required settings, serialized as clientId and secretKey. The
 * client id is kept in the _apiKey field.
 */
using Newtonsoft.Json;

public class
	ClientSecretCredentials : SettingsBase
{
	private string _apiKey;
	private string _secretKey;

	[JsonProperty( "clientId" )]
	[RequiredField( Name = "clientId", DisplayName = "Client ID", Required = true )]
	public string ClientId
	{
		get
		{
			return _apiKey;
		}
		set
		{
			_apiKey = value;
		}
	}

	[JsonProperty( "secretKey" )]
	[RequiredField( Name = "secretKey", DisplayName = "Secret Key", Required = true )]
	public string SecretKey
	{
		get
		{
			return _secretKey;
		}
		set
		{
			_secretKey = value;
		}
	}
}
