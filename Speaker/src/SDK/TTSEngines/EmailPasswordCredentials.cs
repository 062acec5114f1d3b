/*
 * Holds an e-mail address and password. The JSON names and setting attributes are the same as in
 * EmailLoginCredentials.
 */
using Newtonsoft.Json;

public class EmailPasswordCredentials : CredentialsBase
{
	[BooleanSetting(Name = "email", Label = "E-Mail", Required = true)]
	[JsonProperty("email")]
	public string Email { get; set; }

	[BooleanSetting(Name = "password", Label = "Password", Required = true)]
	[JsonProperty("password")]
	public string Password { get; set; }
}
