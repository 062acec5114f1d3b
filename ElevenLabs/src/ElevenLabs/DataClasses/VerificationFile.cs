/*
 * Describes one uploaded file listed under a manual verification, bound field by field to
 * snake_case JSON keys through Newtonsoft attributes.
 */
using Newtonsoft.Json;

public class VerificationFile {
    private string _fileId;
    private string _fileName;
    private string _mimeType;
    private long _sizeBytes;
    private long _uploadDateUnix;

    [JsonProperty("file_id")]
    public string FileId {
        get { return _fileId; }
        set { _fileId = value; }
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

    /// <summary>
    /// A missing key leaves this at zero, which cannot be told apart from an empty file.
    /// </summary>
    [JsonProperty("size_bytes")]
    public long SizeBytes {
        get { return _sizeBytes; }
        set { _sizeBytes = value; }
    }

    /// <summary>
    /// A raw Unix value with no conversion.
    /// </summary>
    [JsonProperty("upload_date_unix")]
    public long UploadDateUnix {
        get { return _uploadDateUnix; }
        set { _uploadDateUnix = value; }
    }
}
