/*
 * Holds the access key id and secret access key as a settings object. The JSON names map both to
 * and from stored settings. RequiredField marks both as required config fields, and validation
 * falls back to the base, which accepts any values.
 */
using Newtonsoft.Json;

public class
	AwsCredentials : SettingsBase
{
	private string _accessKeyId;
	private string _secretAccessKey;

	[RequiredField( Name = "accessKeyId", DisplayName = "Access Key Id", Required = true )]
	[JsonProperty( "accessKeyId" )]
	public string AccessKeyId
	{
		get
		{
			return _accessKeyId;
		}
		set
		{
			_accessKeyId = value;
		}
	}

	[RequiredField( Name = "secretAccessKey", DisplayName = "Secret Access Key", Required = true )]
	[JsonProperty( "secretAccessKey" )]
	public string SecretAccessKey
	{
		get
		{
			return _secretAccessKey;
		}
		set
		{
			_secretAccessKey = value;
		}
	}
}
