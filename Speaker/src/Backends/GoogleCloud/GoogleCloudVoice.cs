/*
 * Wraps one Google Cloud text-to-speech Voice in a holder object.
 */
using Google.Cloud.TextToSpeech.V1;

public class
	GoogleVoiceHolder
{
	public GoogleVoiceHolder( Google.Cloud.TextToSpeech.V1.Voice voice )
	{
		Voice = voice;
	}

	public Voice Voice;
}
