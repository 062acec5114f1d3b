/*
 * Holds credentials and settings for several cloud voice providers, read from and written to JSON
 * by Newtonsoft under the keys named in each JsonProperty attribute. Each settable property keeps
 * its value in a private backing field. Writes go through
 * ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS along with the PropertyChanged event and the
 * property's own name. The Is...Configured properties read those same fields on every call and are
 * left out of JSON, so they track the current values. Engines is a plain field and bypasses that
 * setter path.
 */
using Newtonsoft.Json;
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class TtsProviderSettings : INotifyPropertyChanged
{
    #region Cloud Voices
    /// <summary>
    /// Keys are stored exactly as given, with no trimming or checks here, so a whitespace-only
    /// value still counts as configured later.
    /// </summary>
    [JsonProperty("awsAccessKeyId")]
    public string AwsAccessKeyId
    {
        get => _awsAccessKeyId;
        // Every setter has this shape: the backing field goes by ref, and nameof keeps the
        // reported name in step if the property is renamed.
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _awsAccessKeyId, value, PropertyChanged, nameof(AwsAccessKeyId));
    }

    [JsonProperty("awsSecretAccessKey")]
    public string AwsSecretAccessKey
    {
        get => _awsSecretAccessKey;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _awsSecretAccessKey, value, PropertyChanged, nameof(AwsSecretAccessKey));
    }

    /// <summary>
    /// IsGoogleConfigured depends on this one string alone, whereas the AWS, Azure and
    /// username/password providers need two fields set.
    /// </summary>
    [JsonProperty("googleJsonConfig")]
    public string GoogleJsonConfig
    {
        get => _googleJsonConfig;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _googleJsonConfig, value, PropertyChanged, nameof(GoogleJsonConfig));
    }

    [JsonProperty("watsonServiceFile")]
    public string WatsonServiceFile
    {
        get => _watsonServiceFile;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _watsonServiceFile, value, PropertyChanged, nameof(WatsonServiceFile));
    }

    [JsonProperty("azureSubscriptionKey")]
    public string AzureSubscriptionKey
    {
        get => _azureSubscriptionKey;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _azureSubscriptionKey, value, PropertyChanged, nameof(AzureSubscriptionKey));
    }

    [JsonProperty("azureServiceRegion")]
    public string AzureServiceRegion
    {
        get => _azureServiceRegion;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _azureServiceRegion, value, PropertyChanged, nameof(AzureServiceRegion));
    }

    [JsonProperty("acapelaUsername")]
    public string AcapelaUsername
    {
        get => _acapelaUsername;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _acapelaUsername, value, PropertyChanged, nameof(AcapelaUsername));
    }

    [JsonProperty("acapelaPassword")]
    public string AcapelaPassword
    {
        get => _acapelaPassword;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _acapelaPassword, value, PropertyChanged, nameof(AcapelaPassword));
    }

    [JsonProperty("allaVelUsername")]
    public string AllaVelUsername
    {
        get => _allaVelUsername;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _allaVelUsername, value, PropertyChanged, nameof(AllaVelUsername));
    }

    [JsonProperty("allaVelPassword")]
    public string AllaVelPassword
    {
        get => _allaVelPassword;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _allaVelPassword, value, PropertyChanged, nameof(AllaVelPassword));
    }

    [JsonProperty("mideMexClient")]
    public string MideMexClient
    {
        get => _mideMexClient;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _mideMexClient, value, PropertyChanged, nameof(MideMexClient));
    }

    [JsonProperty("mideMexSecret")]
    public string MideMexSecret
    {
        get => _mideMexSecret;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _mideMexSecret, value, PropertyChanged, nameof(MideMexSecret));
    }

    /// <summary>
    /// Unlike the string settings, this is an int with no Is...Configured check; it starts at 85
    /// from its field initializer, and no range is enforced on assignment.
    /// </summary>
    [JsonProperty("mideMexMinimumQuality")]
    public int MideMexMinimumQuality
    {
        get => _mideMexMinimumQuality;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<int>(this, ref _mideMexMinimumQuality, value, PropertyChanged, nameof(MideMexMinimumQuality));
    }

    [JsonProperty("talteNoUserId")]
    public string TalteNoUserId
    {
        get => _talteNoUserId;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _talteNoUserId, value, PropertyChanged, nameof(TalteNoUserId));
    }

    [JsonProperty("talteNoApiKey")]
    public string TalteNoApiKey
    {
        get => _talteNoApiKey;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<string>(this, ref _talteNoApiKey, value, PropertyChanged, nameof(TalteNoApiKey));
    }
    #endregion

    #region Configuration
    /// <summary>
    /// Null until assigned; an absent key or a JSON null leaves it null, while a Guid string
    /// deserializes into the value.
    /// </summary>
    [JsonProperty("deviceGuid")]
    public Guid? DeviceGuid
    {
        get => _deviceGuid;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => ChangeNotifier._1IdpjdLpAWjdpN9B6Kqo4S2p8RS<Guid?>(this, ref _deviceGuid, value, PropertyChanged, nameof(DeviceGuid));
    }

    /// <summary>
    /// A public field rather than a property, so adding or removing engines runs no setter and
    /// passes nothing to ChangeNotifier. Newtonsoft fills the pre-created set, and repeated
    /// VoiceType values in JSON collapse to one entry.
    /// </summary>
    [JsonProperty("engines")]
    public HashSet<VoiceType> Engines = new HashSet<VoiceType>();
    /// <summary>
    /// The value 85 applies to new instances and stays after deserialization when the
    /// mideMexMinimumQuality key is missing, because Newtonsoft sets only the members it finds.
    /// </summary>
    private int _mideMexMinimumQuality = 85;
    #endregion

    #region Computed Properties
    /// <summary>
    /// Each two-field check needs both values non-empty; for example, with AwsAccessKeyId set and
    /// AwsSecretAccessKey null or "", the result is false. JsonIgnore keeps these derived flags out
    /// of the saved settings.
    /// </summary>
    [JsonIgnore]
    public bool IsAwsConfigured => !String.IsNullOrEmpty(AwsAccessKeyId) && !String.IsNullOrEmpty(AwsSecretAccessKey);

    [JsonIgnore]
    public bool IsGoogleConfigured => !String.IsNullOrEmpty(GoogleJsonConfig);

    [JsonIgnore]
    public bool IsWatsonConfigured => !String.IsNullOrEmpty(WatsonServiceFile);

    [JsonIgnore]
    public bool IsAzureConfigured => !String.IsNullOrEmpty(AzureSubscriptionKey) && !String.IsNullOrEmpty(AzureServiceRegion);

    [JsonIgnore]
    public bool IsAcapelaConfigured => !String.IsNullOrEmpty(AcapelaUsername) && !String.IsNullOrEmpty(AcapelaPassword);

    [JsonIgnore]
    public bool IsAllaVelConfigured => !String.IsNullOrEmpty(AllaVelUsername) && !String.IsNullOrEmpty(AllaVelPassword);

    [JsonIgnore]
    public bool IsMideMexConfigured => !String.IsNullOrEmpty(MideMexClient) && !String.IsNullOrEmpty(MideMexSecret);

    /// <summary>
    /// The same two-field rule applies here; changing either TalteNo value changes this result on
    /// the next read, with no cached state to reset.
    /// </summary>
    [JsonIgnore]
    public bool IsTalteNoConfigured => !String.IsNullOrEmpty(TalteNoUserId) && !String.IsNullOrEmpty(TalteNoApiKey);
    #endregion

    #region INotifyPropertyChanged
    /// <summary>
    /// This class never raises the event directly; each setter hands its current delegate to
    /// ChangeNotifier together with the property name.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The backing fields start null, and assigning them directly skips the ChangeNotifier call in
    /// the matching setter.
    /// </summary>
    private string _awsAccessKeyId;
    private string _awsSecretAccessKey;
    private string _googleJsonConfig;
    private string _watsonServiceFile;
    private string _azureSubscriptionKey;
    private string _azureServiceRegion;
    private string _acapelaUsername;
    private string _acapelaPassword;
    private string _allaVelUsername;
    private string _allaVelPassword;
    private string _mideMexClient;
    private string _mideMexSecret;
    private string _talteNoUserId;
    private string _talteNoApiKey;
    private Guid? _deviceGuid;
    #endregion
}
