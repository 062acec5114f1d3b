/*
 * Holds a subscription key and a service region as settings. Only the key carries Required = true.
 * Both still appear in GetAttributedFields.
 */
using Newtonsoft.Json;

public class
	AzureSpeechCredentials : SettingsBase
{
	private string _subsriptionKey;
	private string _serviceRegion;

	[RequiredField( Name = "subscriptionKey", DisplayName = "Subscription Key", Required = true )]
	[JsonProperty("subscriptionKey")]
	public string SubscriptionKey
	{
		get
		{
			return _subsriptionKey;
		}
		set
		{
			_subsriptionKey = value;
		}
	}

	/// <summary>
	/// Required stays at its default false here, yet GetAttributedFields still lists this field,
	/// because it matches on the attribute type alone.
	/// </summary>
	[RequiredField( Name = "serviceRegion", DisplayName = "Service Region" ) ]
	[JsonProperty( "serviceRegion" )]
	public string ServiceRegion
	{
		get
		{
			return _serviceRegion;
		}
		set
		{
			_serviceRegion = value;
		}
	}
}
