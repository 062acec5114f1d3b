/*
 * Shows a voice command as a list row, with the command text in the first column and its voice's
 * name in the second. It listens for changes on both the command and its resolved voice. A command
 * change looks the voice up again, and all updates are posted onto the list view's thread.
 * DetachVoice drops both subscriptions.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class VoiceItemView : ListViewItem
{
	private readonly VoiceCommand _command;

	private DeviceModel _voice;

	private readonly SpeakerPersistence _presetStore;

	public VoiceCommand Voice => _command;

	public VoiceItemView(VoiceCommand command)
	{
		_presetStore = (SpeakerPersistence)Program.Services.GetService(typeof(SpeakerPersistence));
		_command = command;
		base.Tag = command;
		command.PropertyChanged += OnCommandPropertyChanged;
		base.Text = command.Command;
		// The lookup may find no speaker for the command's voice id, leaving the second column
		// empty.
		_voice = _presetStore.FindSpeakerInIds(_command.Voice);
		if (_voice != null)
		{
			_voice.PropertyChanged += OnVoicePropertyChanged;
		}
		SubItems.Add(_voice?.Name ?? string.Empty);
	}

	public void DetachVoice()
	{
		_command.PropertyChanged -= OnCommandPropertyChanged;
		if (_voice != null)
		{
			_voice.PropertyChanged -= OnVoicePropertyChanged;
		}
	}

	private void UpdateVoiceName(string propertyName)
	{
		// Changes may arrive on another thread, so BeginInvoke reruns this on the control's thread
		// without blocking.
		if (base.ListView.InvokeRequired)
		{
			base.ListView.BeginInvoke(new Action(() => UpdateVoiceName(propertyName)));
		}
		else
		{
			DeviceModel voice = _presetStore.FindSpeakerInIds(_command.Voice);
			// Subscriptions move only when the lookup returns a different voice, so renames of the
			// old voice stop updating this row.
			if (_voice != voice)
			{
				if (_voice != null)
				{
					_voice.PropertyChanged -= OnVoicePropertyChanged;
				}
				_voice = voice;
				if (_voice != null)
				{
					_voice.PropertyChanged += OnVoicePropertyChanged;
				}
			}
			base.SubItems[1].Text = voice?.Name ?? string.Empty;
			base.SubItems[0].Text = _command.Command;
		}
	}

	private void OnVoicePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (base.ListView.InvokeRequired)
		{
			base.ListView.BeginInvoke(new Action(() => OnVoicePropertyChanged(sender, e)));
		}
		else
		{
			base.SubItems[1].Text = _voice?.Name ?? string.Empty;
		}
	}

	private void OnCommandPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Any command change redoes the lookup, because the voice id itself may have changed.
		UpdateVoiceName(e.PropertyName);
	}
}
