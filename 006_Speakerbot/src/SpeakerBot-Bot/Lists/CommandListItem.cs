using System;
using System.ComponentModel;
using System.Windows.Forms;

using Speaker;

public class CommandListItem : ListViewItem
{
	private readonly Replacement _vote;

	public Replacement CommandModel => _vote;

	public void Detach()
	{
		_vote.PropertyChanged -= OnVoteCommandChanged;
	}

	private void OnVoteCommandChanged(object sender, PropertyChangedEventArgs e)
	{
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(() => OnVoteCommandChanged(sender, e)));
			return;
		}
		ListViewItem.ListViewSubItemCollection subItems = base.SubItems;
		subItems[0].Text = (_vote.Enabled ? Module.p<string>(-786469813) : Module.s<string>(2104186885));
		subItems[1].Text = _vote.Replace;
		subItems[2].Text = _vote.With;
	}

	public CommandListItem(Replacement rule)
	{
		_vote = rule;
		base.Tag = rule;
		base.Text = (_vote.Enabled ? Module.p<string>(-786469813) : Module.s<string>(2104186885));
		base.SubItems.Add(_vote.Replace);
		base.SubItems.Add(_vote.With);
		_vote.PropertyChanged += OnVoteCommandChanged;
	}

}
