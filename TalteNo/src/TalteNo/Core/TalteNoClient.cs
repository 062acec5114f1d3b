/*
 * Wraps a remote text-to-speech service behind one shared HttpClient that lives until
 * DisposeResources or the finalizer runs. GenerateAudioAsync posts the stored credentials plus a
 * voice-prefixed script, reads a JSON envelope for a download URL, then copies the audio into
 * memory. GetUltraPremiumVoicesAsync first fetches a plain name list through GetVoiceNamesAsync,
 * then posts the credentials for the full voice list and keeps only names found in the first. Both
 * public calls log failures with Serilog and rethrow them as HttpStatusException.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Serilog;
using Newtonsoft.Json.Linq;

/// <summary>
/// Client for TTS.Monster API
/// </summary>
public class TtsClient
{
    /// <summary>
    /// Both credentials go inside the JSON bodies of the audio and voice-list requests, not in HTTP
    /// headers.
    /// </summary>
    private readonly string _revAi;
    private readonly string _revAuthorization;
    private const string BASE_URL = "https://wutface.tts.monster/";
    private const string GET_VOICES_ENDPOINT = "https://us-central1-talteno.cloudfunctions.net/getUltraPremiumVoices";
    private const string GENERATE_TTS_ENDPOINT = "https://us-central1-talteno.cloudfunctions.net/generateTTS";
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Creates a client that sends the given credentials with each request.
    /// </summary>
    /// <param name="revAi">The 'x-rev-ai' credential value.</param>
    /// <param name="authorization">The 'authorization' credential value.</param>
    public TtsClient(string revAi, string authorization)
    {
        _revAi = revAi;
        _revAuthorization = authorization;
        _httpClient = new HttpClient();
        // The two-minute limit applies to each request on its own, so audio generation can wait up
        // to twice that across its two calls.
        _httpClient.Timeout = TimeSpan.FromMinutes(2);
    }

    /// <summary>
    /// The finalizer and DisposeResources share one path, so disposing by hand and later
    /// finalization both reach the same Dispose call.
    /// </summary>
    ~TtsClient()
    {
        DisposeResources();
    }

    /// <summary>
    /// Dispose all HTTP resources
    /// </summary>
    public void DisposeResources()
    {
        _httpClient?.Dispose();
    }

    /// <summary>
    /// Fetches an mp3 from TalteNo's servers by playing text using a given voice.
    /// </summary>
    /// <param name="voice">The voice to use.</param>
    /// <param name="text">The text that will be played.</param>
    /// <returns>The downloaded mp3, or null when the service gave no usable answer.</returns>
    public async Task<MemoryStream> GenerateAudioAsync(NamedItem voice, string text)
    {
        try
        {
            var payload = new JObject();

            payload["revAi"] = _revAi;
            payload["authorization"] = _revAuthorization;
            payload["modified"] = true;
            // The voice name prefixes the text, so voice "Alpha" with text "hi" sends the script
            // "Alpha: hi".
            payload["script"] = voice.Name + ": " + text;

            var settings = new JObject();
            settings["format"] = "mp3";
            payload["settings"] = settings;

            // The service expects the payload nested under a top-level "data" key.
            var request = new JObject();
            request["data"] = payload;

            var sw = Stopwatch.StartNew();

            var result = await HttpClientExtensions.PostJsonAsync(_httpClient, GENERATE_TTS_ENDPOINT, request, null, "generateTTS");

            sw.Stop();
            Log.Debug($"Response from TTS.monster ({sw.Elapsed.TotalMilliseconds}ms)");
            Console.WriteLine($"Response from TTS.monster ({sw.Elapsed.TotalMilliseconds}ms)");

            if (result == null)
            {
                Log.Error("TTS.monster returned no response");
                return null;
            }

            // An HTTP failure returns null without logging, unlike a missing response above.
            if (!result.IsSuccessStatusCode)
                return null;

            var json = (JObject)await ResponseJsonExtensions.ReadJsonAsync(result);

            // This status comes from the JSON body and is checked separately from the HTTP status
            // already tested.
            var statusCode = json.Value<int>("statusCode");

            if (statusCode == 200)
            {
                if (!json.TryGetValue("response", out var response))
                    return null;

                // A successful body carries the audio's location at response.url, which is fetched
                // next with the same client and timeout.
                var url = ((JObject)response).Value<string>("url");

                var audioResult = await HttpClientExtensions.GetAsync(_httpClient, url, null, "downloadAudio");
                if (!audioResult.IsSuccessStatusCode)
                    return null;

                var ms = new MemoryStream();
                var audioStream = await audioResult.Content.ReadAsStreamAsync();
                using (audioStream)
                {
                    var bytes = new byte[16384];
                    int read;
                    // Copies in 16 KB chunks until ReadAsync returns 0, so the whole download is
                    // held in memory.
                    while ((read = await audioStream.ReadAsync(bytes, 0, bytes.Length)) > 0)
                    {
                        ms.Write(bytes, 0, read);
                    }
                }
                return ms;
            }

            Log.Error($"TTS.monster error: {statusCode}");
            return null;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "GetUltraPremiumVoices failed");
            // Any exception, including cast failures on an unexpected JSON shape, surfaces as
            // HttpStatusException carrying only the original message.
            throw new HttpStatusException(ex.Message);
        }
    }

    /// <summary>
    /// Never throws: any failure is logged and yields an empty list, which makes the caller's
    /// filter drop every voice.
    /// </summary>
    private async Task<List<string>> GetVoiceNamesAsync()
    {
        try
        {
            var result = await HttpClientExtensions.GetAsync(_httpClient, GET_VOICES_ENDPOINT, null, "getUltraPremiumVoices").ConfigureAwait(false);
            if (result != null && result.IsSuccessStatusCode)
            {
                var response = (JObject)await ResponseJsonExtensions.ReadJsonAsync(result).ConfigureAwait(false);
                // Only a JSON array under "data" is accepted; any other shape falls through to the
                // empty list.
                if (response.TryGetValue("data", out var data) && data.Type == JTokenType.Array)
                {
                    return data.ToObject<List<string>>();
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "GetUltraPremiumVoices failed");
        }
        return new List<string>();
    }

    /// <summary>
    /// Returns the voices of the service whose names are in the list of ultra premium voices.
    /// </summary>
    public async Task<List<NamedItem>> GetUltraPremiumVoicesAsync()
    {
        var payload = new JObject();

        payload["revAi"] = _revAi;
        payload["authorization"] = _revAuthorization;

        try
        {
            // Names are fetched before the main voice request, so an empty name list still costs a
            // full voice request that then returns nothing.
            var voices = await GetVoiceNamesAsync().ConfigureAwait(false);

            var response = await HttpClientExtensions.PostJsonAsync(_httpClient, "https://europe-west2-talteno.cloudfunctions.net/getVoices", payload, null, "getVoices").ConfigureAwait(false);

            if (response == null)
                return new List<NamedItem>();

            // The HttpStatusException thrown here is caught below and rethrown with only its
            // message, so the status code and body do not reach callers.
            if (!response.IsSuccessStatusCode)
            {
                var data = await response.Content.ReadAsStringAsync();
                throw new HttpStatusException(response.StatusCode, data);
            }

            var j = (JObject)await ResponseJsonExtensions.ReadJsonAsync(response);

            if (!j.TryGetValue("result", out var resultToken))
                return new List<NamedItem>();

            // Expects a body shaped like result.voices holding an array of voice name strings.
            if (!((JObject)resultToken).TryGetValue("voices", out var voicesToken))
                return new List<NamedItem>();

            var resultElements = (JArray)voicesToken;

            var result = new List<NamedItem>();

            foreach (var resultj in resultElements)
            {
                var voiceName = resultj.Value<string>();

                // Matching ignores case and keeps the casing from the voice list, so names
                // ["ALPHA"] and voices ["alpha","Beta"] yield one item named "alpha".
                if (voices.Any(x => string.Equals(x, voiceName, StringComparison.OrdinalIgnoreCase)))
                {
                    var voice = new NamedItem();
                    voice.Name = voiceName;

                    result.Add(voice);
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to load voices from TTS.monster");
            throw new HttpStatusException(ex.Message);
        }
    }
}
