/*
 * Shows a Replacement rule as one ListView row (an enabled label, the Replace text and the With
 * text) and refreshes that row whenever the rule raises PropertyChanged, until Detach
 * unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Speaker;

public class CommandListItem : ListViewItem
{
	private readonly Replacement _replacement;

	public Replacement CommandModel => _replacement;

	public void Detach()
	{
		_replacement.PropertyChanged -= OnReplacementChanged;
	}

	private void OnReplacementChanged(object sender, PropertyChangedEventArgs e)
	{
		// The event can arrive off the UI thread, so the handler re-posts itself to the list's
		// thread before touching any subitems.
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(() => OnReplacementChanged(sender, e)));
			return;
		}
		// Subitem 0 is the row's own Text, so the indexes follow the constructor's column order.
		ListViewItem.ListViewSubItemCollection subItems = base.SubItems;
		subItems[0].Text = (_replacement.Enabled ? Module.p<string>(-786469813) : Module.s<string>(2104186885));
		subItems[1].Text = _replacement.Replace;
		subItems[2].Text = _replacement.With;
	}

	public CommandListItem(Replacement rule)
	{
		_replacement = rule;
		base.Tag = rule;
		base.Text = (_replacement.Enabled ? Module.p<string>(-786469813) : Module.s<string>(2104186885));
		base.SubItems.Add(_replacement.Replace);
		base.SubItems.Add(_replacement.With);
		_replacement.PropertyChanged += OnReplacementChanged;
	}

}
