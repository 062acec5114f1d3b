using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Forms;
using Speaker.bot.Enums;

public partial class MainForm : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnGroupSelected(object b, TreeViewEventArgs x)
	{
		EventStringFilter filter = new MainForm.EventStringFilter();
		EventGroupNode node = x.Node as EventGroupNode;
		if (node == null)
		{
			return;
		}
		filter.EventType = node.EventType;
		foreach (object obj in this.eventList.Items)
		{
			((ScoredListItem)obj).Unsubscribe();
		}
		this.eventList.Items.Clear();
		List<ListViewItem> list = new List<ListViewItem>();
		foreach (WeightedEvent obj2 in this.settings.Events.EventStrings.Where(new Func<WeightedEvent, bool>(filter.MatchesEventType)))
		{
			list.Add(new ScoredListItem(obj2));
		}
		this.eventList.Items.AddRange(list.ToArray());
		this.weightTextBox.Text = Module.q<string>(-1457101266);
		this.autoSpeakCheck.Checked = false;
		this.valueTextBox.Text = string.Empty;
		this.removeButton.Visible = false;
		this.addButton.Visible = false;
		this.updateButton.Visible = false;
	}

	private void OnInputChanged(object b, EventArgs x)
	{
		float num;
		this.addButton.Visible = (!string.IsNullOrWhiteSpace(this.valueTextBox.Text) && (!string.IsNullOrWhiteSpace(this.weightTextBox.Text) && float.TryParse(this.weightTextBox.Text, out num)));
		this.updateButton.Visible = (this.eventList.SelectedItems.Count == 1 && this.addButton.Visible);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnAddClick(object b, EventArgs x)
	{
		EventGroupNode node = this.eventTree.SelectedNode as EventGroupNode;
		if (node == null)
		{
			return;
		}
		float num;
		float.TryParse(this.weightTextBox.Text, out num);
		WeightedEvent entry = new WeightedEvent(node.EventType, num, this.valueTextBox.Text, this.autoSpeakCheck.Checked);
		this.settings.Events.Add(entry);
		this.eventList.Items.Add(new ScoredListItem(entry));
		this.weightTextBox.Text = Module.t<string>(1272653207);
		this.valueTextBox.Text = string.Empty;
		this.eventList.SelectedItems.Clear();
		this.settings.Save();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnEventListSelectionChanged(object b, EventArgs x)
	{
		if (this.eventList.SelectedItems.Count != 1)
		{
			return;
		}
		ScoredListItem item = this.eventList.SelectedItems[0] as ScoredListItem;
		if (item == null)
		{
			throw new Exception(Module.t<string>(-1982171259));
		}
		this.eventList.Items.Remove(item);
		this.settings.Events.Remove(item.Entry);
		this.settings.Save();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnEventListKeyDown(object b, KeyEventArgs x)
	{
		if (x.KeyCode == Keys.Delete)
		{
			if (this.eventList.SelectedItems.Count != 1)
			{
				return;
			}
			ScoredListItem item = this.eventList.SelectedItems[0] as ScoredListItem;
			if (item == null)
			{
				throw new Exception(Module.p<string>(-804583709));
			}
			int index = item.Index;
			this.eventList.Items.RemoveAt(index);
			this.settings.Events.Remove(item.Entry);
			this.settings.Save();
			if (index >= this.eventList.Items.Count)
			{
				index--;
			}
			if (index >= 0)
			{
				this.eventList.Items[index].Selected = true;
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnUpdateClick(object b, EventArgs x)
	{
		if (this.eventList.SelectedItems.Count != 1)
		{
			return;
		}
		ScoredListItem item = this.eventList.SelectedItems[0] as ScoredListItem;
		if (item == null)
		{
			throw new Exception(Module.r<string>(-1912159009));
		}
		float weight;
		float.TryParse(this.weightTextBox.Text, out weight);
		item.Entry.Weight = weight;
		item.Entry.Enabled = this.autoSpeakCheck.Checked;
		item.Entry.String = this.valueTextBox.Text;
		this.settings.Events.Refresh(item.Entry.Type);
		this.settings.Save();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ShowSelectedEntry(object b, EventArgs x)
	{
		if (this.eventList.SelectedItems.Count != 1)
		{
			this.updateButton.Visible = false;
			this.removeButton.Visible = false;
			return;
		}
		ScoredListItem item = this.eventList.SelectedItems[0] as ScoredListItem;
		if (item == null)
		{
			throw new Exception(Module.r<string>(-1912159009));
		}
		this.weightTextBox.Text = item.Entry.Weight.ToString(Module.q<string>(-1457101266));
		this.autoSpeakCheck.Checked = item.Entry.Enabled;
		this.valueTextBox.Text = item.Entry.String;
		this.updateButton.Visible = true;
		this.removeButton.Visible = true;
	}
}
