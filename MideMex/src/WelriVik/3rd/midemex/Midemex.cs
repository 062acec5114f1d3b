/*
 * Wraps one HttpClient, with a two-minute timeout and a base address, for two POST calls: speech
 * synthesis, which copies the audio response body into a MemoryStream, and voice listing, which
 * maps a JSON array into Voice objects. Synthesis returns null on a null or unsuccessful response.
 * Listing returns an empty list on a null response and throws on an unsuccessful one. Errors in
 * both paths are logged and rethrown, and Dispose releases the shared HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;

public class MidemexClient : IDisposable
{
    /// <summary>
    /// Only SynthesizeSpeechAsync uses these credentials, combining and Base64-encoding them on
    /// each request; the voice listing call sends no credentials.
    /// </summary>
    private readonly string _apiKey;
    private readonly string _apiKeySecret;
    private const string ApiRootUrl = "https://api.midemex.ai/";
    private readonly HttpClient _httpClient;

    public MidemexClient(string apiKey, string apiKeySecret)
    {
        _apiKey = apiKey;
        _apiKeySecret = apiKeySecret;
        _httpClient = new HttpClient();
        // The timeout covers every request on this client; when it expires, the resulting
        // exception reaches the callers' catch blocks and is rethrown as HttpStatusException.
        _httpClient.Timeout = TimeSpan.FromMinutes(2);
        // The base address lets GetVoiceNamesImpl pass the relative "/voices", while
        // SynthesizeSpeechAsync builds a full absolute URL itself.
        _httpClient.BaseAddress = new Uri(ApiRootUrl);
    }

    ~MidemexClient()
    {
        // The finalizer reuses Dispose, whose null-conditional call tolerates a client that was
        // never assigned.
        Dispose();
    }

    public void Dispose()
    {
        _httpClient?.Dispose();
    }

    public async Task<MemoryStream> SynthesizeSpeechAsync(Voice voiceModel, string text)
    {
        try
        {
            JObject postBody = new JObject();
            postBody["voice"] = voiceModel.Name;
            postBody["pace"] = voiceModel.Pace;
            postBody["speech"] = voiceModel.Speech;
            postBody["speech"] = text;
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string credentials = _apiKey + "" + _apiKeySecret;
            credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            headers[""] = "" + credentials;
            // The timing covers only the POST round trip and stops before the response body is
            // read.
            Stopwatch stopwatch = Stopwatch.StartNew();
            HttpResponseMessage? response = await _httpClient.PostJsonFormAsync(ApiRootUrl + "speak-synchronous", postBody, headers, "");
            stopwatch.Stop();
            Log.Debug(string.Format("", stopwatch.Elapsed.TotalMilliseconds));
            Console.WriteLine(string.Format("", stopwatch.Elapsed.TotalMilliseconds));

            // A null response yields null rather than an exception, so callers must check the
            // result as well as catch errors.
            if (response == null)
            {
                Log.Error("");
                return null;
            }

            if (response.IsSuccessStatusCode)
            {
                Stream stream = await response.Content.ReadAsStreamAsync();
                MemoryStream msTemp = new MemoryStream();
                using (stream)
                {
                    // Each read may return fewer bytes than the buffer holds, so exactly `read`
                    // bytes are written each pass; a 40000-byte body could arrive as 16384, 16384
                    // and 7232 bytes, and then 0 ends the loop.
                    byte[] buffer = new byte[16384];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        msTemp.Write(buffer, 0, read);
                    }
                }
                // After the writes the stream's Position sits at its end, so callers must seek to
                // 0 before reading the audio.
                return msTemp;
            }

            return null;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error getting ogg voice");
            // Only the message is carried into the new exception; the original exception object is
            // kept just in the log.
            throw new HttpStatusException(ex.Message);
        }
    }

    public async Task<List<Voice>> GetVoicesAsync()
    {
        try
        {
            return await GetVoiceNamesImpl().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error getting all voice names");
            // Any HttpStatusException from the implementation is rewrapped here as a plain
            // Exception with the same message, so callers cannot catch it by its specific type.
            throw new Exception(ex.Message);
        }
    }

    private async Task<List<Voice>> GetVoiceNamesImpl()
    {
        try
        {
            HttpResponseMessage? httpResponse = await _httpClient.PostFormAsync("/voices", null, "");
            if (httpResponse == null)
            {
                return new List<Voice>();
            }

            if (httpResponse.IsSuccessStatusCode)
            {
                // The root token is read as an array; a body of any other shape fails here and is
                // handled by the catch below.
                JArray res = (await httpResponse.ReadJTokenAsync()).Value<JArray>();
                var resList = new List<Voice>();
                Voice voicemodel;
                JToken item;
                var enumerator = res.GetEnumerator();
                using (enumerator as IDisposable)
                {
                    while (enumerator.MoveNext())
                    {
                        item = enumerator.Current;
                        voicemodel = new Voice();
                        voicemodel.VoiceId = item.Value<string>("voicemodel_uuid");
                        voicemodel.Language = item.Value<string>("language");
                        voicemodel.Name = item.Value<string>("name");
                        voicemodel.Category = item.Value<string>("category");
                        // Replacing a null category keeps ToLowerInvariant below from throwing.
                        if (string.IsNullOrEmpty(voicemodel.Category))
                        {
                            voicemodel.Category = "";
                        }

                        voicemodel.Avatar_image = "default";
                        voicemodel.Speech = item.Value<string>("");
                        voicemodel.Pace = item.Value<string>("");
                        voicemodel.Character = item.Value<bool>("is_character");
                        voicemodel.Multispeaker = item.Value<bool>("is_multispeaker");
                        voicemodel.Featured = item.Value<bool>("featured");
                        voicemodel.Enabled = item.Value<bool>("");
                        // Lowercasing makes the category comparisons below case-insensitive.
                        string category = voicemodel.Category.ToLowerInvariant();
                        if (category == "")
                        {
                            voicemodel.Avatar_image = "";
                        }
                        else if (category == "")
                        {
                            voicemodel.Avatar_image = "";
                        }
                        else if (category == "")
                        {
                            voicemodel.Avatar_image = "";
                        }
                        else if (category == "")
                        {
                            voicemodel.Avatar_image = "";
                        }
                        else
                        {
                            voicemodel.Avatar_image = "";
                        }

                        resList.Add(voicemodel);
                    }
                }

                return resList;
            }

            HttpContent? contentR = httpResponse.Content;
            string message = await contentR.ReadAsStringAsync();
            // This exception is caught below and rethrown as a new HttpStatusException built from
            // its message alone.
            throw new HttpStatusException(httpResponse.StatusCode, message);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error getting all voice names");
            throw new HttpStatusException(ex.Message);
        }
    }
}
