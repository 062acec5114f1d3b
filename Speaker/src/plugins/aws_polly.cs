/*
 * Turns clip text into speech through the Amazon Polly service. ListItemsAsync fetches the voices
 * and publishes one profile per voice and engine pair in Tracks. SubmitAsync expects a clip bound
 * to one of those voices and wraps its title in SSML with rate and pitch taken from the clip. It
 * requests 16 kHz PCM and writes the audio's format, duration and bytes back onto the clip.
 */
using Amazon;
using Amazon.Polly;
using Amazon.Polly.Model;
using Amazon.Runtime;

using NAudio.Wave;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

[ServiceOption(
  Id = "amazonpolly",
  Name = "Amazon Polly",
  Description = "1.0.0",
  ValueType = typeof(AwsCredentials))]
public class PollyVoiceProvider : AudioPlugin
{
  readonly AwsCredentials Settings;

  readonly AmazonPollyClient Client;

  List<Voice> Voices;

  // https://docs.aws.amazon.com/polly/latest/dg/ntts-voices-main.html
  readonly List<string> NeuralVoices = new List<string> { "Joanna", "Salli", "Kimberly", "Kendra", "Ivy" };

  public PollyVoiceProvider(SettingsBase factory)
  {
    Settings = factory as AwsCredentials;

    // Any settings object other than AwsCredentials is rejected, so Settings is non-null
    // afterwards.
    if (Settings is null)
      throw new ArgumentException(nameof(factory));

    var credentials = new BasicAWSCredentials(Settings.AccessKeyId, Settings.SecretAccessKey);

    // The region is fixed to US East 1 whatever the settings hold.
    Client = new AmazonPollyClient(credentials, RegionEndpoint.USEast1);
  }

  VoiceProfile CreateVoiceProfile(PollyVoiceBinding binding)
  {
    return new VoiceProfile(binding.Voice.LanguageName + " / " + binding.Voice.Name + " (" + binding.Engine.Value + ")", binding.Voice.LanguageCode.Value, binding, Host.Descriptor.Id, Host.Descriptor.Name);
  }

  // https://docs.aws.amazon.com/polly/latest/dg/API_DescribeVoices.html
  public override async Task<List<VoiceProfile>> ListItemsAsync()
  {
    DescribeVoicesResponse response = await Client.DescribeVoicesAsync(new DescribeVoicesRequest()).ConfigureAwait(false);

    Voices = response.Voices;

    // Tracks is replaced rather than appended to, so repeated calls don't duplicate entries.
    Tracks = new List<VoiceProfile>();

    // one entry per voice and supported engine, in alphabetical order
    Tracks.AddRange(Voices
      .SelectMany(voice => voice.SupportedEngines, (voice, engine) => new PollyVoiceBinding(voice, engine))
      .Select(binding => CreateVoiceProfile(binding))
      .OrderBy(profile => profile.Name));

    return Tracks;
  }

  public override async Task SubmitAsync(AudioClip input)
  {
    // Precondition: the clip's voice is a binding produced by ListItemsAsync.
    var binding = input.Voice as PollyVoiceBinding;

    // https://docs.aws.amazon.com/polly/latest/dg/API_SynthesizeSpeech.html
    var request = new SynthesizeSpeechRequest();

    request.VoiceId = binding.Voice.Id;

    request.Engine = binding.Engine;

    request.OutputFormat = OutputFormat.Pcm;

    // fixed sample rate for PCM
    request.SampleRate = "16000";

    string finalText = input.Title;

    if (!request.Engine.Equals(Engine.Neural))
      finalText = SsmlTemplates.Apply(finalText);

    var attributes = new List<string>();

    // Rate is scaled by five and clamped to ±100 percent: rate 4 gives rate="20%", and rate -30
    // gives -150, clamped to -100.
    double prosody = input.Rate * 5;

    if (prosody != 0)
    {
      if (prosody < -100)
        prosody = -100;

      else if (prosody > 100)
        prosody = 100;

      attributes.Add("rate=\"" + prosody.ToString("0") + "%\"");
    }

    // pitch is only applied to voices of the standard engine
    if (!request.Engine.Equals(Engine.Neural))
    {
      // Equals (Volume - 1) * 5, clamped to ±50: volume 3 gives pitch="10%", while volume 1 gives
      // 0 and adds no attribute.
      double pitch = (1 - input.Volume) * 5 * -1;

      if (pitch < -50)
        pitch = -50;

      else if (pitch > 50)
        pitch = 50;

      if (pitch != 0)
        attributes.Add("pitch=\"" + pitch.ToString("0") + "%\"");
    }

    var builder = new StringBuilder();

    builder.Append("<speak>");

    if (attributes.Count > 0)
    {
      string prosodyAttributes = string.Join(" ", attributes);

      builder.Append("<prosody " + prosodyAttributes + ">");

      builder.Append(finalText);

      builder.Append("</prosody>");
    }
    else
    {
      builder.Append(finalText);
    }

    builder.Append("</speak>");

    input.Text = builder.ToString();

    input.Channel = input.Title.Length;

    input.SampleOffset = builder.Length;

    request.TextType = TextType.Ssml;

    request.Text = input.Text;

    SynthesizeSpeechResponse response = await Client.SynthesizeSpeechAsync(request);

    using (var stream = new MemoryStream())
    {
      await response.AudioStream.CopyToAsync(stream);

      // GetBuffer returns the stream's backing array, which can be longer than the data written,
      // so AddSamples copies only stream.Length bytes and BufferLength is sized to the array so
      // they fit.
      byte[] buffer = stream.GetBuffer();

      // create a wave format with the given sample rate
      var waveformat = new WaveFormat(16000, 16, 1);

      // add samples to a buffered output stream
      var provider = new BufferedWaveProvider(waveformat)
      {
        BufferLength = buffer.Length,

        ReadFully = false
      };

      provider.AddSamples(stream.GetBuffer(), 0, (int)stream.Length);

      // This 16 kHz, 16-bit mono format must match the SampleRate requested above, or playback
      // runs at the wrong speed.
      input.Format = waveformat;

      // BufferDuration follows BufferLength: 32000 bytes at 2 bytes per sample and 16000 samples
      // per second give one second.
      input.Length = provider.BufferDuration;

      input.Bytes = buffer;

      OnStateChanged(Host.Descriptor.Id);

      // Only clips not marked as streamed are played here; the others just keep the fields set
      // above.
      if (!input.IsStreamed)
        PlayBuffered(provider, input.GroupId, input.Speed);
    }
  }
}
