using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class MainForm : Form
{
    private sealed partial class ViewerListClosure
    {
        internal void ProcessParticipants()
        {
            lock (Form.pendingSelection)
            {
                foreach (Viewer viewer in Items)
                {
                    Form.ShowViewerDetails(viewer);
                }
            }
        }
    }

    private sealed class ListChangeHandler
    {
        public ListChangedEventArgs ChangeArgs;

        public MainForm Owner;

        internal void OnListChanged()
        {
            if (ChangeArgs.ListChangedType != ListChangedType.ItemChanged)
            {
                return;
            }
            int selectedIndex = Owner.viewerList.SelectedIndex;
            if (selectedIndex != -1 && ChangeArgs.NewIndex == selectedIndex)
            {
                Owner.RefreshDetails();
            }
        }
    }

    private sealed class PropertyChangeHandler
    {
        public MainForm Owner;

        public DataRow Row;

        public Viewer Participant;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangeClosure closure = new PropertyChangeClosure();
            closure.Handler = this;
            closure.Sender = sender;
            closure.Args = e;
            if (Owner.InvokeRequired)
            {
                Owner.BeginInvoke(new Action(closure.Invoke));
                return;
            }
            Console.WriteLine(closure.Args.PropertyName + Module.q<string>(-1749955663));
            string propertyName = closure.Args.PropertyName;
            if (propertyName == Module.s<string>(-609899889))
            {
                Row[Module.q<string>(598924533)] = Participant.LastActive;
            }
            else if (propertyName == Module.q<string>(-581689903))
            {
                Row[Module.r<string>(-784805459)] = Participant.Present;
            }
            Row[Module.t<string>(-429557084)] = Row.Field<int>(Module.t<string>(-429557084)) + 1;
        }
    }

    private sealed class PropertyChangeClosure
    {
        public object Sender;

        public PropertyChangedEventArgs Args;

        public MainForm.PropertyChangeHandler Handler;

        internal void Invoke()
        {
            Handler.OnPropertyChanged(Sender, Args);
        }
    }

    private sealed class VoiceComparer
    {
        public Viewer Member;

        internal bool HasSameVoice(SelectedSpeakerSettings snapshot)
        {
            return Member.Voice == snapshot.SnapshotAudioDevice;
        }
    }

    private sealed class MatchContext
    {
        public DeviceModel Channel;

        internal bool MatchesVoiceId(VoiceCommand command)
        {
            return command.Voice == Channel.Id;
        }

        internal bool MatchesStatusVoice(Character character)
        {
            return character.Voice == Channel.Id;
        }

        internal bool MatchesMemberVoice(Viewer viewer)
        {
            return viewer.Voice == Channel.Id;
        }
    }

    private sealed class DefaultsContext
    {
        public Guid DefaultVoice;

        public DeviceListItem Audio;

        internal bool IsDefaultVoice(VoiceCommand command)
        {
            return command.Voice == DefaultVoice;
        }

        internal bool IsDefaultStatus(Character character)
        {
            return character.Voice == DefaultVoice;
        }

        internal bool IsDefaultMember(Viewer viewer)
        {
            return viewer.Voice == DefaultVoice;
        }

        internal bool MatchesAudioDevice(NamedItem device)
        {
            return device.Id == Audio.Device.AudioDevice;
        }
    }

    private sealed class MessageNotifier
    {
        public MainForm Owner;

        public bool IsMuted;

        public UpdateForm OptionsDialog;

        internal void ShowMessage(string message)
        {
            MainForm.MessageClosure closure = new MainForm.MessageClosure();
            closure.Notifier = this;
            closure.Message = message;
            Owner.BeginInvoke(new Action(closure.ShowStatus));
        }
    }

    private sealed class MessageClosure
    {
        public string Message;

        public MainForm.MessageNotifier Notifier;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ShowStatus()
        {
            Notifier.Owner.Log(Module.r<string>(-1112072919), Module.q<string>(-1022295902) + Message, null);
            Serilog.Log.Information(Module.q<string>(-1022295902) + Message);
            if (Notifier.Owner.statusLabel != null)
            {
                Notifier.Owner.statusStrip.Items.Remove(Notifier.Owner.statusLabel);
            }
            Notifier.Owner.statusLabel = new ToolStripLabel(Module.s<string>(-516554248) + Message);
            Notifier.Owner.statusLabel.Alignment = ToolStripItemAlignment.Right;
            Notifier.Owner.statusLabel.Padding = new Padding(0, 0, 10, 0);
            Notifier.Owner.statusStrip.Items.Add(Notifier.Owner.statusLabel);
            if (Notifier.IsMuted)
            {
                Notifier.OptionsDialog.ShowDialog();
            }
            if (!Notifier.Owner.refreshTimer.Enabled)
            {
                Notifier.Owner.refreshTimer.Start();
            }
        }
    }
}
