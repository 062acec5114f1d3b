/*
 * Keeps ListView rows in step with model objects: a voice command with its speech profile, a
 * filter rule, and a weighted entry. Each row holds its model and refreshes its sub-item columns
 * from PropertyChanged handlers. A handler called off the UI thread reposts itself to the owning
 * ListView with BeginInvoke and updates the cells only once it runs there. Detach removes the
 * row's handlers from its models.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class VoiceListItem : ListViewItem
{
	private readonly VoiceCommand _voiceCommand;

	private SpeechProfile _profile;

	private readonly ProfileStore _profileStore;

	public VoiceCommand Model => _voiceCommand;

	/// <summary>
	/// Column 0 shows the command text and column 1 the name of the profile found for the command's
	/// Voice, or empty when none is found.
	/// </summary>
	public VoiceListItem(VoiceCommand b)
	{
		base.Text = b.Command;
		base.Tag = b;
		_profileStore = Program.Services.GetService<ProfileStore>();
		_voiceCommand = b;
		_profile = _profileStore.FindProfileByIds(_voiceCommand.Voice, Array.Empty<Guid?>());
		if (_profile != null)
		{
			_profile.PropertyChanged += new PropertyChangedEventHandler(OnProfilePropertyChanged);
		}
		b.PropertyChanged += new PropertyChangedEventHandler(OnCommandPropertyChanged);
		SubItems.Add(_profile?.Name ?? string.Empty);
	}

	/// <summary>
	/// Removes the handlers this row attached, so the command and profile stop calling into a row
	/// that is no longer shown.
	/// </summary>
	public void Detach()
	{
		if (_profile != null)
		{
			_profile.PropertyChanged -= new PropertyChangedEventHandler(OnProfilePropertyChanged);
		}
		_voiceCommand.PropertyChanged -= new PropertyChangedEventHandler(OnCommandPropertyChanged);
	}

	private void RefreshVoice(string b)
	{
		if (_voiceCommand == null)
		{
			return;
		}
		// Handlers may fire on any thread, so the same call is queued to the UI thread and this
		// call returns at once.
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(delegate
			{
				RefreshVoice(b);
			}));
			return;
		}
		SubItems[0].Text = _voiceCommand.Command;
		// Looks the profile up again because the command's Voice may now point elsewhere. The
		// branches below keep a handler on the current profile alone, dropping it from a profile
		// no longer used.
		SpeechProfile profile = _profileStore.FindProfileByIds(_voiceCommand.Voice, Array.Empty<Guid?>());
		if (profile == null)
		{
			if (_profile != null)
			{
				_profile.PropertyChanged -= new PropertyChangedEventHandler(OnProfilePropertyChanged);
				_profile = null;
			}
		}
		else if (_profile == null)
		{
			_profile = profile;
			_profile.PropertyChanged += new PropertyChangedEventHandler(OnProfilePropertyChanged);
		}
		else if (profile != _profile)
		{
			_profile.PropertyChanged -= new PropertyChangedEventHandler(OnProfilePropertyChanged);
			_profile = profile;
			_profile.PropertyChanged += new PropertyChangedEventHandler(OnProfilePropertyChanged);
		}
		SubItems[1].Text = profile?.Name ?? string.Empty;
	}

	private void OnProfilePropertyChanged(object b, PropertyChangedEventArgs x)
	{
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(delegate
			{
				OnProfilePropertyChanged(b, x);
			}));
		}
		else
		{
			SubItems[1].Text = _profile?.Name ?? string.Empty;
		}
	}

	private void OnCommandPropertyChanged(object b, PropertyChangedEventArgs x)
	{
		RefreshVoice(x.PropertyName);
	}
}
public class FilterRuleListItem : ListViewItem
{
	private readonly FilterRule _rule;

	public FilterRule Model => _rule;

	public void Detach()
	{
		Model.PropertyChanged -= new PropertyChangedEventHandler(OnRulePropertyChanged);
	}

	private void OnRulePropertyChanged(object b, PropertyChangedEventArgs x)
	{
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(delegate
			{
				OnRulePropertyChanged(b, x);
			}));
		}
		else
		{
			SubItems[0].Text = (_rule.Enabled ? "Yes" : "No");
			SubItems[1].Text = _rule.Replace;
			SubItems[2].Text = _rule.With;
		}
	}
}
public class WeightListItem : ListViewItem
{
	private readonly EntryData _entry;

	public EntryData Model => _entry;

	public void Detach()
	{
		Model.PropertyChanged -= new PropertyChangedEventHandler(OnEntryPropertyChanged);
	}

	private void OnEntryPropertyChanged(object b, PropertyChangedEventArgs x)
	{
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(delegate
			{
				OnEntryPropertyChanged(b, x);
			}));
		}
		else
		{
			// "n2" gives two decimals with grouping, so 1234.5 shows as "1,234.50" under a culture
			// that uses commas.
			SubItems[0].Text = _entry.Weight.ToString("n2");
			SubItems[1].Text = (_entry.Enabled ? "Yes" : "No");
			SubItems[2].Text = _entry.String;
		}
	}
}
