/// <summary>
/// Holds an AWS access key pair; both values are required settings and serialize under camelCase
/// JSON names.
/// </summary>
public class AwsCredentials : CredentialsBase
{
	[BooleanSetting(Name = "accessKeyId", Label = "Access Key Id", Required = true)]
	[Newtonsoft.Json.JsonProperty("accessKeyId")]
	public string AccessKeyId { get; set; }

	[BooleanSetting(Name = "secretAccessKey", Label = "Secret Access Key", Required = true)]
	[Newtonsoft.Json.JsonProperty("secretAccessKey")]
	public string SecretAccessKey { get; set; }
}
