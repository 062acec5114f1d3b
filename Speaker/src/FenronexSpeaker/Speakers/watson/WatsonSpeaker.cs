/*
 * Turns text into speech with the Watson service and plays it through the inherited audio player.
 * The constructor accepts only key-file credentials and sets the credentials-file environment
 * variable before creating the client. ListVoicesAsync caches the service's voices and publishes
 * them as name-sorted entries. SpeakAsync wraps a clip's text in SSML, synthesizes raw 22050 Hz
 * mono 16-bit audio, stores the markup and audio on the clip, and then plays it unless
 * SkipPlayback is set.
 */
using IBM.Cloud.SDK.Core.Authentication.Iam;
using IBM.Watson.TextToSpeech.v1;
using IBM.Watson.TextToSpeech.v1.Model;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

[Service(
    Id = "watson",
    Name = "IBM Watson TTS",
    Version = "1.0.0",
    ValueType = typeof(KeyFileCredentials)
)]
public class WatsonSpeaker : WasapiAudioPlayer
{
    private readonly KeyFileCredentials _settings;
    private readonly TextToSpeechService _service;
    private List<IBM.Watson.TextToSpeech.v1.Model.Voice> _voices;
    private readonly List<string> _languages = new List<string> { "cs-CZ", "el-GR", "en-AU", "es-ES", "ko-KR" };

    public WatsonSpeaker(CredentialsBase settings)
    {
        if (settings is KeyFileCredentials fInfo)
        {
            _settings = fInfo;
            // This runs before the service client is created below, so the client can find the
            // credentials file through this variable.
            Environment.SetEnvironmentVariable("IBM_CREDENTIALS_FILE", _settings.CredentialsFile);
        }
        else
        {
            throw new ArgumentException("Invalid module info type");
        }

        _service = new TextToSpeechService();
    }

    public override async Task<List<VoiceInfo>> ListVoicesAsync()
    {
        var result = _service.ListVoices();
        _voices = new List<IBM.Watson.TextToSpeech.v1.Model.Voice>();

        foreach (var voice in result.Result._Voices)
        {
            _voices.Add(voice);
        }

        // Each entry keeps the service voice object, and SpeakAsync later reads it back from the
        // clip's VoiceData.
        var tempList = _voices.Select(g => GetSpeakerModelFromUniversalVoice(g)).OrderBy(s => s.Name);

        Entries = new List<VoiceInfo>();
        Entries.AddRange(tempList);

        return Entries;
    }

    public override async Task SpeakAsync(VoiceClip request)
    {
        var voice = request.VoiceData as IBM.Watson.TextToSpeech.v1.Model.Voice;
        var prosody = new List<string>();

        // The value is Rate times 5, clamped to ±100 and left out when zero. For example, Rate 4
        // gives pitch="20%" and Rate 30 clamps to 100%.
        double pitch = request.Rate * 5d;
        if (pitch != 0)
        {
            if (pitch < -100)
            {
                pitch = -100;
            }
            else if (pitch > 100)
            {
                pitch = 100;
            }

            prosody.Add("pitch=\"" + pitch.ToString("0") + "%\"");
        }

        // This works out to (Pitch − 1) × 5, so Pitch 1 adds no attribute, Pitch 3 gives
        // rate="10%", and Pitch −30 clamps to −100%.
        double rate = (1d - request.Pitch) * 5d * -1d;
        if (rate != 0)
        {
            if (rate < -100)
            {
                rate = -100;
            }
            else if (rate > 100)
            {
                rate = 100;
            }

            prosody.Add("rate=\"" + rate.ToString("0") + "%\"");
        }

        var sb = new StringBuilder();
        sb.Append(@"<?xml version=""1.0""?>");
        sb.Append(@"<speak version=""1.0"" xmlns=""http://www.w3.org/2001/10/synthesis"" xml:lang=""en-US"">");

        if (prosody.Count > 0)
        {
            var attributes = string.Join(" ", prosody);
            sb.Append("<prosody " + attributes + ">");
            // Escaping keeps characters such as < and & in the text from breaking the SSML.
            sb.Append(request.Text.EscapeMarkup());
            sb.Append("</prosody>");
        }
        else
        {
            sb.Append(request.Text.EscapeMarkup());
        }

        sb.Append(@"</speak>");

        request.Annotation = sb.ToString();
        request.TextLength = request.Text.Length;
        request.SsmlLength = sb.Length;

        // The accept type asks for raw linear PCM at 22050 Hz, which matches the WaveFormat built
        // below. VoiceData must hold a service voice, or voice is null.
        var serviceResponse = _service
            .Synthesize(
                text: request.Annotation,
                accept: "audio/l16;rate=22050",
                voice: voice.Name
                );

        // Section: Buffer the audio response
        var memoryStream = serviceResponse.Result;
        byte[] buffer = new byte[memoryStream.Length];
        await memoryStream.ReadAsync(buffer, 0, buffer.Length);

        // Section: Setup the sound output device
        var desiredFormat = new WaveFormat(22050, 16, 1);
        var bWProvider = new BufferedWaveProvider(desiredFormat);
        // With ReadFully false, playback ends once the buffer drains instead of producing silence.
        bWProvider.ReadFully = false;
        // The buffer is sized to the whole response so that every sample fits in the single
        // AddSamples call.
        bWProvider.BufferLength = (int)memoryStream.Length;
        bWProvider.AddSamples(buffer, 0, buffer.Length);

        // Section: Analysis
        request.Format = desiredFormat;
        // BufferDuration comes from the buffer size, so 44100 bytes of 16-bit mono audio at 22050
        // Hz equals one second.
        request.Length = bWProvider.BufferDuration;
        request.Audio = buffer;

        // This fires before playback, so rendering is reported even when playback is skipped.
        OnRendered(Registration.Attribute.Id);

        if (!request.SkipPlayback)
        {
            PlayBuffered(bWProvider, request.DeviceId, request.Volume);
        }
    }

    private VoiceInfo GetSpeakerModelFromUniversalVoice(IBM.Watson.TextToSpeech.v1.Model.Voice voice)
    {
        return new VoiceInfo(voice.Name + " - " + voice.Gender, voice.Language, voice, Registration.Attribute.Id, Registration.Attribute.Name);
    }
}
