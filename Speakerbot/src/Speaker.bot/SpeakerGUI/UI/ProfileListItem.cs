/*
 * Wraps a voice history entry as a ListView item and exposes it through Profile.
 */
using System.Windows.Forms;

public class ProfileListItem : ListViewItem
{
	private readonly VoiceHistoryStore.VoiceHistoryEntry _profile;

	public VoiceHistoryStore.VoiceHistoryEntry Profile => _profile;
}
