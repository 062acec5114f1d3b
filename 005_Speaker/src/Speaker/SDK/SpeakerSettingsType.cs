using System.Collections.Generic;
using System.Threading.Tasks;

public interface ISettingsStore
{
	Task<bool> ValidateAsync();
	Task InitializeAsync();
	Task<List<Voice>> ListServicesAsync();
	void ClearPastItems();
	Task SaveAsync(VoiceClip ctx);
}
