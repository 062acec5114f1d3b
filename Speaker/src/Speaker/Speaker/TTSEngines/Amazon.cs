/*
 * Pairs an Amazon Polly voice with the synthesis engine used for it.
 */
using Amazon;
using Amazon.Polly;
using Amazon.Runtime;

public class AmazonVoiceBinding
{
	public Amazon.Polly.Model.Voice Voice;
	public Amazon.Polly.Engine Engine;
	public AmazonVoiceBinding(Amazon.Polly.Model.Voice voice, string engine)
	{
		this.Voice = voice;
		// Turns the engine name string into Polly's Engine constant.
		this.Engine = Amazon.Polly.Engine.FindValue(engine);
	}
}
