/*
 * Handles speech-engine events and the viewer and past-voice context menus for the main form.
 * Events that may arrive off the UI thread are passed to BeginInvoke through small handler objects
 * that carry the form and the session. SaveAudioFile writes a session's buffered audio to a
 * uniquely named WAV file and then clears the session's audio bytes and format. The viewer menu
 * handlers read the target Viewer from viewerMenu.Tag, and the past-voice handlers copy a selected
 * voice into the device registry for the current viewer.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using NAudio.Wave;
using Speaker.Enums;

public partial class MainForm : Form
{
private void RefreshSpeakers(object sender, EventArgs e)
{
RefreshVoiceLists();
}

private void LoadVoices(object sender, EventArgs e)
{
MainForm.VoiceTypeSelectionHandler handler = new MainForm.VoiceTypeSelectionHandler();
handler.Host = this;
handler.Sender = sender;
handler.Args = e;
// Off the UI thread, the handler's Handle is queued with BeginInvoke and this call returns without
// touching the list itself.
if (NeedsInvoke())
{
BeginInvoke(new Action(handler.Handle));
return;
}
// Each supported voice type goes through SetVoiceSelection before voiceTypes is bound as the
// list's data source.
EventSource.SupportedVoiceTypes.ForEach(new Action<VoiceType>(handler.SetVoiceSelection));
voiceListBox.DataSource = voiceTypes;
}

private void OnStateChanged(object sender, State state)
{
Console.WriteLine((object)state);
}

private void OnItemSelected(object sender, AudioSession session)
{
MainForm.CollectionAddHandler handler = new MainForm.CollectionAddHandler();
handler.Form = this;
handler.Item = session;
// BeginInvoke queues AddItem without waiting, so the event source carries on before the UI has
// changed.
BeginInvoke(new Action(handler.AddItem));
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void LogSelection(object sender, AudioSession session)
{
Log("", "" + GetClipVoiceName(session), null);
}

private void ScheduleSpeakerRefresh(object sender, AudioSession session)
{
MainForm.NodeBuilder builder = new MainForm.NodeBuilder();
builder.Form = this;
builder.Item = session;
BeginInvoke(new Action(builder.BuildNodes));
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void LogMessage(object sender, string message)
{
Log("", message, null);
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void SaveAudioFile(AudioSession session)
{
// Saving happens only when it is enabled and a folder is set, and CreateDirectory also covers a
// folder that already exists.
if (!settings.SaveAudio || string.IsNullOrEmpty(settings.AudioFolder))
{
return;
}
Directory.CreateDirectory(settings.AudioFolder);
object value = GetClipContext(session);
string typeName = value == null ? null : ReplaceByRegex(value.GetType().Name, "Report", "").ToLower();
// A session with no clip context is filed under the type name "unknown".
if (typeName == null)
{
typeName = "unknown";
}
// The name has no extension yet. Its timestamp has one-second resolution, so two clips saved in
// the same second would share a name, which the suffix loop below handles.
string path = Path.Combine(settings.AudioFolder, string.Format("{0}-{1}-{2}-{3}-{4}", new object[]
{
DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"),
typeName,
GetClipVoiceName(session),
GetClipVolume(session),
GetClipPitch(session)
}));
object data = GetClipContext(session);
MeasurementReport report = data as MeasurementReport;
if (report != null)
{
path = string.Concat(path, "-Name-", report.Unit.Name);
}
else
{
EventReport eventReport = data as EventReport;
if (eventReport != null)
{
path = string.Concat(path, "-Uuid-", ObjectToString(eventReport.EventData));
}
}
// Numbered suffixes are tried until one is free. For example, if base.wav and base-1.wav already
// exist, the file is written as base-2.wav.
if (File.Exists(path + ".wav"))
{
int index = 1;
string candidate = string.Format("{0}-{1}", path, index);
while (File.Exists(candidate + ".wav"))
{
index++;
candidate = string.Format("{0}-{1}", path, index);
}
path = candidate;
}
// The buffer is exactly the clip's size, and ReadFully is false so the provider returns 0 once it
// is drained. This lets CreateWaveFile stop rather than write silence without end.
BufferedWaveProvider provider = new BufferedWaveProvider(GetAudioWaveFormat(session));
provider.BufferLength = GetAudioBytes(session).Length;
provider.ReadFully = false;
provider.AddSamples(GetAudioBytes(session), 0, GetAudioBytes(session).Length);
WaveFileWriter.CreateWaveFile(path + ".wav", provider);
// Clearing the audio releases it, so the same session cannot be saved again afterwards.
SetAudioBytes(session, null);
SetAudioWaveFormat(session, null);
}

private void ScheduleVoiceUpdate(object sender, AudioSession session)
{
MainForm.ListItemRemovalLogger logger = new MainForm.ListItemRemovalLogger();
logger.Form = this;
logger.Item = session;
BeginInvoke(new Action(logger.LogRemoval));
}

private void LogPair(object sender, Tuple<string, string> pair)
{
Log(pair.Item1, pair.Item2, null);
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void Log(string source, string message, ReportBase report = null)
{
Serilog.Log.Information("{Type} {Message}", new object[] { source, message });
// Each call writes to Serilog and also appends an entry to voiceEntries.
voiceEntries.Add(new LogEntry(source, message, report));
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void OnIgnoredMenuClick(object sender, EventArgs e)
{
// Every viewer menu handler needs viewerMenu.Tag to hold the right-clicked Viewer and throws if it
// does not.
var viewer = viewerMenu.Tag as Viewer;
if(viewer == null)
{
throw new ArgumentNullException("");
}
// The flag is set to the opposite of the item's Checked state, so each click toggles it.
Catalog.SetIgnored(viewer, !ignoredMenuItem.Checked);
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void OnRegularMenuClick(object sender, EventArgs e)
{
var viewer = viewerMenu.Tag as Viewer;
if(viewer == null)
{
throw new ArgumentNullException("");
}
Catalog.SetRegular(viewer, !regularMenuItem.Checked);
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void OnForcedMenuClick(object sender, EventArgs e)
{
var viewer = viewerMenu.Tag as Viewer;
if(viewer == null)
{
throw new ArgumentNullException("");
}
Catalog.SetForced(viewer, !forcedMenuItem.Checked);
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void UpdateActiveVoice(object sender, EventArgs e)
{
var viewer = viewerMenu.Tag as Viewer;
if(viewer == null)
{
throw new ArgumentNullException("");
}
// A new DeviceSelectionForm is resolved from the service provider on each click, and details are
// refreshed only when the dialog returns true.
if(((IValueSource<DeviceSelectionForm>)serviceProvider.GetService(typeof(IValueSource<DeviceSelectionForm>))).Resolve().ShowDialogFor(this, viewer))
{
RefreshDetails();
}
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void OnNicknameMenuClick(object sender, EventArgs e)
{
string newName;
var viewer = viewerMenu.Tag as Viewer;
if(viewer == null)
{
throw new ArgumentNullException("");
}
newName = (new InputDialog()).Prompt(this, "", viewer.Nickname);
// A null prompt result leaves the nickname unchanged.
if(newName == null)
{
return;
}
Catalog.SetNickname(viewer, newName);
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void OnClearNicknameMenuClick(object sender, EventArgs e)
{
var viewer = viewerMenu.Tag as Viewer;
if(viewer == null)
{
throw new ArgumentNullException("");
}
// Passing null removes the nickname.
Catalog.SetNickname(viewer, null);
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void SyncVoiceSelection(object sender, EventArgs e)
{
// The handler acts only when exactly one item is selected.
if(pastVoicesListView.SelectedItems.Count != 1)
{
return;
}
var item = pastVoicesListView.SelectedItems[0] as ReferenceListItem;
if(item == null)
{
throw new ArgumentException("");
}
var viewer = _CurrentViewer();
// A new speaker named after the viewer gets the selected voice settings and replaces any existing
// voice assignment for that viewer.
var device = deviceRegistry.AddSpeaker("" + viewer.Name);
deviceRegistry.AddVoice(device, item.Reference.ToSettings());
viewer.Voice = device.Id;
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void ApplyVoiceSelection(object sender, EventArgs e)
{
if(pastVoicesListView.SelectedItems.Count != 1)
{
return;
}
var item = pastVoicesListView.SelectedItems[0] as ReferenceListItem;
if(item == null)
{
throw new ArgumentException("");
}
var viewer = _CurrentViewer();
Guid? voice = viewer.Voice;
// A viewer that already has a voice gets the settings added to that existing device. Otherwise
// this follows the same path as SyncVoiceSelection.
if(voice.HasValue)
{
deviceRegistry.AddVoiceById(viewer.Voice, item.Reference.ToSettings());
return;
}
var device = deviceRegistry.AddSpeaker("" + viewer.Name);
deviceRegistry.AddVoice(device, item.Reference.ToSettings());
viewer.Voice = device.Id;
}

[MethodImpl(MethodImplOptions.NoInlining)]
private void ClearPastVoices(object sender, EventArgs e)
{
if(pastVoicesListView.SelectedItems.Count != 1)
{
return;
}
if(!(pastVoicesListView.SelectedItems[0] is ReferenceListItem))
{
throw new ArgumentException("");
}
var viewer = _CurrentViewer();
// Only the selected item's type is checked, and then the current viewer's whole history is cleared
// and the list is emptied.
pastVoiceTracker.ClearPastVoicesFor(viewer);
pastVoicesListView.SelectedItems.Clear();
pastVoicesListView.Items.Clear();
}

private void OnPastVoicesMouseDown(object sender, MouseEventArgs e)
{
if(e.Button != MouseButtons.Right)
{
return;
}
var hitInfo = pastVoicesListView.HitTest(e.X, e.Y);
var viewer = _CurrentViewer();
// These items start hidden. Clear history shows only when the viewer has past voices. The add and
// make items and the separator show only when the click hits a ReferenceListItem, which is then
// stored in the menu's Tag.
addToViewerVoiceMenuItem.Visible = false;
makeViewerVoiceMenuItem.Visible = false;
menuSeparator.Visible = false;
int pastCount = pastVoiceTracker.GetPastVoicesCountFor(viewer);
clearHistoryMenuItem.Visible = (pastCount > 0);
var item = hitInfo.Item as ReferenceListItem;
if(item != null)
{
pastVoicesContextMenu.Tag = item;
addToViewerVoiceMenuItem.Visible = true;
makeViewerVoiceMenuItem.Visible = true;
menuSeparator.Visible = true;
clearHistoryMenuItem.Enabled = true;
}
pastVoicesContextMenu.Show(Cursor.Position);
}

private void OnSpokenListMouseDoubleClick(object sender, MouseEventArgs e)
{
// A double-click sends the selected report's Measurement back to SpeakRequest. If nothing is
// selected, or the report has no measurement, nothing happens.
var session = (spokenListBox.SelectedItem as ReportBase)?.Measurement;
if(session == null)
{
return;
}
EventSource.SpeakRequest(session);
}
}
