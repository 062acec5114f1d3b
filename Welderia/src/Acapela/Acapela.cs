/*
 * Wraps a cloud text-to-speech REST service behind one HttpClient whose base address, JSON Accept
 * header and Host header are fixed at construction. LogInAsync must succeed first, because it
 * stores the returned token as an OAuth Authorization default header that the voice-listing,
 * synthesis and logout requests then carry. GetVoicesAsync maps the service's voice array into
 * AcapelaVoice objects, and SynthesizeAsync posts text for one of those voices and buffers the WAV
 * reply in memory. Failures are logged through Serilog and rethrown as the project's own exception
 * types, except on logout, where they are only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;

public class AcapelaCloudClient : IDisposable
{
    /// <summary>
    /// Read once per constructor call, so a change made after a client exists does not move that
    /// client. The environment variable wins over the built-in address when set.
    /// </summary>
    public static string BaseUrl { get; set; } = Environment.GetEnvironmentVariable("ACAPELA_TTS_ENDPOINT") ?? "https://www.acapela-cloud.com/api/";

    private readonly HttpClient HTTP = new HttpClient();

    private string token;

    private readonly Dictionary<string, string> localeNames = new Dictionary<string, string>();

    public AcapelaCloudClient()
    {
        HTTP.BaseAddress = new Uri(BaseUrl);
        HTTP.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // The Host header is pinned to the authority of the base address, host plus any
        // non-default port.
        HTTP.DefaultRequestHeaders.Host = HTTP.BaseAddress.Authority;
    }

    ~AcapelaCloudClient()
    {
        Dispose();
    }

    public void Dispose()
    {
        HTTP?.Dispose();
    }

    public async Task<bool> LogInAsync(string username, string password)
    {
        var path = "authentication/login";
        try
        {
            var json = new JObject();
            json["login"] = username;
            json["password"] = password;
            // A null response is treated as a plain failed login and yields false rather than an
            // exception.
            var response = await HttpClientExtensions.PostJsonAsync(HTTP, path, json, null, "login");
            if (response == null)
            {
                return false;
            }

            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // On 401 the service's JSON "message" becomes the exception text; that
                    // exception is itself caught below and rewrapped with the same message.
                    var error = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
                    throw new ApiStateException(error.Value<string>("message"));
                }

                var str2 = await response.Content.ReadAsStringAsync();
                throw new HttpStatusException(response.StatusCode, str2);
            }

            var result = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
            if (!result.ContainsKey("token"))
            {
                return false;
            }

            // The token is trimmed before use because it is placed verbatim after the "OAuth"
            // scheme in every later request.
            token = result.Value<string>("token")
                .Trim();
            HTTP.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("OAuth", token);
            return true;
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Login to the speech service failed");
            throw new ApiStateException(exception.Message);
        }
    }

    public async Task LogOutAsync()
    {
        var path = "authentication/logout";
        try
        {
            var response = await HttpClientExtensions.SendWithHeadersAsync(HTTP, path, null, "logout");
            // A null response counts as a finished logout.
            if (response == null || response.IsSuccessStatusCode)
            {
                return;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                var error = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
                throw new ApiException(error.Value<string>("message"));
            }

            var content = await response.Content.ReadAsStringAsync();
            throw new HttpStatusException(response.StatusCode, content);
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Logout from the speech service failed");
        }
    }

    public async Task<List<AcapelaVoice>> GetVoicesAsync()
    {
        var path = "voices";
        try
        {
            var response = await HttpClientExtensions.SendWithHeadersAsync(HTTP, path, null, "voices");
            if (response != null)
            {
                if (!response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    throw new HttpStatusException(response.StatusCode, content);
                }

                var json = (JObject)await JsonResponseExtensions.ReadJsonAsync(response);
                if (json.ContainsKey("voices"))
                {
                    var items = json.Value<JArray>("voices");
                    var voices = new List<AcapelaVoice>();
                    foreach (var item in items)
                    {
                        var voice = new AcapelaVoice();
                        voice.Id = item.Value<string>("name");
                        voice.Name = FormatVoiceName(voice.Id);
                        voice.Gender = item.Value<int>("gender");
                        voice.Engine = item.Value<string>("engine");
                        var locale = item.Value<string>("locale");
                        // The raw locale code is kept when it has no entry in localeNames.
                        if (localeNames.TryGetValue(locale, out var localeName))
                        {
                            voice.Locale = localeName;
                        }
                        else
                        {
                            voice.Locale = locale;
                        }

                        voice.Language = GetLanguageName(item.Value<string>("_language"));
                        voices.Add(voice);
                    }

                    return voices;
                }
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Request to the speech service failed");
            throw new HttpStatusException(exception.Message);
        }

        // Reached when the response is null or the JSON has no "voices" key, so callers get an
        // empty list rather than null.
        return new List<AcapelaVoice>();
    }

    public async Task<MemoryStream> SynthesizeAsync(AcapelaVoice voice, string text, int sampleRate, int bitRate)
    {
        var json = new JObject();
        json["text"] = text;
        json["voice"] = voice.Id;
        json["audio_codec"] = "PCM";
        json["audio_media"] = "WAV";
        json["output"] = "stream";
        json["audio_sample_rate"] = sampleRate;
        json["audio_bit_rate"] = bitRate;
        // These two fixed values are sent on every request, alongside the caller's sample and bit
        // rates.
        json["frequency"] = 22050;
        json["bitrate"] = 32768;
        var path = "tts/selection";
        try
        {
            var response = await HttpClientExtensions.PostJsonAsync(HTTP, path, json, null, "synthesis");
            // A non-success status falls through to the final return and gives null without
            // reading the body.
            if (response.IsSuccessStatusCode)
            {
                var audio = new MemoryStream();
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var buffer = new byte[16384];
                    int read;
                    // Copies in 16 KB chunks until the stream reports 0 bytes read. The returned
                    // MemoryStream's position is left at its end, so a reader must seek to 0
                    // first.
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        audio.Write(buffer, 0, read);
                    }
                }

                return audio;
            }
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Request to the speech service failed");
            throw new HttpStatusException(exception.Message);
        }

        return null;
    }

    private string FormatVoiceName(string id)
    {
        // Strips underscores and question marks and swaps "alpha" for a capital Greek Alpha, for
        // example "Anna_alpha" becomes "AnnaΑ".
        return id.Replace("_", "").Replace("?", "").Replace("alpha", "Α");
    }

    private string GetLanguageName(string language)
    {
        // Returns its input unchanged, so a voice's Language is the service's "_language" value as
        // sent.
        return language;
    }
}
