/*
 * Wraps an HTTP text-to-speech service. Each client sends its API key in a header on one shared
 * HttpClient, whose base address is taken from BaseUrl when the client is built. GetVoicesAsync
 * fetches the voice list, the models and the default voice settings, then expands each voice into
 * VoiceSummary entries, one per usable model. SynthesizeAsync posts a summary's text and settings
 * and returns the audio bytes in a MemoryStream. The last default settings and model list are kept
 * in fields.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

public partial class ElevenLabsClient
{
    private readonly string _apiKey;
    /// <summary>
    /// The environment variable, when set, replaces the built-in endpoint. BaseUrl is read only in
    /// the constructor, so changing it later affects new clients and not existing ones.
    /// </summary>
    public static string BaseUrl { get; set; } = Environment.GetEnvironmentVariable("ELEVENLABS_TTS_ENDPOINT") ?? "https://api.elevenlabs.io/v1/";
    private readonly HttpClient _client;
    private VoiceSettings _defaultSettings;
    private List<ModelInfo> _models;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ElevenLabsClient(string apiKey)
    {
        _apiKey = apiKey;
        _client = new HttpClient();
        _client.BaseAddress = new Uri(BaseUrl);
        _client.DefaultRequestHeaders.Add("xi-api-key", apiKey);
        // Two minutes gives long synthesis requests time to finish before HttpClient cancels them.
        _client.Timeout = TimeSpan.FromMinutes(2);
    }

    /// <summary>
    /// The finalizer disposes the HttpClient through Dispose2, which callers may also invoke
    /// directly.
    /// </summary>
    ~ElevenLabsClient()
    {
        Dispose2();
    }

    public void Dispose2()
    {
        _client?.Dispose();
    }

    /// <summary>
    /// Generate audio from text
    /// </summary>
    public async Task<MemoryStream> SynthesizeAsync(VoiceSummary voice, string text)
    {
        try
        {
            var body = new JObject();
            body["text"] = text;
            body["model_id"] = voice.ModelId;

            var voiceSettings = new JObject();
            voiceSettings["stability"] = voice.Stability;
            voiceSettings["similarity_boost"] = voice.SimilarityBoost;
            voiceSettings["style"] = voice.Style;
            voiceSettings["use_speaker_boost"] = voice.UseSpeakerBoost;

            if (voiceSettings.HasValues)
                body["voice_settings"] = voiceSettings;

            var stopWatch = Stopwatch.StartNew();
            // The output format is fixed in the query string, so every result is MP3 at the same
            // quality.
            string url = "text-to-speech/" + voice.VoiceId + "?output_format=mp3_44100_192";

            var response = await HttpClientExtensions.PostJsonAsync(_client, url, body, null, "audio/mpeg");

            stopWatch.Stop();
            Log.Verbose(string.Format("Text to speech request took {0} ms", stopWatch.Elapsed.TotalMilliseconds));

            // A missing or unsuccessful response yields null rather than an exception, so callers
            // must check for null. Only the missing case is logged.
            if (response == null)
            {
                Log.Error("No response to the text to speech request");
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            // The body is copied in 16 KB chunks. The returned stream's Position is left at the
            // end of the data, so readers must rewind it first.
            MemoryStream ms = new MemoryStream();
            Stream stream = await response.Content.ReadAsStreamAsync();

            try
            {
                byte[] buffer = new byte[16384];
                int bytesRead;
                while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }
            }
            finally
            {
                stream?.Dispose();
            }

            return ms;
        }
        catch (Exception ex)
        {
            // Any failure, including one while reading the body, is logged and rethrown as
            // HttpStatusException carrying only the message.
            Log.Error(ex, "Unable to generate speech");
            throw new HttpStatusException(ex.Message);
        }
    }

    /// <summary>
    /// Get voices
    /// </summary>
    public async Task<List<VoiceSummary>> GetVoicesAsync()
    {
        string url = "voices";
        List<VoiceSummary> returnData = new List<VoiceSummary>();

        try
        {
            var response = await HttpClientExtensions.SendWithHeadersAsync(_client, url, null, "application/json");

            if (response == null)
            {
                return returnData;
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new HttpStatusException(response.StatusCode, await response.Content.ReadAsStringAsync());
            }

            var resultJson = await JsonResponseExtensions.ReadJsonAsync(response);
            var voiceList = resultJson.ToObject<VoiceListResponse>();

            // Models come from GetModelsAsync, which throws on failure. That error is turned into
            // HttpStatusException by the catch below. Default settings fall back to a new
            // VoiceSettings when that request fails.
            var models = await GetModelsAsync().ConfigureAwait(false);
            _defaultSettings = await GetVoiceSettingsAsync().ConfigureAwait(false) ?? new VoiceSettings();

            // ToDictionary throws if two models share an id, which aborts the whole call.
            var modelsById = models.ToDictionary(a => a.ModelId, a => a);

            foreach (var voice in voiceList.Voices)
            {
                var voiceModels = new List<ModelInfo>();

                // A voice whose first high-quality base model is known gets exactly one entry.
                // Otherwise it gets one entry per text-to-speech model, so with three models an
                // empty id list gives three summaries.
                if (voice.HighQualityBaseModelIds.Count > 0)
                {
                    var modelId = voice.HighQualityBaseModelIds[0];
                    modelsById.TryGetValue(modelId, out var found);
                    if (found != null)
                        voiceModels.Add(found);
                }

                if (voiceModels.Count == 0)
                    voiceModels.AddRange(models);

                foreach (var model in voiceModels)
                {
                    // The display name drops the first seven characters of the model name, so
                    // "Model: Turbo" becomes "Turbo". A model name shorter than seven characters
                    // throws. Each voice setting uses the voice's own value and falls back to the
                    // default.
                    var summary = new VoiceSummary
                    {
                        VoiceId = voice.VoiceId,
                        ModelId = model.ModelId,
                        Name = voice.Name + " (" + model.Name.Substring(7).Trim() + ")",
                        Category = voice.Category,
                        Description = voice.Description,
                        Stability = voice.Settings?.Stability ?? _defaultSettings.Stability,
                        SimilarityBoost = voice.Settings?.SimilarityBoost ?? _defaultSettings.SimilarityBoost,
                        Style = voice.Settings?.Style ?? _defaultSettings.Style,
                        UseSpeakerBoost = voice.Settings?.UseSpeakerBoost ?? _defaultSettings.UseSpeakerBoost
                    };

                    // Labels are added in accent, age, gender order, and empty values are skipped.
                    if (voice.Labels != null)
                    {
                        if (!string.IsNullOrEmpty(voice.Labels.Accent))
                            summary.Labels.Add(voice.Labels.Accent);
                        if (!string.IsNullOrEmpty(voice.Labels.Age))
                            summary.Labels.Add(voice.Labels.Age);
                        if (!string.IsNullOrEmpty(voice.Labels.Gender))
                            summary.Labels.Add(voice.Labels.Gender);
                    }

                    returnData.Add(summary);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to load voice");
            throw new HttpStatusException(ex.Message);
        }

        return returnData;
    }

    /// <summary>
    /// Returns null when there is no response, the status is unsuccessful, or an exception occurs.
    /// Only exceptions are logged.
    /// </summary>
    public async Task<VoiceSettings> GetVoiceSettingsAsync()
    {
        try
        {
            var response = await HttpClientExtensions.SendWithHeadersAsync(_client, "voices/settings/default", null, "application/json").ConfigureAwait(false);

            if (response != null && response.IsSuccessStatusCode)
            {
                var resultJson = await JsonResponseExtensions.ReadJsonAsync(response).ConfigureAwait(false);
                return resultJson.ToObject<VoiceSettings>();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to load voice settings");
        }

        return null;
    }

    /// <summary>
    /// Get the models that can speak text
    /// </summary>
    public async Task<List<ModelInfo>> GetModelsAsync()
    {
        var response = await HttpClientExtensions.SendWithHeadersAsync(_client, "models", null, "application/json").ConfigureAwait(false);
        // With no response at all, the exception carries status 0.
        if (response == null || !response.IsSuccessStatusCode)
            throw new HttpStatusException(response?.StatusCode ?? 0, "Unable to load models");

        var resultJson = await JsonResponseExtensions.ReadJsonAsync(response).ConfigureAwait(false);
        // Only models able to do text to speech are returned, and the same filtered list is cached
        // in _models.
        return _models = resultJson.ToObject<List<ModelInfo>>().Where(model => model.CanDoTextToSpeech).ToList();
    }
}
