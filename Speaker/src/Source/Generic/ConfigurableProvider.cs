/*
 * Contract for a speech backend: check and open a connection, list voice profiles, reset, and
 * submit an audio clip, mostly as async tasks.
 */
using Newtonsoft.Json;
using Semver;
using Serilog;
using System.Collections.Generic;
using System.Speech.Synthesis;
using System.Threading.Tasks;

public interface
	IConnectorService
{
	Task<bool> CheckConnectionAsync();

	Task ConnectAsync();

	Task<List<VoiceProfile>> ListItemsAsync();

	void Reset();

	Task SubmitAsync( AudioClip clip );
}
