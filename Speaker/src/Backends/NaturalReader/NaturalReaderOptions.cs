/*
 * Holds an overlay URL, serialized as overlayUrl and marked as a required field.
 */
using Newtonsoft.Json;

public class
	OverlaySettings : SettingsBase
{
	private string _overlayUrl;

	[JsonProperty( "overlayUrl" )]
	[RequiredField( Name = "overlayUrl", DisplayName = "Overlay URL", Required = true )]
	public string OverlayUrl
	{
		get
		{
			return _overlayUrl;
		}
		set
		{
			_overlayUrl = value;
		}
	}
}
