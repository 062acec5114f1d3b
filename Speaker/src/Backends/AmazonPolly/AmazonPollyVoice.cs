/*
 * Pairs a Polly voice with an engine. The engine is resolved from its string name through the
 * SDK's Engine.FindValue.
 */
using Amazon.Polly;
using Amazon.Polly.Model;

public class
	PollyVoiceBinding
{
	public PollyVoiceBinding( Amazon.Polly.Model.Voice voice, string engine )
	{
		Voice = voice;
		Engine = FindEngine( engine );
	}

	internal static Amazon.Polly.Engine FindEngine( string engine )
	{
		return Amazon.Polly.Engine.FindValue( engine );
	}

	public Amazon.Polly.Model.Voice Voice;

	public Amazon.Polly.Engine Engine;
}
