/// <summary>
/// List view row that exposes one voice history entry as its group.
/// </summary>
public class GroupListViewItem : System.Windows.Forms.ListViewItem
{
	private readonly VoiceHistory.VoiceEntry _group;

	public VoiceHistory.VoiceEntry Group => _group;
}
