/// <summary>
/// Wraps an IBM Watson Text to Speech voice so it can be passed around.
/// </summary>
public class WatsonVoiceBinding
{
	public IBM.Watson.TextToSpeech.v1.Model.Voice Voice;
	public WatsonVoiceBinding(IBM.Watson.TextToSpeech.v1.Model.Voice voice)
	{
		this.Voice = voice;
	}
}
