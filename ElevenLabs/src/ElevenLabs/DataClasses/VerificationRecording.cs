/*
 * Describes the audio recording nested in a VerificationAttempt, with its identifier, type, size,
 * upload time and transcription, each mapped to a JSON key by name.
 */
using Newtonsoft.Json;

public class VerificationRecording {
    private string _recordingId;
    private string _mimeType;
    private long _sizeBytes;
    private long _uploadDateUnix;
    private string _transcription;

    [JsonProperty("recording_id")]
    public string RecordingId {
        get { return _recordingId; }
        set { _recordingId = value; }
    }

    [JsonProperty("mime_type")]
    public string MimeType {
        get { return _mimeType; }
        set { _mimeType = value; }
    }

    [JsonProperty("size_bytes")]
    public long SizeBytes {
        get { return _sizeBytes; }
        set { _sizeBytes = value; }
    }

    /// <summary>
    /// An unconverted Unix value.
    /// </summary>
    [JsonProperty("upload_date_unix")]
    public long UploadDateUnix {
        get { return _uploadDateUnix; }
        set { _uploadDateUnix = value; }
    }

    /// <summary>
    /// Null when the JSON omits it, so readers should check before using the text.
    /// </summary>
    [JsonProperty("transcription")]
    public string Transcription {
        get { return _transcription; }
        set { _transcription = value; }
    }
}
