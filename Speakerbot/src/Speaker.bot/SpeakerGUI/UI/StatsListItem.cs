/*
 * Shows a speech preset as a list row with name, pitch, rate and a volume column prefixed with
 * "Bit:".
 */
using System.Windows.Forms;

public class StatsListItem : ListViewItem
{
	private readonly SpeechPreset _preset;

	public SpeechPreset Preset => _preset;

	public StatsListItem(SpeechPreset preset)
	{
		Tag = (_preset = preset);
		base.Text = _preset.Name;
		base.SubItems.Add(_preset.Pitch.ToString());
		base.SubItems.Add(_preset.Rate.ToString());
		base.SubItems.Add($"Bit:{_preset.Volume}");
	}
}
