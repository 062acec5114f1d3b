/*
 * Gathers the fine-tuning status returned for a voice into one object, nesting VerificationAttempt
 * entries and a ManualVerification record alongside flags, a state string and lists of
 * identifiers. Newtonsoft fills each property from the JSON key named in its attribute, so keys
 * absent from the payload leave lists and nested objects null and flags false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class VoiceFineTuneStatus {
    private string _language;
    private bool _isAllowedToFineTune;
    private bool _fineTuningRequested;
    private string _fineTuningState;
    private List<VerificationAttempt> _verificationAttempts;
    private List<string> _verificationFailures;
    private long _verificationAttemptsCount;
    private List<string> _sliceIds;
    private ManualVerification _manualVerification;
    private bool _manualVerificationRequested;

    [JsonProperty("language")]
    public string Language {
        get { return _language; }
        set { _language = value; }
    }

    [JsonProperty("is_allowed_to_fine_tune")]
    public bool IsAllowedToFineTune {
        get { return _isAllowedToFineTune; }
        set { _isAllowedToFineTune = value; }
    }

    [JsonProperty("fine_tuning_requested")]
    public bool FineTuningRequested {
        get { return _fineTuningRequested; }
        set { _fineTuningRequested = value; }
    }

    /// <summary>
    /// The key has no underscore between fine and tuning, unlike the others, and changing it to
    /// match the property name would stop this value from binding.
    /// </summary>
    [JsonProperty("finetuning_state")]
    public string FineTuningState {
        get { return _fineTuningState; }
        set { _fineTuningState = value; }
    }

    [JsonProperty("verification_attempts")]
    public List<VerificationAttempt> VerificationAttempts {
        get { return _verificationAttempts; }
        set { _verificationAttempts = value; }
    }

    [JsonProperty("verification_failures")]
    public List<string> VerificationFailures {
        get { return _verificationFailures; }
        set { _verificationFailures = value; }
    }

    /// <summary>
    /// This is set independently of the VerificationAttempts list, and no code here keeps the count
    /// and the list's length in agreement.
    /// </summary>
    [JsonProperty("verification_attempts_count")]
    public long VerificationAttemptsCount {
        get { return _verificationAttemptsCount; }
        set { _verificationAttemptsCount = value; }
    }

    [JsonProperty("slice_ids")]
    public List<string> SliceIds {
        get { return _sliceIds; }
        set { _sliceIds = value; }
    }

    [JsonProperty("manual_verification")]
    public ManualVerification ManualVerification {
        get { return _manualVerification; }
        set { _manualVerification = value; }
    }

    /// <summary>
    /// Separate from the ManualVerification object, so one can be set without the other.
    /// </summary>
    [JsonProperty("manual_verification_requested")]
    public bool ManualVerificationRequested {
        get { return _manualVerificationRequested; }
        set { _manualVerificationRequested = value; }
    }
}
