/*
 * Amazon Polly text-to-speech plugin using the US East 1 region. ListVoicesAsync fetches Polly's
 * voices and stores one entry per voice and engine pair in Entries. SpeakAsync reads the
 * AmazonVoiceBinding carried by a clip and wraps the text in SSML with optional rate and pitch. It
 * then requests 16 kHz PCM, stores the SSML, format, duration and bytes on the clip, and raises
 * OnRendered. Playback follows unless the clip asks to skip it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Amazon;
using Amazon.Runtime;
using Amazon.Polly;
using Amazon.Polly.Model;

[Service(Id = "amazonpolly", Name = "Amazon Polly", Version = "1.0.0", ValueType = typeof(AwsCredentials))]
public class AmazonPollyPlugin : WasapiAudioPlayer
{
    private readonly AwsCredentials mSettings;
    private readonly AmazonPollyClient mPolly;
    private List<Amazon.Polly.Model.Voice> mVoices;
    private readonly List<string> mFunnyTextToPrepend = new List<string> { "Howdy", "Yippiey skippy", "Hellooo", "Hey there", "Whazuuuuup" };

    public AmazonPollyPlugin(CredentialsBase b)
    {
        // A `CredentialsBase` of any other type makes the cast yield null, so the constructor
        // throws.
        mSettings = b as AwsCredentials;
        if (mSettings == null)
        {
            throw new ArgumentException("Invalid settings");
        }
        var iamUser = new BasicAWSCredentials(mSettings.AccessKeyId, mSettings.SecretAccessKey);
        mPolly = new AmazonPollyClient(iamUser, RegionEndpoint.USEast1);
    }

    private VoiceInfo CreateVoiceInfo(AmazonVoiceBinding a)
    {
        return new VoiceInfo(
            string.Concat(new string[] { "", a.Voice.LanguageName, " / ", a.Voice.Name, " (", a.Engine.Value, ")" }),
            a.Voice.LanguageCode.Value,
            a,
            Registration.Attribute.Id,
            Registration.Attribute.Name);
    }

    public override async Task<List<VoiceInfo>> ListVoicesAsync()
    {
        DescribeVoicesResponse response = await mPolly.DescribeVoicesAsync(new DescribeVoicesRequest(), default(CancellationToken)).ConfigureAwait(false);
        mVoices = response.Voices;
        Entries = new List<VoiceInfo>();
        // A voice supporting both standard and neural engines yields two entries whose names
        // differ only by the engine suffix in parentheses.
        IOrderedEnumerable<VoiceInfo> voices = mVoices
            .SelectMany(v => v.SupportedEngines, (v, engine) => new AmazonVoiceBinding(v, engine))
            .Select(v => CreateVoiceInfo(v))
            .OrderBy(v => v.Name);
        Entries.AddRange(voices);
        return Entries;
    }

    public override async Task SpeakAsync(VoiceClip args)
    {
        var voice = args.VoiceData as AmazonVoiceBinding;
        var request = new SynthesizeSpeechRequest();
        request.VoiceId = voice.Voice.Id;
        request.Engine = voice.Engine;
        request.OutputFormat = OutputFormat.Pcm;
        request.SampleRate = "16000";

        string text = args.Text;
        // Word normalization applies only to non-neural engines.
        if (!request.Engine.Equals(Engine.Neural))
        {
            text = TextNormalizer.TransformWords(text);
        }
        text = text.EscapeMarkup();

        var prosody = new List<string>();
        // The clip rate is scaled by 5 and clamped to ±100. For example, a rate of 4 gives "20%"
        // and 30 gives 150, which is clamped to "100%". A rate of 0 adds no attribute.
        double rate = args.Rate * 5.0;
        if (rate != 0.0)
        {
            if (rate < -100.0)
            {
                rate = -100.0;
            }
            else if (rate > 100.0)
            {
                rate = 100.0;
            }
            prosody.Add(string.Concat("rate=\"", rate.ToString("0"), "%\""));
        }

        if (!request.Engine.Equals(Engine.Neural))
        {
            // This equals (Pitch − 1) × 5, clamped to ±50 and used only for non-neural engines. A
            // pitch of 1 adds nothing, 3 gives "10%" and 20 gives 95, which is clamped to "50%".
            double pitch = (1.0 - args.Pitch) * 5.0 * -1.0;
            if (pitch != 0.0)
            {
                if (pitch < -50.0)
                {
                    pitch = -50.0;
                }
                else if (pitch > 50.0)
                {
                    pitch = 50.0;
                }
                prosody.Add(string.Concat("pitch=\"", pitch.ToString("0"), "%\""));
            }
        }

        var ssml = new StringBuilder();
        ssml.Append("<speak>");
        // A `prosody` element is emitted only when at least one attribute was produced.
        if (prosody.Count > 0)
        {
            string attributes = string.Join(" ", prosody);
            ssml.Append(string.Concat("<prosody ", attributes, ">"));
            ssml.Append(text);
            ssml.Append("</prosody>");
        }
        else
        {
            ssml.Append(text);
        }
        ssml.Append("</speak>");

        args.Annotation = ssml.ToString();
        // TextLength counts the raw input, while SsmlLength counts the whole markup sent to Polly.
        args.TextLength = args.Text.Length;
        args.SsmlLength = ssml.Length;
        request.TextType = TextType.Ssml;
        request.Text = args.Annotation;

        SynthesizeSpeechResponse response = await mPolly.SynthesizeSpeechAsync(request, default(CancellationToken));
        using (var stream = new MemoryStream())
        {
            await response.AudioStream.CopyToAsync(stream);
            byte[] buffer = stream.ToArray();
            // The format must match the request: 16000 Hz, 16-bit, mono PCM.
            var format = new WaveFormat(16000, 16, 1);
            var provider = new BufferedWaveProvider(format);
            // Sizing the buffer to the audio makes BufferDuration the clip length, so 32000 bytes
            // gives one second.
            provider.BufferLength = buffer.Length;
            // With ReadFully off, reads return only queued bytes, so playback ends when the buffer
            // drains instead of producing silence.
            provider.ReadFully = false;
            provider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);
            args.Format = format;
            args.Length = provider.BufferDuration;
            args.Audio = buffer;
            // Rendering is reported before the skip check, so it fires even when playback is
            // skipped.
            OnRendered(Registration.Attribute.Id);
            if (args.SkipPlayback)
            {
                return;
            }
            PlayBuffered(provider, args.DeviceId, args.Volume);
        }
    }
}
