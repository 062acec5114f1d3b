/*
 * Holds a credentials file path as a file field with no placeholder or filter. Validation passes
 * only if a file exists at that path.
 */
using Newtonsoft.Json;

public class
	ServiceKeyFileSettings : SettingsBase
{
	private string _credentialsFile;

	[FileField( Name = "credentialsFile", DisplayName = "Credentials File" )]
	[JsonProperty( "credentialsFile" )]
	public string CredentialsFile
	{
		get
		{
			return _credentialsFile;
		}
		set
		{
			_credentialsFile = value;
		}
	}

	[System.Runtime.CompilerServices.
		MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.
			NoInlining )]
	public override bool Validate( out string error )
	{
		// A null, empty or missing path makes File.Exists return false, and the error becomes
		// "File not found".
		var result = System.IO.File.Exists( _credentialsFile );

		error = result ? string.Empty : "File not found";

		return result;
	}
}
