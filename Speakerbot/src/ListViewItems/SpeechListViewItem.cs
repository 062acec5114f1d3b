/// <summary>
/// Shows a Character as a list row of name, cost, ignored flag, say-input flag and speaker name,
/// and keeps it current by listening to PropertyChanged on both the character and the speaker
/// device resolved from its Voice. Entry changes rewrite all five columns and move the speaker
/// subscription when the resolved device differs; speaker changes rewrite only the last column.
/// Handlers raised off the UI thread re-post themselves through the ListView. Owners call
/// UnsubscribeEntry and UnsubscribeSpeaker when discarding the row so the models stop holding it.
/// </summary>
public class SpeechListViewItem : System.Windows.Forms.ListViewItem
{
	private readonly Character _entry;

	private DeviceModel _speaker;

	private readonly SpeakerPersistence _speakerService;

	public Character Entry => _entry;

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public SpeechListViewItem(Character entry)
	{
		_speakerService = (SpeakerPersistence)Program.Services.GetService(typeof(SpeakerPersistence));
		_entry = entry;
		((System.Windows.Forms.ListViewItem)this).Tag = entry;
		entry.PropertyChanged += OnEntryChanged;
		((System.Windows.Forms.ListViewItem)this).Text = entry.Name;
		((System.Windows.Forms.ListViewItem)this).SubItems.Add(entry.Cost.ToString());
		((System.Windows.Forms.ListViewItem)this).SubItems.Add(entry.Ignored ? Module.s<string>(-60835666) : Module.s<string>(-886222184));
		((System.Windows.Forms.ListViewItem)this).SubItems.Add(entry.SayInput ? Module.s<string>(1498925964) : Module.s<string>(-1618012096));
		// No matching device gives null, leaving the speaker column empty and no speaker
		// subscription.
		_speaker = _speakerService.FindSpeakerInIds(_entry.Voice);
		if (_speaker != null)
		{
			_speaker.PropertyChanged += OnSpeakerChanged;
		}
		((System.Windows.Forms.ListViewItem)this).SubItems.Add(_speaker?.Name ?? string.Empty);
	}

	public void UnsubscribeSpeaker()
	{
		if (_speaker != null)
		{
			_speaker.PropertyChanged -= OnSpeakerChanged;
		}
	}

	public void UnsubscribeEntry()
	{
		Entry.PropertyChanged -= OnEntryChanged;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void OnEntryChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// BeginInvoke queues the same call with the original arguments on the UI thread and
		// returns at once, so the update runs later.
		if (((System.Windows.Forms.Control)((System.Windows.Forms.ListViewItem)this).ListView).InvokeRequired)
		{
			((System.Windows.Forms.ListViewItem)this).ListView.BeginInvoke((System.Delegate)(object)new System.Action(delegate
			{
				OnEntryChanged(sender, e);
			}));
		}
		else
		{
			((System.Windows.Forms.ListViewItem)this).SubItems[0].Text = _entry.Name;
			((System.Windows.Forms.ListViewItem)this).SubItems[1].Text = _entry.Cost.ToString();
			((System.Windows.Forms.ListViewItem)this).SubItems[2].Text = _entry.Ignored ? Module.s<string>(1498925964) : Module.s<string>(-444591256);
			((System.Windows.Forms.ListViewItem)this).SubItems[3].Text = _entry.SayInput ? Module.s<string>(178149218) : Module.s<string>(270213334);
			DeviceModel speaker = _speakerService.FindSpeakerInIds(_entry.Voice);
			// Cases: device gone drops the old subscription, first match subscribes, a different
			// device moves the subscription, and the same device keeps it so it is never added
			// twice.
			if (speaker == null)
			{
				if (_speaker != null)
				{
					_speaker.PropertyChanged -= OnSpeakerChanged;
					_speaker = null;
				}
			}
			else if (_speaker == null)
			{
				_speaker = speaker;
				_speaker.PropertyChanged += OnSpeakerChanged;
			}
			else if (speaker != _speaker)
			{
				_speaker.PropertyChanged -= OnSpeakerChanged;
				_speaker = speaker;
				_speaker.PropertyChanged += OnSpeakerChanged;
			}
			((System.Windows.Forms.ListViewItem)this).SubItems[4].Text = speaker?.Name ?? string.Empty;
		}
	}

	private void OnSpeakerChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (((System.Windows.Forms.Control)((System.Windows.Forms.ListViewItem)this).ListView).InvokeRequired)
		{
			((System.Windows.Forms.ListViewItem)this).ListView.BeginInvoke((System.Delegate)(object)new System.Action(delegate
			{
				OnSpeakerChanged(sender, e);
			}));
		}
		else
		{
			((System.Windows.Forms.ListViewItem)this).SubItems[4].Text = _speaker?.Name ?? string.Empty;
		}
	}
}
