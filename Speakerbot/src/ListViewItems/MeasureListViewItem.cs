/// <summary>
/// Wraps a VoicePreset as a list row: the preset is kept in Tag and exposed as Measure, its name
/// becomes the item text, and pitch, rate and a formatted volume fill three further columns, set
/// once at construction and never refreshed.
/// </summary>
public class MeasureListViewItem : System.Windows.Forms.ListViewItem
{
	private readonly VoicePreset _preset;

	public VoicePreset Measure => _preset;

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public MeasureListViewItem(VoicePreset preset)
	{
		_preset = preset;
		((System.Windows.Forms.ListViewItem)this).Tag = preset;
		((System.Windows.Forms.ListViewItem)this).Text = preset.Name;
		((System.Windows.Forms.ListViewItem)this).SubItems.Add(preset.Pitch.ToString());
		((System.Windows.Forms.ListViewItem)this).SubItems.Add(preset.Rate.ToString());
		((System.Windows.Forms.ListViewItem)this).SubItems.Add(string.Format(Module.s<string>(1921521509), preset.Volume));
	}
}
