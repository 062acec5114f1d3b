/*
 * Wraps one IBM Watson text-to-speech Voice in a holder object.
 */
using IBM.Watson.TextToSpeech.v1.Model;

public class
	WatsonVoiceHolder
{
	public WatsonVoiceHolder( Voice voice )
	{
		Voice = voice;
	}

	public Voice Voice;
}
