/*
 * Carries one verification attempt as read from JSON: the spoken text, when it happened, whether
 * it was accepted, two scores and a nested VerificationRecording.
 */
using Newtonsoft.Json;

public class VerificationAttempt {
    private string _text;
    private long _dateUnix;
    private bool _accepted;
    private long _similarity;
    private long _levenshteinDistance;
    private VerificationRecording _recording;

    [JsonProperty("text")]
    public string Text {
        get { return _text; }
        set { _text = value; }
    }

    /// <summary>
    /// Kept as a raw long, with no conversion to a date type here.
    /// </summary>
    [JsonProperty("date_unix")]
    public long DateUnix {
        get { return _dateUnix; }
        set { _dateUnix = value; }
    }

    [JsonProperty("accepted")]
    public bool Accepted {
        get { return _accepted; }
        set { _accepted = value; }
    }

    [JsonProperty("similarity")]
    public long Similarity {
        get { return _similarity; }
        set { _similarity = value; }
    }

    /// <summary>
    /// Stored as supplied, since the class does not compare texts itself.
    /// </summary>
    [JsonProperty("levenshtein_distance")]
    public long LevenshteinDistance {
        get { return _levenshteinDistance; }
        set { _levenshteinDistance = value; }
    }

    /// <summary>
    /// Null when the JSON omits this key.
    /// </summary>
    [JsonProperty("recording")]
    public VerificationRecording Recording {
        get { return _recording; }
        set { _recording = value; }
    }
}
