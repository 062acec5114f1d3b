/*
 * Wraps a text-to-speech web API behind one HttpClient whose base address and API-key header are
 * set once in the constructor. GetVoiceConfigsAsync fetches a list of entries, the available
 * voices and default settings, then crosses entries with voices into VoiceConfig objects.
 * TextToSpeechAsync takes one of those configs, posts a JSON body built from it and buffers the
 * returned audio. The default settings are stored in a field during GetVoiceConfigsAsync and fill
 * any setting an entry leaves null.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Serilog;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

public partial class ElevenLabsClient {
    private readonly string _apiKey;
    private const string BaseUrl = "https://api.elevenlabs.io/v1/";
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Overwritten on each GetVoiceConfigsAsync call and read only there, as the fallback for unset
    /// voice settings.
    /// </summary>
    private VoiceSettings _defaultSettings;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ElevenLabsClient(string apiKey) {
        _apiKey = apiKey;
        _httpClient = new HttpClient();
        _httpClient.BaseAddress = new Uri(Module.s<string>(-174291203));
        _httpClient.DefaultRequestHeaders.Add(Module.q<string>(396279890), apiKey);
        // The two-minute limit applies to every request sent through this client.
        _httpClient.Timeout = TimeSpan.FromMinutes(2);
    }

    ~ElevenLabsClient() 
    {
        DisposeManaged();
    }

    /// <summary>
    /// After this the shared HttpClient is disposed, so no method of this instance can send
    /// requests.
    /// </summary>
    public void DisposeManaged() 
    {
        _httpClient?.Dispose();
    }

    public async Task<MemoryStream> TextToSpeechAsync(VoiceConfig request, string text) 
    {
        try 
        {
            // The body carries the text and one identifier from the config, with the four settings
            // in a nested object.
            var body = new JObject();
            body[Module.s<string>(138792286)] = text;
            body[Module.r<string>(1333257752)] = request._3NRUEjYBF1glQsL3lCJNTCG9Cuh;
            var settings = new JObject();
            settings[Module.p<string>(-16934329)] = request._uLI3bT3ll1laV1xP9G1gSU4YjA8;
            settings[Module.q<string>(-1661151999)] = request._yuPgeGEOzW3tdqG592v6cbXk5xi;
            settings[Module.q<string>(-1019639106)] = request._Zd2Y8xVMF5AAIVnYb3eHo4MeXyg;
            settings[Module.r<string>(1151530429)] = request._P0gOADRFGl5ldMQjJVes3AFDXWC;
            // The nested object is attached only if it holds any properties.
            if (settings.HasValues) body[Module.r<string>(1845326779)] = settings;
            // The stopwatch times only the send call, not the body download below.
            var g = new Stopwatch();
            g.Start();
            // The request path puts the config's other identifier between two fixed segments.
            string url = Module.q<string>(-941389924) + request._jJOVGj9TZJ2URq6hDKmYxXXTMke + Module.s<string>(912805365);
            var h = await HttpClientExtensions.SendJsonWithHeadersAsync(_httpClient, url, body, null, Module.p<string>(338906478));
            g.Stop();
            Log.Verbose(string.Format(Module.o<string>(-1598439154), g.Elapsed.TotalMilliseconds));
            // A null response is logged and returns null, while a non-success status returns null
            // below without logging.
            if (h == null) 
            {
                Log.Error(Module.o<string>(1182970058));
                return null;
            }
            if (h.IsSuccessStatusCode) 
            {
                // The body is copied in 16 KB chunks into a stream the caller owns. Its position
                // is left at the end, so the caller must rewind it before reading.
                MemoryStream i = new MemoryStream();
                using (var j = await h.Content.ReadAsStreamAsync()) 
                {
                    byte[] k = new byte[16384];
                    int l;
                    while ((l = await j.ReadAsync(k, 0, k.Length)) > 0) 
                    {
                        i.Write(k, 0, l);
                    }
                }
                return i;
            }
            return null;
        } 
        catch (Exception w) 
        {
            Log.Error(w, Module.o<string>(-1710124134));
            // Any failure, including timeouts, is rethrown as HttpStatusException carrying only
            // the message. The original exception is logged but not attached.
            throw new HttpStatusException(w.Message);
        }
    }

    /// <summary>
    /// Returns null on a null response, a non-success status or any exception, so callers must
    /// check for null.
    /// </summary>
    public async Task<VoiceSettings> GetDefaultVoiceSettingsAsync() 
    {
        try 
        {
            string url = Module.s<string>(-1649016868);
            var response = await HttpClientExtensions.SendWithHeadersAsync(_httpClient, url, null, Module.r<string>(-566403975)).ConfigureAwait(false);
            if (response != null && response.IsSuccessStatusCode) 
            {
                return ((JObject)await HttpResponseJsonExtensions._fifpV2AUD8g9KbHmlx5ic8lFWzH(response).ConfigureAwait(false)).ToObject<VoiceSettings>();
            }
        } 
        catch (Exception e) 
        {
            Log.Error(e, Module.p<string>(192040641));
        }
        return null;
    }

    public async Task<List<VoiceConfig>> GetVoiceConfigsAsync() 
    {
        string url = Module.s<string>(-1778226567);
        var configs = new List<VoiceConfig>();
        try 
        {
            var response = await HttpClientExtensions.SendWithHeadersAsync(_httpClient, url, null, Module.o<string>(342427281));
            if (response != null) 
            {
                // Unlike TextToSpeechAsync, a non-success status throws with the response body
                // here. A null response yields an empty list.
                if (!response.IsSuccessStatusCode) 
                {
                    string content = await response.Content.ReadAsStringAsync();
                    throw new HttpStatusException(response.StatusCode, content);
                }
                var m = (await HttpResponseJsonExtensions._fifpV2AUD8g9KbHmlx5ic8lFWzH(response)).ToObject<VoiceListResponse>();
                // Voices and defaults are fetched only after the list parses. The defaults land in
                // the field the fallbacks below read.
                var voices = await GetVoicesAsync().ConfigureAwait(false);
                _defaultSettings = await GetDefaultVoiceSettingsAsync().ConfigureAwait(false);
                // Duplicate voice identifiers make ToDictionary throw, and the catch below turns
                // that into HttpStatusException.
                var r = voices.ToDictionary(v => v._d8fxUkPDKsrueNukixvUR6hgB1j, v => v);
                foreach (var o in m.Voices) 
                {
                    var s = new List<Voice>();
                    // Only an entry's first listed identifier is looked up. If it is absent or
                    // unknown, the entry is paired with every voice, so with three voices and no
                    // match one entry yields three configs.
                    if (o._TucQbI3frhXpziOPKz3wI7RDIAs.Count > 0) 
                    {
                        string p = o._TucQbI3frhXpziOPKz3wI7RDIAs[0];
                        Voice n;
                        r.TryGetValue(p, out n);
                        if (n != null) s.Add(n);
                    }
                    if (s.Count == 0) s.AddRange(voices);
                    foreach (var t in s) 
                    {
                        // The name joins the entry name, two fixed strings and the voice name with
                        // its first seven characters dropped and the rest trimmed. For example,
                        // "abcdefg Hij" gives "Hij". A voice name shorter than seven characters
                        // throws and fails the whole call. Each setting takes the entry's value,
                        // or the stored default when the entry's settings object or that value is
                        // null.
                        VoiceConfig u = new VoiceConfig() 
                        {
                            _jJOVGj9TZJ2URq6hDKmYxXXTMke = o._xFzAOiDdudbyU90Ug0lBU30w9Z1,
                            _3NRUEjYBF1glQsL3lCJNTCG9Cuh = t._d8fxUkPDKsrueNukixvUR6hgB1j,
                            Name = o.Name + Module.o<string>(364764277) + t.Name.Substring(7).Trim() + Module.s<string>(-764430492),
                            _jctdMxhXncr0fbXeLAjBcSQkIOX = o._GPY8sJynNsJwItFuXWWCFTI5syG,
                            _u8OuPzg75aP7e178TKYgSaIYW5e = o._VQuJPV3yuAKS2OuhaANp7SKypVH,
                            _uLI3bT3ll1laV1xP9G1gSU4YjA8 = o._IYILoGMnjomlJLJI0rwYm4iG4hH?._fzhQuDauAI21xozogj7vXSniC6G ?? _defaultSettings._fzhQuDauAI21xozogj7vXSniC6G,
                            _yuPgeGEOzW3tdqG592v6cbXk5xi = o._IYILoGMnjomlJLJI0rwYm4iG4hH?._8QiD49wA3NegX87j4nLZNvvrmhM ?? _defaultSettings._8QiD49wA3NegX87j4nLZNvvrmhM,
                            _Zd2Y8xVMF5AAIVnYb3eHo4MeXyg = o._IYILoGMnjomlJLJI0rwYm4iG4hH?._k7MYLO3501D6SaOiawLbxAK0RNF ?? _defaultSettings._k7MYLO3501D6SaOiawLbxAK0RNF,
                            _P0gOADRFGl5ldMQjJVes3AFDXWC = o._IYILoGMnjomlJLJI0rwYm4iG4hH?._4RMg128zhAZoSmuL0UDKaI6mimg ?? _defaultSettings._4RMg128zhAZoSmuL0UDKaI6mimg
                        };
                        // Up to three non-empty strings from the entry's nested object are
                        // appended in a fixed order. Empty or null ones are skipped.
                        if (o._PtMMv3aOXHLK9fx83qT5tZExBLE != null) 
                        {
                            if (!string.IsNullOrEmpty(o._PtMMv3aOXHLK9fx83qT5tZExBLE._xfvSKkpq45eFWdCc9OubmIl8dqH)) 
                                u._E3kWsPCsTj5j3Bu0g8SqIdYj6Cc.Add(o._PtMMv3aOXHLK9fx83qT5tZExBLE._xfvSKkpq45eFWdCc9OubmIl8dqH);
                            if (!string.IsNullOrEmpty(o._PtMMv3aOXHLK9fx83qT5tZExBLE._SA5Q4INVxIKFpSBcfhCCnbdm2RH)) 
                                u._E3kWsPCsTj5j3Bu0g8SqIdYj6Cc.Add(o._PtMMv3aOXHLK9fx83qT5tZExBLE._SA5Q4INVxIKFpSBcfhCCnbdm2RH);
                            if (!string.IsNullOrEmpty(o._PtMMv3aOXHLK9fx83qT5tZExBLE._gj2xKTcB7tFpZBElX57FDZm6pJf)) 
                                u._E3kWsPCsTj5j3Bu0g8SqIdYj6Cc.Add(o._PtMMv3aOXHLK9fx83qT5tZExBLE._gj2xKTcB7tFpZBElX57FDZm6pJf);
                        }
                        configs.Add(u);
                    }
                }
            }
        } 
        catch (Exception e) 
        {
            Log.Error(e, Module.q<string>(1718430267));
            throw new HttpStatusException(e.Message);
        }
        return configs;
    }
}
