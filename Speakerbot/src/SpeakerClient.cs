/*
 * Handles speaker, voice and log events for the form and writes speech audio to disk. Event
 * handlers that change lists wrap the form and the item in a small helper object and run it on the
 * UI thread through Invoke. Log entries go both to Serilog and to the form's userItems collection.
 * The context menu handlers need a ChatUser in contextMenu.Tag and change that viewer's flags or
 * nickname through catalog. The voice list handlers need exactly one ProfileListItem2 and attach
 * its voice to the selected viewer's profile, creating a profile when the viewer has none.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using NAudio.Wave;
using Serilog;
using Speaker.Enums;
using Color = System.Drawing.Color;
using Timer = System.Windows.Forms.Timer;

public partial class MainForm2 : Form
{
    private void OnStateChanged(object sender, State state) => SetState(state);

    /// <summary>
    /// Control.Invoke blocks until the delegate has run on the thread that owns the form, so the
    /// item is added before this handler returns.
    /// </summary>
    private void OnSpeakerSelected(object sender, MeasurementItem item)
    {
        var action = new ListAddAction();
        action.Owner = this;
        action.Item = item;
        Invoke(new Action(action.AddToVoiceList));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LogSpeakerEvent(object sender, MeasurementItem item)
    {
        // The message is prefixed with " - " and the entry is typed "Speak".
        AddLogEntry("Speak", " - " + item.Message, null);
    }

    private void OnSpeakerActivated(object sender, MeasurementItem item)
    {
        var closure = new ActivatedClosure();
        closure.Owner = this;
        closure.Source = item;
        Invoke(new Action(closure.BuildVoiceTree));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnLogMessage(object sender, string message)
    {
        AddLogEntry("Log", message, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SaveSpeechAudio(MeasurementItem item)
    {
        // Nothing is written unless saving is switched on and a folder is set.
        if (settings.SaveAudio is false)
            return;

        if (string.IsNullOrEmpty(settings.AudioFolder))
            return;

        // CreateDirectory does nothing if the folder already exists.
        Directory.CreateDirectory(settings.AudioFolder);

        // The context type name loses "Context" and is lowercased, so SpeechContext becomes
        // "speech". A null context gives "unknown".
        string kind = item.Context?.GetType().Name.Replace("Context", "").ToLower() ?? "unknown";

        // The base path has no extension yet. The timestamp uses underscores inside it and hyphens
        // between fields, in the pattern timestamp-kind-login-displayname-rewardid.
        string y = Path.Combine(settings.AudioFolder, string.Format("{0}-{1}-{2}-{3}-{4}", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), kind, item.Login, item.DisplayName, item.RewardId));

        object context = item.Context;

        if (context is SpeechContext speechContext)
            y = y + "-Name-" + speechContext.User.Name;

        if (context is EventContext eventContext)
            y = y + "-Uuid-" + eventContext.EventId.ToString();

        // If base.wav exists, base-1.wav, base-2.wav and so on are tried, and the first free name
        // is used.
        if (File.Exists(y + ".wav"))
        {
            int i = 1;
            string file = string.Format("{0}-{1}", y, i);

            while (File.Exists(file + ".wav"))
            {
                i++;
                file = string.Format("{0}-{1}", y, i);
            }

            y = file;
        }

        // The buffer is sized to the whole clip. With ReadFully false, Read returns 0 once the
        // buffer is empty, so CreateWaveFile stops. With true it would pad with silence and never
        // end.
        var audio = new BufferedWaveProvider(item.WaveFormat);
        audio.BufferLength = item.Audio.Length;
        audio.ReadFully = false;
        audio.AddSamples(item.Audio, 0, item.Audio.Length);

        WaveFileWriter.CreateWaveFile(y + ".wav", audio);
        // The item holds no audio afterwards, so a second call for the same item would fail at
        // item.Audio.Length.
        item.Audio = null;
        item.WaveFormat = null;
    }

    private void OnSpeakerRemoved(object sender, MeasurementItem item)
    {
        var logger = new ListBoxLogger();
        logger.Owner = this;
        logger.Source = item;
        Invoke(new Action(logger.Execute));
    }

    private void LogTupleMessage(object sender, Tuple<string, string> message)
    {
        AddLogEntry(message.Item1, message.Item2, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AddLogEntry(string type, string message, ChannelInfo channel = null)
    {
        // Type and message are logged as structured properties.
        Log.Information("{Type} {Message}", type, message);

        userItems.Add(new LogEntry(type, message, channel));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnSpeakerMenuOpening(object sender, EventArgs x)
    {
        // The handler throws if the menu's Tag is not a ChatUser. The flag passed is the negation
        // of the item's current Checked state.
        var viewer = contextMenu.Tag as ChatUser;

        if (viewer is null)
            throw new TargetException(nameof(viewer));

        catalog.SetIgnored(viewer, !ignoredMenuItem.Checked);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnVoiceMenuOpening(object sender, EventArgs x)
    {
        var viewer = contextMenu.Tag as ChatUser;

        if (viewer is null)
            throw new TargetException(nameof(viewer));

        catalog.SetRegular(viewer, !assignItem.Checked);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnUnassignClick(object sender, EventArgs x)
    {
        var viewer = contextMenu.Tag as ChatUser;

        if (viewer is null)
            throw new TargetException(nameof(viewer));

        catalog.SetForced(viewer, !forcedMenuItem.Checked);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RefreshSpeakerMenu(object sender, EventArgs x)
    {
        var viewer = contextMenu.Tag as ChatUser;

        if (viewer is null)
            throw new TargetException(nameof(viewer));

        // The ServiceLocator is fetched and cast on every click. Viewer details are refreshed only
        // if the edit dialog returns true.
        var locator = (ServiceLocator)serviceProvider.GetService(typeof(ServiceLocator));

        if (locator.GetDialogs().EditViewer(this, viewer))
            RefreshViewerDetails();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRenameVoice(object sender, EventArgs x)
    {
        var viewer = contextMenu.Tag as ChatUser;

        if (viewer is null)
            throw new TargetException(nameof(viewer));

        var dialog = new InputDialog();
        // A null result means the prompt was cancelled and nothing changes. An empty string is
        // still stored.
        string nickname = dialog.Prompt(this, "Nickname", viewer.Nickname);

        if (nickname is null)
            return;

        catalog.SetNickname(viewer, nickname);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnClearAssignment(object sender, EventArgs x)
    {
        var viewer = contextMenu.Tag as ChatUser;

        if (viewer is null)
            throw new TargetException(nameof(viewer));

        // Passing null as the nickname clears it.
        catalog.SetNickname(viewer, null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void AssignSelectedVoice(object sender, EventArgs x)
    {
        ProfileListItem2? item;
        // Zero or several list items leave the method silently. A single item that is not a
        // ProfileListItem2 throws.
        if (viewerList.Items.Count != 1)
            return;

        item = viewerList.Items[0] as ProfileListItem2;

        if (item is null)
            throw new InvalidOperationException(nameof(item));

        var viewer = GetSelectedViewer();
        // A new profile named "User - " plus the viewer name gets the item's voice, and its Id
        // becomes the viewer's Voice. Any earlier value is overwritten.
        var profile = deviceRegistry.CreateProfile("User - " + viewer.Name);
        deviceRegistry.AddVoiceToProfile(profile, item.Voice.ToProfileVoice());
        viewer.Voice = profile.Id;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RestoreAssignment(object sender, EventArgs x)
    {
        ProfileListItem2? item;
        if (viewerList.Items.Count != 1)
            return;

        item = viewerList.Items[0] as ProfileListItem2;

        if (item is null)
            throw new InvalidOperationException(nameof(item));

        var viewer = GetSelectedViewer();

        // If the viewer already has a profile, the voice is added to it and no profile is created.
        if (viewer.Voice.HasValue)
        {
            deviceRegistry.AddVoiceToProfileById(viewer.Voice, item.Voice.ToProfileVoice());
            return;
        }

        var profile = deviceRegistry.CreateProfile("User - " + viewer.Name);
        deviceRegistry.AddVoiceToProfile(profile, item.Voice.ToProfileVoice());
        viewer.Voice = profile.Id;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateVoiceMenuState(object sender, EventArgs x)
    {
        if (viewerList.Items.Count != 1)
            return;

        if (!(viewerList.Items[0] is ProfileListItem2))
            throw new InvalidOperationException(nameof(ProfileListItem2));

        var viewer = GetSelectedViewer();
        // The viewer's voice history is cleared before the list items and groups are emptied.
        _BLKt62vTC3FApLMFxzNlxNcLAST.ClearPastVoicesFor(viewer);

        viewerList.Items.Clear();
        viewerList.Groups.Clear();
    }

    private void OnVoiceListMouseDown(object sender, MouseEventArgs e)
    {
        // Only a right click opens the menu.
        if (e.Button != MouseButtons.Right)
            return;

        var hit = viewerList.HitTest(e.X, e.Y);
        var viewer = GetSelectedViewer();

        // The item-specific entries are hidden first and reappear only when the click hit a
        // ProfileListItem2.
        renameItem.Visible = false;
        deleteItem.Visible = false;
        menuSeparator.Visible = false;

        var past = _BLKt62vTC3FApLMFxzNlxNcLAST.GetPastVoicesCountFor(viewer);

        // The clear-history entry is shown only when the viewer has at least one past voice.
        clearHistoryItem.Visible = (past > 0);

        var item = hit.Item as ProfileListItem2;

        if (item is not null)
        {
            voiceMenu.Tag = item;

            renameItem.Visible = true;
            deleteItem.Visible = true;
            menuSeparator.Visible = true;

            // Enabled is only ever set to true here. This method never resets it to false.
            clearHistoryItem.Enabled = true;
        }

        voiceMenu.Show(Cursor.Position);
    }

    private void SpeakerList_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // A double-click on anything other than a MeasurementItem does nothing. Otherwise the item
        // is sent to catalog2 to be spoken.
        var item = speakerList.SelectedItem as MeasurementItem;

        if (item is null)
            return;

        catalog2.SpeakRequest(item);
    }
}
