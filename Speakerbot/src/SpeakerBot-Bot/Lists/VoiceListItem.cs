/*
 * Shows a voice command as a list row, with its text in the first column and the name of its
 * matched audio profile in the second. Both columns are kept current through property-change
 * events. The constructor looks up the profile through the service host and subscribes to both the
 * command and the profile. A change to the command re-runs the lookup and moves the profile
 * subscription. Unsubscribe detaches both handlers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Speaker;

public class VoiceListItem : ListViewItem
{
	private readonly VoiceCommand _voice;
	private AudioSource _command;

	private readonly VoiceCatalog _service;

	public VoiceCommand Model => _voice;

	public VoiceListItem(VoiceCommand model)
	{
		_voice = model;
		base.Tag = model;
		((ListViewItem)this).Text = model.Command;
		_service = (VoiceCatalog)HeadlessServiceHost.Services.GetService(typeof(VoiceCatalog));
		this._command = _service.FindProfile(_voice.Voice, Array.Empty<Guid?>());
		if (_command != null)
		{
			_command.PropertyChanged += OnCommandPropertyChanged;
		}
		// Leaves the second column blank when no profile matches.
		base.SubItems.Add(_command?.Name ?? string.Empty);
		_voice.PropertyChanged += OnVoicePropertyChanged;
	}

	public void Unsubscribe()
	{
		if (_command != null)
		{
			_command.PropertyChanged -= OnCommandPropertyChanged;
		}
		_voice.PropertyChanged -= OnVoicePropertyChanged;
	}

	private void OnVoiceChanged(string propertyName)
	{
		if (_voice == null)
		{
			return;
		}
		// Events may arrive off the UI thread, so the same call is re-posted to the list's thread.
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(() => OnVoiceChanged(propertyName)));
			return;
		}
		base.SubItems[0].Text = _voice.Command;
		AudioSource source = _service.FindProfile(_voice.Voice, Array.Empty<Guid?>());
		if (source == null)
		{
			if (_command != null)
			{
				_command.PropertyChanged -= OnCommandPropertyChanged;
				_command = null;
			}
		}
		else if (_command == null)
		{
			_command = source;
			_command.PropertyChanged += OnCommandPropertyChanged;
		}
		else if (!ReferenceEquals(source, _command))
		{
			_command.PropertyChanged -= OnCommandPropertyChanged;
			_command = source;
			_command.PropertyChanged += OnCommandPropertyChanged;
		}
		base.SubItems[1].Text = source?.Name ?? string.Empty;
	}

	private void OnCommandPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke(new Action(() => OnCommandPropertyChanged(sender, e)));
			return;
		}
		base.SubItems[1].Text = _command?.Name ?? string.Empty;
	}

	private void OnVoicePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		OnVoiceChanged(e.PropertyName);
	}

}
