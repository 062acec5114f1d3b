/*
 * Holds an e-mail address and password as a settings object, serialized under the names email and
 * password. Both are marked as required config fields.
 */
using Newtonsoft.Json;

public class
	EmailCredentials : SettingsBase
{
	private string _email;
	private string _password;

	[RequiredField( Name = "email", DisplayName = "E-Mail", Required = true )]
	[JsonProperty( "email" )]
	public string Email
	{
		get
		{
			return _email;
		}
		set
		{
			_email = value;
		}
	}

	[RequiredField( Name = "password", DisplayName = "Password", Required = true )]
	[JsonProperty( "password" )]
	public string Password
	{
		get
		{
			return _password;
		}
		set
		{
			_password = value;
		}
	}
}
