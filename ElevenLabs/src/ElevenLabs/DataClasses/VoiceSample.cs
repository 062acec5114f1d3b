/*
 * Describes one stored voice sample file, with its identifier, name, type, size and a hash string,
 * each bound to a snake_case JSON key through Newtonsoft attributes.
 */
using Newtonsoft.Json;

public class VoiceSample {
    private string _sampleId;
    private string _fileName;
    private string _mimeType;
    private long _sizeBytes;
    private string _hash;

    [JsonProperty("sample_id")]
    public string SampleId {
        get { return _sampleId; }
        set { _sampleId = value; }
    }

    [JsonProperty("file_name")]
    public string FileName {
        get { return _fileName; }
        set { _fileName = value; }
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
    /// Kept as the opaque string received, with no hashing or checking done in this class.
    /// </summary>
    [JsonProperty("hash")]
    public string Hash {
        get { return _hash; }
        set { _hash = value; }
    }
}
