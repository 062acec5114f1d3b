/*
 * Shows one dialogue choice as a ListView row with five columns: name, cost, Ignored flag,
 * SayInput flag and voice name. The voice is looked up through the catalog taken from the service
 * host. The row listens to both the choice and its current voice, so edits to either refresh the
 * columns. When an event arrives off the list's UI thread, the update is marshalled onto it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;

public class CharacterListItem : ListViewItem
{
	private readonly DialogueChoice _model;
	private AudioSource _voice;
	private readonly VoiceCatalog _voiceCatalog;

	public DialogueChoice Model => _model;

	public CharacterListItem(DialogueChoice model)
	{
		Tag = (_model = model);
		base.Text = _model.Name;
		base.SubItems.Add(_model.Cost.ToString());
		base.SubItems.Add(_model.Ignored ? "Enabled" : "Disabled");
		base.SubItems.Add(_model.SayInput ? "Enabled" : "Bot Only");
		// If no VoiceCatalog is registered, GetService returns null and the FindProfile call on
		// the next line throws.
		_voiceCatalog = HeadlessServiceHost.Services.GetService<VoiceCatalog>();
		_voice = _voiceCatalog.FindProfile(_model.Voice);
		base.SubItems.Add(_voice?.Name ?? string.Empty);
		if (_voice != null)
		{
			_voice.PropertyChanged += new PropertyChangedEventHandler(OnVoicePropertyChanged);
		}
		_model.PropertyChanged += new PropertyChangedEventHandler(OnModelPropertyChanged);
	}

	public void UnsubscribeVoice()
	{
		if (_voice != null)
		{
			_voice.PropertyChanged -= new PropertyChangedEventHandler(OnVoicePropertyChanged);
		}
	}

	public void UnsubscribeModel()
	{
		Model.PropertyChanged -= new PropertyChangedEventHandler(OnModelPropertyChanged);
	}

	private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// The voice is looked up again on every model change and the subscription moves from the
		// old voice to the new one, so the row follows a changed Voice. In the marshalled repeat
		// the lookup already matches _voice, so nothing is swapped a second time.
		AudioSource voice = _voiceCatalog.FindProfile(_model.Voice);
		if (voice != _voice)
		{
			if (_voice != null)
			{
				_voice.PropertyChanged -= new PropertyChangedEventHandler(OnVoicePropertyChanged);
			}
			if (voice != null)
			{
				voice.PropertyChanged += new PropertyChangedEventHandler(OnVoicePropertyChanged);
			}
			_voice = voice;
		}
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke((Action)delegate
			{
				OnModelPropertyChanged(sender, e);
			});
		}
		else
		{
			// Skips the update while the list has no window handle.
			if (!ListView.IsHandleCreated)
			{
				return;
			}
			base.SubItems[0].Text = _model.Name;
			base.SubItems[1].Text = _model.Cost.ToString();
			base.SubItems[2].Text = ((!_model.Ignored) ? "Disabled" : "Enabled");
			base.SubItems[3].Text = (_model.SayInput ? "Enabled" : "Bot Only");
			base.SubItems[4].Text = voice?.Name ?? string.Empty;
		}
	}

	private void OnVoicePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (ListView.InvokeRequired)
		{
			ListView.BeginInvoke((Action)delegate
			{
				OnVoicePropertyChanged(sender, e);
			});
		}
		else
		{
			base.SubItems[4].Text = _voice?.Name ?? string.Empty;
		}
	}
}
