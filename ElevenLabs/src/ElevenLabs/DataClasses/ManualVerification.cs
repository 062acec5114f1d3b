/*
 * Maps a manual verification JSON object to properties by the names in each JsonProperty
 * attribute, and nests a list of VerificationFile entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class ManualVerification {
    private string _extraText;
    private long _requestTimeUnix;
    private List<VerificationFile> _files;

    [JsonProperty("extra_text")]
    public string ExtraText {
        get { return _extraText; }
        set { _extraText = value; }
    }

    [JsonProperty("request_time_unix")]
    public long RequestTimeUnix {
        get { return _requestTimeUnix; }
        set { _requestTimeUnix = value; }
    }

    /// <summary>
    /// Nothing initializes this list, so it stays null until it is set or deserialized.
    /// </summary>
    [JsonProperty("files")]
    public List<VerificationFile> Files {
        get { return _files; }
        set { _files = value; }
    }
}
