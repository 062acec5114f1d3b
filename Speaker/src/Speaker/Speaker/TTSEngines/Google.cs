/*
 * Wraps a Google Cloud Text-to-Speech voice so it can be passed around.
 */
using Google.Cloud.TextToSpeech.V1;

public class GoogleVoiceBinding
{
	public Google.Cloud.TextToSpeech.V1.Voice Voice;
	public GoogleVoiceBinding(Google.Cloud.TextToSpeech.V1.Voice voice)
	{
		this.Voice = voice;
	}
}
