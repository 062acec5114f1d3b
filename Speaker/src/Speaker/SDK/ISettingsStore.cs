/*
 * Contract for a speech service: log in and out, list voices, speak a clip, check or stop
 * playback, count voices and detach event handlers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public interface ISettingsStore
{
	Task<bool> LoginAsync();
	Task LogoutAsync();
	Task<List<VoiceInfo>> ListVoicesAsync();
	void Stop();
	bool IsPlaying();
	int VoiceCount();
	void RemoveRenderedHandler(System.EventHandler<string> handler);
	void RemovePlaybackStartedHandler(System.EventHandler<string> handler);
	void RemovePlaybackEndedHandler(System.EventHandler<string> handler);
	Task SpeakAsync(VoiceClip ctx);
}
