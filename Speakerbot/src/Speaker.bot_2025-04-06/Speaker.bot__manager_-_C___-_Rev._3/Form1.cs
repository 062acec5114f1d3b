/*
 * Nested helper classes of MainForm2 that carry captured state into event handlers, UI-thread
 * callbacks and voice-matching predicates. A participant property change writes into that
 * participant's DataRow. If it is raised off the UI thread, it is first queued back to the UI
 * thread through UpdateStatusContext. A list change refreshes the viewer details only when the
 * changed item is the selected one. Status text is queued to the UI thread, where it replaces a
 * right-aligned status label, may show a dialog and ensures the reconnect timer runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Serilog;

public partial class MainForm2 : Form
{
    private sealed partial class LockedItemsApplier
    {
        internal void ApplyItems()
        {
            // The lock on Owner.syncLock is held for the whole loop, so other code locking the
            // same object waits until every item is bound.
            lock (Owner.syncLock)
            {
                foreach (ChatUser item in Items)
                    Owner.BindViewerRow(item);
            }
        }
    }

    private sealed class ListChangedClosure
    {
        public ListChangedEventArgs ChangeArgs;
        public MainForm2 Owner;

        internal void HandleListChanged()
        {
            // Additions, deletions, moves and resets are ignored; only edits to an existing item
            // matter.
            if (ChangeArgs.ListChangedType != ListChangedType.ItemChanged)
                return;

            int selectedIndex = Owner.pastVoicesList.SelectedIndex;
            // A value of -1 means nothing is selected, so there are no details to refresh.
            if (selectedIndex == -1)
                return;

            // For example, with item 3 selected, a change at index 3 refreshes the details and a
            // change at index 5 does nothing.
            if (ChangeArgs.NewIndex == selectedIndex)
                Owner.RefreshViewerDetails();
        }
    }

    private sealed class RowBindingClosure
    {
        public MainForm2 Owner;
        public DataRow Row;
        public ChatUser Participant;

        internal void OnParticipantPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateStatusContext context = new UpdateStatusContext();
            context.Context = this;
            context.Sender = sender;
            context.Args = e;

            // Off the UI thread, the same handler is queued through UpdateStatusContext and runs
            // again on the UI thread, where InvokeRequired is false. As a result, the row is only
            // written on the UI thread.
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action(context.Invoke));
                return;
            }

            Console.WriteLine(context.Args.PropertyName + " changed");
            string propertyName = context.Args.PropertyName;
            // Only LastActive and Present are copied to the row, but any other property name still
            // increments Changes.
            if (propertyName == nameof(ChatUser.LastActive))
                Row[nameof(ChatUser.LastActive)] = Participant.LastActive;
            else if (propertyName == nameof(ChatUser.Present))
                Row[nameof(ChatUser.Present)] = Participant.Present;

            // The counter counts notifications, for example 2 becomes 3. The column must hold a
            // non-null int for Field<int> to read it.
            Row["Changes"] = Row.Field<int>("Changes") + 1;
        }
    }

    private sealed class UpdateStatusContext
    {
        public object Sender;
        public PropertyChangedEventArgs Args;
        public RowBindingClosure Context;

        internal void Invoke()
        {
            Context.OnParticipantPropertyChanged(Sender, Args);
        }
    }

    private sealed class RefreshClosure
    {
        public ChatUser Participant;

        internal bool IsSameVoiceAs(ProfileWrapper voice)
        {
            // Matches a list entry whose DeviceId equals the participant's voice.
            return Participant.Voice == voice.DeviceId;
        }
    }

    private sealed class VoiceMatcher
    {
        public SpeechProfile Device;

        /// <summary>
        /// All three predicates compare against the same Device.Id to find commands, characters and
        /// users using that profile.
        /// </summary>
        internal bool MatchesVoiceId(VoiceCommand command)
        {
            return command.Voice == Device.Id;
        }

        internal bool MatchesVoiceTarget(Character character)
        {
            return character.Voice == Device.Id;
        }

        internal bool HasSameVoice(ChatUser user)
        {
            return user.Voice == Device.Id;
        }
    }

    private sealed class VoiceSelection
    {
        public Guid SelectedVoiceId;
        public ProfileListItem ProfileItem;

        internal bool IsVoiceSelected(VoiceCommand command)
        {
            return command.Voice == SelectedVoiceId;
        }

        internal bool IsVoiceTargetSelected(Character character)
        {
            return character.Voice == SelectedVoiceId;
        }

        internal bool IsParticipantVoiceSelected(ChatUser user)
        {
            return user.Voice == SelectedVoiceId;
        }

        internal bool HasAudioDeviceChanged(AudioDeviceSource source)
        {
            // Returns true when the source's device id equals the selected profile's AudioDevice.
            return source.GetDeviceId() == ProfileItem.Profile.AudioDevice;
        }
    }

    private sealed class StatusUpdater
    {
        public MainForm2 Owner;
        public bool IsStarted;
        public MainForm ChildForm;

        internal void SetStatusText(string text)
        {
            StatusTextContext context = new StatusTextContext();
            context.Updater = this;
            context.Text = text;
            // BeginInvoke returns at once, and the text is applied later on the UI thread.
            Owner.BeginInvoke(new Action(context.ApplyStatusText));
        }
    }

    private sealed class StatusTextContext
    {
        public string Text;
        public StatusUpdater Updater;

        internal void ApplyStatusText()
        {
            MainForm2 owner = Updater.Owner;
            owner.AddLogEntry("Status", "Status: " + Text, null);
            Log.Information("Status: " + Text);

            // Removing the previous label keeps a single status label. On the first call the field
            // is still null.
            if (owner.statusLabel != null)
                owner.statusStrip.Items.Remove(owner.statusLabel);

            owner.statusLabel = new ToolStripLabel("Status: " + Text);
            owner.statusLabel.Alignment = ToolStripItemAlignment.Right;
            owner.statusLabel.Padding = new Padding(0, 0, 10, 0);
            owner.statusStrip.Items.Add(owner.statusLabel);

            // ShowDialog blocks until the child form closes, so the timer check waits for that.
            if (Updater.IsStarted)
                Updater.ChildForm.ShowDialog();

            // The timer is started only when it is not already running.
            if (!owner.reconnectTimer.Enabled)
                owner.reconnectTimer.Start();
        }
    }

    private sealed partial class CollectionChangeContext
    {
        public NotifyCollectionChangedEventArgs ChangeArgs;
        public MainForm2 Owner;
    }
}
