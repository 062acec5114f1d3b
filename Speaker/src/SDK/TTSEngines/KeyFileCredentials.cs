/// <summary>
/// Holds the path to a credentials file. The file picker prompts for a service key and shows only
/// .json files.
/// </summary>
public class KeyFileCredentials : CredentialsBase
{
	[FileSetting(Name = "credentialsFile", Label = "Credentials File", FilePrompt = "Choose your Service Key file", FileFilter = "JSON File (*.json)|*.json")]
	[Newtonsoft.Json.JsonProperty("credentialsFile")]
	public string CredentialsFile { get; set; }
}
