/*
 * Wraps Google Cloud Text-to-Speech as a speaker service that lists voices and turns a VoiceClip
 * into played audio. The constructor builds one client from a key-file path, and both voice
 * listing and synthesis go through it. ListVoicesAsync caches the service's voices and rebuilds
 * Entries, whose items carry the Google voice object that SpeakAsync later reads from VoiceData.
 * SpeakAsync wraps the text in SSML, requests 16-bit linear PCM and fills the clip's audio fields
 * before handing the buffer to the WASAPI player.
 */
using Google.Cloud.TextToSpeech.V1;
using naudio = NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Google.Protobuf.Collections;
using Google.Protobuf;

[Service(Id = "google", Name = "Google Cloud TTS", Version = "1.0.0", ValueType = typeof(KeyFileCredentials))]
public class GoogleSpeaker : WasapiAudioPlayer
{

    private readonly KeyFileCredentials _settings;
    private readonly TextToSpeechClient _client;
    private List<Google.Cloud.TextToSpeech.V1.Voice> _voices;
    private readonly List<string> _supportedVoices = new List<string>() { "en-us", "en-au", "en-gb", "en-ca" , "es-us" };

    public GoogleSpeaker(CredentialsBase s)
    {

        // Only KeyFileCredentials are accepted, because the client is built from its credentials
        // file path.
        if (s is KeyFileCredentials vs)
        {
            _settings = vs;
        }
        else
        {
            throw new ArgumentException("settings are not google ");
        }

        _client = new TextToSpeechClientBuilder { 
            CredentialsPath = _settings.CredentialsFile            
          
        }.Build();                 
       
    }


    public override async Task<List<VoiceInfo>> ListVoicesAsync()
    {
        ListVoicesRequest request = new();
        var response = await _client.ListVoicesAsync(request).ConfigureAwait(false);
        _voices = new();
        // Each call replaces the cached voice list and Entries rather than appending, so repeated
        // calls don't duplicate voices.
        foreach (var v in response.Voices)
        {
            _voices.Add(v);
        }
        Entries = new List<VoiceInfo>();

        Entries.AddRange(_voices.Select(_convertToDrasavexVoice).OrderBy(x => x.Name));
        return Entries;
    }

    public override async Task SpeakAsync(VoiceClip req)
    {
        var voice = req.VoiceData as Google.Cloud.TextToSpeech.V1.Voice;
        var text = TextNormalizer.TransformWords(req.Text);
        // The length is recorded after normalizing but before markup escaping, so it counts spoken
        // characters, not entities.
        req.TextLength = text.Length;
        text = text.EscapeMarkup();

        StringBuilder sb = new StringBuilder();
        sb.Append("<speak>");

        var prosody = new List<string>();
        // Each rate step is five percent, so Rate 4 gives 120%, and Rate 0 gives 100, which adds
        // no attribute.
        double rate = 100 + req.Rate * 5;
        if (rate > 200)
        {
            rate = 200;
        }
        if (rate < -200)
        {
            rate = -200;
        }
        if (rate != 100)
        {
            prosody.Add("rate=\"" + rate.ToString("0.##") + "%\"");
        }

        // This works out to (Pitch − 1) × 5, so Pitch 1 gives 0 and no attribute, and Pitch 3
        // gives 10%.
        double pitch = (1 - req.Pitch) * 5 * -1;
        if (pitch > 100)
        {
            pitch = 100;
        }
        if (pitch < -100)
        {
            pitch = -100;
        }
        if (pitch != 0)
        {
            prosody.Add("pitch=\"" + pitch.ToString("0.##") + "%\"");
        }

        if (prosody.Count > 0)
        {
            var attributes = string.Join(" ", prosody);
            sb.Append("<prosody " + attributes + ">");
            sb.Append(text);
            sb.Append("</prosody>");
        }
        else
        {
            sb.Append(text);
        }
        sb.Append("</speak>");

        req.Annotation = sb.ToString();
        req.SsmlLength = sb.Length;
                   
        var input = new SynthesisInput()
        {
            Ssml = req.Annotation
        };

        // The first language code of the voice is sent alongside its name and gender.
        var voiceSelectionParams = new VoiceSelectionParams()
        {
            Name = voice.Name,
            LanguageCode = voice.LanguageCodes[0],
            SsmlGender = voice.SsmlGender,               
        };


        var audioConfig = new AudioConfig()
        {
            AudioEncoding = AudioEncoding.Linear16,
            SampleRateHertz = voice.NaturalSampleRateHertz,
        };

        var response = await _client.SynthesizeSpeechAsync(input, voiceSelectionParams, audioConfig);

        using var audio = new MemoryStream();
        response.AudioContent.WriteTo(audio);
        var bytes = audio.ToArray();            

        // The wave format must match the requested Linear16 encoding and sample rate, or playback
        // speed and pitch would be wrong.
        var ww = new naudio.WaveFormat(voice.NaturalSampleRateHertz, 16, 1);
        var bf = new naudio.BufferedWaveProvider(ww);
        bf.ReadFully = false;
        // Sizing the buffer to the audio length lets AddSamples take all of it; GetBuffer may be
        // longer, so only Length bytes are copied.
        bf.BufferLength = (int)audio.Length;
        bf.AddSamples(audio.GetBuffer(), 0, (int)audio.Length);
        req.Format = ww;
        req.Length = bf.BufferDuration;
        req.Audio = bytes;
        // OnRendered is raised once the audio is ready, whether or not playback follows.
        OnRendered(Registration.Attribute.Id);
        if (!req.SkipPlayback)
        {
            PlayBuffered(bf, req.DeviceId, req.Volume);
        }
    }

    private VoiceInfo _convertToDrasavexVoice(Google.Cloud.TextToSpeech.V1.Voice v)
    {
        // The Id joins name and gender, for example "en-US-X_FEMALE".
        return new VoiceInfo($"{v.Name}_{v.SsmlGender}",v.LanguageCodes[0],v, Registration.Attribute.Id,Registration.Attribute.Name);
    }
}
