/// <summary>
/// Holds a credentials file path; no prompt, filter or requirement is set.
/// </summary>
public class ServiceKeyFileSettings : CredentialsBase
{
	[FileSetting(Name = "credentialsFile", Label = "Credentials File")]
	[Newtonsoft.Json.JsonProperty("credentialsFile")]
	public string CredentialsFile { get; set; }
}
