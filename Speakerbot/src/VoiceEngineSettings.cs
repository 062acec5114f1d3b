/*
 * Holds the credentials and options for several speech engines. Newtonsoft.Json reads and writes
 * them under the camel-case names given in the JsonProperty attributes. Every stored setting
 * except Engines is a property over a private backing field, and each setter hands the assignment
 * to ChangeNotifier.SetField together with the current PropertyChanged delegate and the property's
 * name. The Is...Configured flags are worked out from those fields each time they are read. They
 * are marked JsonIgnore, so they are never written to or read from JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Speaker.Enums;

/// <summary>
/// Implements INotifyPropertyChanged so listeners can subscribe to PropertyChanged, which every
/// property setter below passes to ChangeNotifier.SetField.
/// </summary>
public class VoiceEngineSettings : INotifyPropertyChanged {
  /// <summary>
  /// A public field rather than a notifying property, so adding or removing engines does not go
  /// through SetField. Being a HashSet, the same VoiceType added twice is kept once. The
  /// initializer means it is non-null when the settings are created with new.
  /// </summary>
  [JsonProperty("engines")] public HashSet<VoiceType> Engines = new HashSet<VoiceType>();

  /// <summary>
  /// Each setter passes this delegate as its value at the moment of the assignment, so handlers
  /// added later only see later changes.
  /// </summary>
  public event PropertyChangedEventHandler PropertyChanged;

  /// <summary>
  /// True only when both AWS values are non-null and non-empty. For example, a key id of "abc" with
  /// a null secret gives false. A single space counts as set, because IsNullOrEmpty does not trim.
  /// </summary>
  [JsonIgnore] public bool IsAwsConfigured => !string.IsNullOrEmpty(AwsAccessKeyId) && !string.IsNullOrEmpty(AwsSecretAccessKey);

  /// <summary>
  /// Needs only the one value. The text is checked for presence, not parsed.
  /// </summary>
  [JsonIgnore] public bool IsGoogleConfigured => !string.IsNullOrEmpty(GoogleJsonConfig);

  [JsonIgnore] public bool IsWatsonConfigured => !string.IsNullOrEmpty(WatsonServiceFile);

  /// <summary>
  /// Azure needs both the subscription key and the service region. A key without a region reads as
  /// not configured.
  /// </summary>
  [JsonIgnore] public bool IsAzureConfigured => !string.IsNullOrEmpty(AzureSubscriptionKey) && !string.IsNullOrEmpty(AzureServiceRegion);

  [JsonIgnore] public bool IsAcapelaConfigured => !string.IsNullOrEmpty(AcapelaUsername) && !string.IsNullOrEmpty(AcapelaPassword);

  [JsonIgnore] public bool IsAllaVelConfigured => !string.IsNullOrEmpty(AllaVelUsername) && !string.IsNullOrEmpty(AllaVelPassword);

  /// <summary>
  /// Checks only the client and secret. MideMexMinimumQuality plays no part, so a quality of 0
  /// still leaves this true.
  /// </summary>
  [JsonIgnore] public bool IsMideMexConfigured => !string.IsNullOrEmpty(MideMexClient) && !string.IsNullOrEmpty(MideMexSecret);

  [JsonIgnore] public bool IsTalteNoConfigured => !string.IsNullOrEmpty(TalteNoUserId) && !string.IsNullOrEmpty(TalteNoApiKey);

  /// <summary>
  /// ElevenLabs is configured by a single API key, so an empty string reads as not configured.
  /// </summary>
  [JsonIgnore] public bool IsElevenLabsConfigured => !string.IsNullOrEmpty(ElevenLabsApiKey);

  [JsonProperty("awsAccessKeyId")]
  public string AwsAccessKeyId
  {
    get => _awsAccessKeyId;
    // NoInlining keeps this setter, like every other setter here, from being inlined by the JIT.
    // The call to SetField therefore always runs inside the setter's own frame.
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _awsAccessKeyId, value, PropertyChanged, nameof(AwsAccessKeyId));
  }

  [JsonProperty("awsSecretAccessKey")]
  public string AwsSecretAccessKey
  {
    get => _awsSecretAccessKey;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _awsSecretAccessKey, value, PropertyChanged, nameof(AwsSecretAccessKey));
  }

  [JsonProperty("googleJsonConfig")]
  public string GoogleJsonConfig
  {
    get => _googleJsonConfig;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _googleJsonConfig, value, PropertyChanged, nameof(GoogleJsonConfig));
  }

  [JsonProperty("watsonServiceFile")]
  public string WatsonServiceFile
  {
    get => _watsonServiceFile;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _watsonServiceFile, value, PropertyChanged, nameof(WatsonServiceFile));
  }

  [JsonProperty("azureSubscriptionKey")]
  public string AzureSubscriptionKey
  {
    get => _azureSubscriptionKey;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _azureSubscriptionKey, value, PropertyChanged, nameof(AzureSubscriptionKey));
  }

  [JsonProperty("azureServiceRegion")]
  public string AzureServiceRegion
  {
    get => _azureServiceRegion;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _azureServiceRegion, value, PropertyChanged, nameof(AzureServiceRegion));
  }

  [JsonProperty("acapelaUsername")]
  public string AcapelaUsername
  {
    get => _acapelaUsername;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _acapelaUsername, value, PropertyChanged, nameof(AcapelaUsername));
  }

  [JsonProperty("acapelaPassword")]
  public string AcapelaPassword
  {
    get => _acapelaPassword;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _acapelaPassword, value, PropertyChanged, nameof(AcapelaPassword));
  }

  [JsonProperty("allaVelUsername")]
  public string AllaVelUsername
  {
    get => _allaVelUsername;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _allaVelUsername, value, PropertyChanged, nameof(AllaVelUsername));
  }

  [JsonProperty("allaVelPassword")]
  public string AllaVelPassword
  {
    get => _allaVelPassword;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _allaVelPassword, value, PropertyChanged, nameof(AllaVelPassword));
  }

  [JsonProperty("mideMexClient")]
  public string MideMexClient
  {
    get => _mideMexClient;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _mideMexClient, value, PropertyChanged, nameof(MideMexClient));
  }

  [JsonProperty("mideMexSecret")]
  public string MideMexSecret
  {
    get => _mideMexSecret;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _mideMexSecret, value, PropertyChanged, nameof(MideMexSecret));
  }

  /// <summary>
  /// Starts at 85 from the field initializer. When the JSON has no "mideMexMinimumQuality" key,
  /// Newtonsoft leaves the member untouched, so 85 remains.
  /// </summary>
  [JsonProperty("mideMexMinimumQuality")]
  public int MideMexMinimumQuality
  {
    get => _mideMexMinimumQuality;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _mideMexMinimumQuality, value, PropertyChanged, nameof(MideMexMinimumQuality));
  }

  [JsonProperty("talteNoUserId")]
  public string TalteNoUserId
  {
    get => _talteNoUserId;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _talteNoUserId, value, PropertyChanged, nameof(TalteNoUserId));
  }

  [JsonProperty("talteNoApiKey")]
  public string TalteNoApiKey
  {
    get => _talteNoApiKey;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _talteNoApiKey, value, PropertyChanged, nameof(TalteNoApiKey));
  }

  [JsonProperty("elevenLabsApiKey")]
  public string ElevenLabsApiKey
  {
    get => _elevenLabsApiKey;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _elevenLabsApiKey, value, PropertyChanged, nameof(ElevenLabsApiKey));
  }

  /// <summary>
  /// Nullable, so the absence of a device is null rather than Guid.Empty. A null value is written
  /// to JSON as null.
  /// </summary>
  [JsonProperty("deviceGuid")]
  public Guid? DeviceGuid
  {
    get => _deviceGuid;
    [MethodImpl(MethodImplOptions.NoInlining)]
    set => ChangeNotifier.SetField(this, ref _deviceGuid, value, PropertyChanged, nameof(DeviceGuid));
  }

  /// <summary>
  /// Backing stores written through the matching property setters, which pass them by ref to
  /// SetField. They start as null, so every IsNullOrEmpty check above reads them as unset until a
  /// value is assigned.
  /// </summary>
  private string                            _awsAccessKeyId;
  private string                            _awsSecretAccessKey;
  private string                            _googleJsonConfig;
  private string                            _watsonServiceFile;
  private string                            _azureSubscriptionKey;
  private string                            _azureServiceRegion;
  private string                            _acapelaUsername;
  private string                            _acapelaPassword;
  private string                            _allaVelUsername;
  private string                            _allaVelPassword;
  private string                            _mideMexClient;
  private string                            _mideMexSecret;
  private string                            _talteNoUserId;
  private string                            _talteNoApiKey;
  private string                            _elevenLabsApiKey;
  private Guid?                             _deviceGuid;
  /// <summary>
  /// Default used when nothing assigns or deserializes a value, as traced at MideMexMinimumQuality.
  /// </summary>
  private                            int    _mideMexMinimumQuality = 85;

}
