/*
 * Shows one ChatCommandOptions rule as a list view row, refreshing its three cells from Enabled,
 * Replace and With whenever the rule raises PropertyChanged, on the list's UI thread.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public class ReplacementRuleListItem : ListViewItem
{
	private readonly ChatCommandOptions _rule;

	public ChatCommandOptions Rule => _rule;

	public void DetachRule()
	{
		// Unhooks the change handler, so later edits to the rule no longer rewrite this row.
		Rule.PropertyChanged -= OnRulePropertyChanged;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnRulePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (base.ListView.InvokeRequired)
		{
			base.ListView.BeginInvoke(new Action(() => OnRulePropertyChanged(sender, e)));
		}
		else
		{
			base.SubItems[0].Text = (_rule.Enabled ? _2iLIUH056KMTa4j6HFASg._dIU02RiysGkYpFahdOmSqLw1uKPa(571425615) : _2iLIUH056KMTa4j6HFASg._oYLI6ZPWNFE0VikKt4nLZyLTKeT(-50201009));
			base.SubItems[1].Text = _rule.Replace;
			base.SubItems[2].Text = _rule.With;
		}
	}
}
