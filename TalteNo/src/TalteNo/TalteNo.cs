/*
 * Fetches a voice list and turns text into speech over HTTP for one API key and user id.
 * GetVoicesAsync first loads the ultra-premium voice names, then posts to the voices endpoint and
 * drops any listed voice that matches one of them. TextToSpeech posts a generation request, reads
 * a file path from the reply and downloads that file into memory. Every request goes through the
 * single HttpClient owned by the instance, which ReleaseResources or the finalizer disposes.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Serilog;

public class VoiceClient
{
    private readonly string _apiKey;
    private readonly string _userId;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// All three endpoints read the same environment variable. DefaultBaseUrl uses it as-is, while
    /// the other two append a function name to it. Paths are appended without a separator, so base
    /// values need a trailing slash. The properties are static and settable, so a change affects
    /// every instance.
    /// </summary>
    public static string DefaultBaseUrl { get; set; } = Environment.GetEnvironmentVariable("TALTENO_TTS_ENDPOINT") ?? "https://wutface.tts.monster/";
    public static string GetUltraPremiumVoicesEndpoint { get; set; } = (Environment.GetEnvironmentVariable("TALTENO_TTS_ENDPOINT") ?? "https://us-central1-talteno.cloudfunctions.net/") + "getUltraPremiumVoices";
    public static string TextToSpeechEndpoint { get; set; } = (Environment.GetEnvironmentVariable("TALTENO_TTS_ENDPOINT") ?? "https://us-central1-talteno.cloudfunctions.net/") + "generateTTS";

    // Constructor
    public VoiceClient(string apiKey, string userId)
    {
        _apiKey = apiKey;
        _userId = userId;
        _httpClient = new HttpClient();
        // The two-minute limit covers each request separately, including the audio download.
        _httpClient.Timeout = TimeSpan.FromMinutes(2);
    }

    ~VoiceClient()
    {
        // Once the client is disposed, any further request on this instance fails.
        ReleaseResources();
    }

    public void ReleaseResources()
    {
        _httpClient?.Dispose();
    }

    public async Task<MemoryStream> TextToSpeech(TalteNoVoice voice, string message)
    {
        try
        {
            // Voice and message travel in one field joined by a pipe, so voice "Ava" with message
            // "hi" sends "Ava|hi".
            var payload = new JObject
            {
                { "api_key", _apiKey },
                { "user_id", _userId },
                { "private", true },
                { "name", voice.Name + "|" + message }
            };

            var options = new JObject();
            options["format"] = "mp3";
            payload["options"] = options;

            var request = new JObject();
            // The server expects the payload nested under "data" in the outer request object.
            request["data"] = payload;
            var stopwatch = Stopwatch.StartNew();

            var response = await HttpClientExtensions.PostJsonAsync(_httpClient, TextToSpeechEndpoint, request, null, "application/json");
            stopwatch.Stop();
            Log.Debug($"[TTS] Server response. - {stopwatch.Elapsed.TotalMilliseconds}ms");
            Console.WriteLine($"[TTS] Server response. - {stopwatch.Elapsed.TotalMilliseconds}ms");

            // A missing response gives the caller null rather than an exception.
            if (response == null)
            {
                Log.Error("Failed to receive valid data from TalteNo servers.");
                return null;
            }

            if (response.IsSuccessStatusCode)
            {
                var jsonResponse = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
                // Success needs both an HTTP success code and a body "status" of 200. A body
                // status such as 500 inside an HTTP 200 still returns null.
                int status = jsonResponse.Value<int>("status");

                if (status != 200)
                {
                    Log.Error($"Failed to receive valid data from TalteNo servers. Status={status}");
                    return null;
                }

                if (jsonResponse.TryGetValue("data", out var data))
                {
                    var url = data.Value<string>("filePath");
                    // The audio is fetched with a second request to the path the server returned,
                    // using the same client and timeout.
                    var fileResponse = await HttpClientExtensions.SendWithHeadersAsync(_httpClient, url, null, "application/json");

                    if (fileResponse != null && fileResponse.IsSuccessStatusCode)
                    {
                        var stream = new MemoryStream();
                        using (var file = await fileResponse.Content.ReadAsStreamAsync())
                        {
                            var buffer = new byte[16384];
                            int read;
                            while ((read = await file.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                stream.Write(buffer, 0, read);
                            }
                        }

                        // After the copy the stream position sits at the end, so callers must
                        // rewind it before reading.
                        return stream;
                    }
                }
            }

        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to fetch voice actors from TalteNo. Server may be down, message may contain disallowed symbols... please try again later.");
            // Only the message is carried into the new exception; the full original exception goes
            // to the log.
            throw new HttpStatusException(e.Message);
        }

        // Reached when the HTTP status fails, the body has no "data", or the file download fails.
        return null;
    }

    /// <summary>
    /// Any failure gives an empty list instead of an exception, so the voice listing can still
    /// proceed without filtering.
    /// </summary>
    private async Task<List<string>> GetUltraPremiumVoicesAsync()
    {
        try
        {
            var response = await HttpClientExtensions.SendWithHeadersAsync(_httpClient, GetUltraPremiumVoicesEndpoint, null, "application/json").ConfigureAwait(false);
            if (response != null && response.IsSuccessStatusCode)
            {
                var jsonResponse = (JObject)await JsonResponseExtensions.ReadJsonAsync(response).ConfigureAwait(false);
                if (jsonResponse.TryGetValue("voices", out var voicesToken) && voicesToken.Type == JTokenType.Array)
                {
                    return voicesToken.ToObject<List<string>>();
                }
            }

        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to fetch voice actors from TalteNo. Server may be down, message may contain disallowed symbols... please try again later.");
        }

        return new List<string>();
    }

    public async Task<List<TalteNoVoice>> GetVoicesAsync()
    {
        var payload = new JObject { { "api_key", _apiKey }, { "user_id", _userId } };

        try
        {
            var ultraPremiumVoices = await GetUltraPremiumVoicesAsync().ConfigureAwait(false);

            var response = await HttpClientExtensions.PostJsonAsync(_httpClient, DefaultBaseUrl + "tts/voices", payload, null, "application/json").ConfigureAwait(false);

            if (response != null)
            {
                if (!response.IsSuccessStatusCode)
                    throw new HttpStatusException(response.StatusCode, await response.Content.ReadAsStringAsync());

                var jsonResponse = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
                if (jsonResponse.TryGetValue("data", out var dataToken) && ((JObject)dataToken).TryGetValue("voices", out var voicesToken))
                {
                    var voices = new List<TalteNoVoice>();

                    foreach (var voice in (JArray)voicesToken)
                    {
                        var name = voice.Value<string>();

                        // The match ignores case, so "Ava" is skipped when the ultra-premium list
                        // holds "ava". Each voice scans the whole list.
                        if (ultraPremiumVoices.Any(x => String.Equals(x, name, StringComparison.OrdinalIgnoreCase)))
                            continue;

                        var voiceObject = new TalteNoVoice();

                        voiceObject.Name = name;

                        voices.Add(voiceObject);
                    }

                    return voices;

                }
            }

        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to fetch voice actors from TalteNo. Server may be down, message may contain disallowed symbols... please try again later.");
            throw new HttpStatusException(e.Message);
        }

        // A null response, or a body without data.voices, yields an empty list.
        return new List<TalteNoVoice>();
    }
}
