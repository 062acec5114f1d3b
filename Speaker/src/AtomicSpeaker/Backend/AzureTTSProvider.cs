/*
 * Converts clip text to speech with the Azure Speech SDK and plays it through the inherited WASAPI
 * player. Listing fetches the subscription's voices, keeps the raw SDK list in Voices and
 * publishes wrapped, name-sorted entries. Speaking casts the clip's VoiceData back to an SDK voice
 * and builds SSML with optional prosody. It then synthesizes 48 kHz 16-bit mono PCM, stores it on
 * the clip and plays it unless playback is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;
using Serilog;
using Microsoft.CognitiveServices.Speech;
using static System.String;

#region Provider
[Service(
	Id = "azure",
	Name = "Azure Cognitive Services",
	Version = "1.0.0",
	ValueType = typeof(SubscriptionKeyCredentials))]
public class AzureVoiceProvider : WasapiAudioPlayer {
	private readonly SubscriptionKeyCredentials Settings;
	private List<Microsoft.CognitiveServices.Speech.VoiceInfo> Voices;

	public AzureVoiceProvider(CredentialsBase credentials) {
		// Any credentials that are not SubscriptionKeyCredentials, null included, are rejected
		// here, so later methods use Settings unchecked.
		Settings = credentials as SubscriptionKeyCredentials;
		if (Settings == null)
			throw new ArgumentException("Azure TTS Provider is missing settings");
	}

	private VoiceInfo CreateVoice(Microsoft.CognitiveServices.Speech.VoiceInfo info) {
		// Hyphens in the SDK name become spaces for display, and the raw SDK voice is passed along
		// with it.
		return new VoiceInfo("Azure " + info.Name.Replace("-", " "), info.Locale, info,
			Registration.Attribute.Id, Registration.Attribute.Name);
	}

	public override async Task<List<VoiceInfo>> ListVoicesAsync() {
		var Config = SpeechConfig.FromSubscription(
			Settings.SubscriptionKey, Settings.ServiceRegion);

		var Synthesizer = new SpeechSynthesizer(Config);
		var Result = await Synthesizer.GetVoicesAsync("");

		Voices = Result.Voices.ToList();

		var Sorted = Voices.Select(V => CreateVoice(V))
			.OrderBy(V => V.Name);
		// Entries is replaced rather than appended to, so repeated calls do not duplicate voices.
		Entries = new List<VoiceInfo>();
		Entries.AddRange(Sorted);
		return Entries;
	}

	public override async Task SpeakAsync(VoiceClip clip) {
		var Voice = clip.VoiceData as Microsoft.CognitiveServices.Speech.VoiceInfo;

		var Config = SpeechConfig.FromSubscription(
			Settings.SubscriptionKey, Settings.ServiceRegion);

		Config.SetSpeechSynthesisOutputFormat(SpeechSynthesisOutputFormat.Riff48Khz16BitMonoPcm);
		Config.SpeechSynthesisVoiceName = Voice.Name;

		// A null audio config stops the synthesizer from playing audio itself, so the result data
		// is read out below instead.
		var Synthesizer = new SpeechSynthesizer(Config, null /*AudioConfig*/);

		var Ssml = TextNormalizer.TransformWords(clip.Text).EscapeMarkup();
		var Builder = new List<string>();
		// The rate is scaled by five and clamped to -50..100 percent. For example, a clip rate of
		// 4 gives rate="20%", and zero adds no attribute.
		var Rate = clip.Rate * 5d;
		if (Rate != 0) {
			if (Rate < -50) Rate = -50;
			if (Rate > 100) Rate = 100;
			Builder.Add("rate=\"" + Rate.ToString("0") + "%\"");
		}
		// This equals (Pitch - 1) * 5 percent, clamped to ±50. A pitch of 1 adds nothing, and 3
		// gives pitch="10%".
		var Pitch = ((1d - clip.Pitch) * 5d) * -1;
		if (Pitch != 0) {
			if (Pitch < -50) Pitch = -50;
			if (Pitch > 50) Pitch = 50;
			Builder.Add("pitch=\"" + Pitch.ToString("0") + "%\"");
		}

		var Local = Voice.Locale;
		var Params = new StringBuilder();
		Params.Append($"<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xml:lang='{Local}'>");
		Params.Append($"<voice name='{Voice.ShortName}'>");
		if (Builder.Count > 0) {
			var Map = Join(" ", Builder);
			Params.Append($"<prosody {Map}>{Ssml}</prosody>");
		} else {
			Params.Append(Ssml);
		}
		Params.Append("</voice>");
		Params.Append("</speak>");

		// The SSML and lengths are set before synthesis, so they remain on the clip even if
		// synthesis throws.
		clip.Annotation = Params.ToString();
		clip.TextLength = clip.Text.Length;
		clip.SsmlLength = Params.Length;

		var Result = await Synthesizer.SpeakSsmlAsync(
			Params.ToString());

		// Any reason other than completed audio throws, and cancellation details are only logged
		// at debug level.
		if (Result.Reason != ResultReason.SynthesizingAudioCompleted) {
			if (Result.Reason == ResultReason.Canceled) {
				var Dtls = SpeechSynthesisCancellationDetails.FromResult(
					Result);
				Log.Debug("Speech synthesis canceled for voice " + clip.VoiceName + " (" + Voice.ShortName + ")");
				Log.Debug($"Cancelation Error Code: {Dtls.ErrorCode}");
				Log.Debug("Cancelation Error Details: " + Dtls.ErrorDetails);
			}
			throw new MessageException(
				$"Speech Synthesis for voice {clip.VoiceName} ({Registration.Attribute.Name}) failed ({Result.Reason})");
		}

		using (var Stream = AudioDataStream.FromResult(Result))
		using (var MSt = new MemoryStream()) {
			// This must match the Riff48Khz16BitMonoPcm output format set above, or playback runs
			// at the wrong speed.
			var SrcFmt = new WaveFormat(48000, 16, 1);
			var Buffer = new byte[16000];
			uint BytesRead = 0;

			while ((BytesRead =
				Stream.ReadData(Buffer)) > 0) {
				MSt.Write(
					Buffer, 0, (int)BytesRead);
			}

			if (MSt.GetBuffer().Length > 0)
				clip.Audio = MSt.ToArray();
			else {
				OnRendered(Registration.Attribute.Id);
				throw new MessageException("Unable to acquire stream for voice "
					+ clip.VoiceName + " (" + Registration.Attribute.Name + ")");
			}

			// The buffer is sized to the whole clip and ReadFully is off, so playback stops when
			// the samples end, and BufferDuration gives the clip length.
			var Buff = new BufferedWaveProvider(SrcFmt);
			Buff.BufferLength = clip.Audio.Length;
			Buff.ReadFully = false;
			Buff.AddSamples(
				MSt.GetBuffer(), 0, (int)MSt.Length);

			clip.Format = SrcFmt;
			clip.Length = Buff.BufferDuration;

			if (!clip.SkipPlayback)
				PlayBuffered(Buff, clip.DeviceId, clip.Volume);
		}
	}
}
#endregion
