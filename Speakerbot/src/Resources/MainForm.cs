/*
 * Runs three background jobs for the main form: a check after the app version changes, opening an
 * update dialog, and draining a channel of pending records into the grid. Each job puts its state
 * in a small helper object, so that a parameterless delegate can be sent to the UI thread with
 * Invoke or BeginInvoke.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Semver;

public partial class MainForm : Form
{
    /// <summary>
    /// Holds the owner, sender and args, so the event can be forwarded to OnAuthStateReset later
    /// without parameters.
    /// </summary>
    private sealed class ClosedEventState
    {
        public MainForm Owner;
        public object Sender;
        public EventArgs Args;

        internal void InvokeHandler()
        {
            Owner.OnAuthStateReset(Sender, Args);
        }
    }

    private async Task CheckLastVersionAsync()
    {
        var starter = new ProcessingStarter();
        starter.Owner = this;

        try
        {
            SemVersion lastVersion;
            // With no stored version, a built-in fallback string is parsed instead.
            if (string.IsNullOrEmpty(settings.LastVersion))
            {
                lastVersion = SemVersion.Parse(Module.p<string>(310056679), SemVersionStyles.Strict, 1024);
            }
            else
            {
                lastVersion = SemVersion.Parse(settings.LastVersion, SemVersionStyles.Strict, 1024);
            }

            // A release is fetched only when the stored version is older, e.g. stored 1.2.0
            // against running 1.3.0 gives a negative result.
            if (lastVersion.ComparePrecedenceTo(HeadlessServiceHost.AppVersion) < 0)
            {
                starter.Processor = await releaseClient.GetReleaseAsync(HeadlessServiceHost.AppVersion.ToString())
                    .ConfigureAwait(false);

                if (starter.Processor != null && !string.IsNullOrEmpty(starter.Processor.GetVersionText()))
                {
                    // The await above may resume off the UI thread, so Start is posted to it.
                    BeginInvoke(new Action(starter.Start));
                }
            }

            // This is stored even when no release text came back. If parsing threw, it is not
            // reached.
            settings.LastVersion = HeadlessServiceHost.AppVersion.ToString();
        }
        catch (VersionParseException)
        {
        }
        catch (FallbackVersionException)
        {
        }
    }

    private async Task ReconnectAsync(bool isEnabled)
    {
        var helper = new UiMarshalHelper();
        helper.Owner = this;
        helper.IsFlagged = isEnabled;

        var factory = HeadlessServiceHost.Services.GetRequiredService<Factory<UpdateForm>>();
        helper.Dialog = factory.GetValue();

        helper.Dialog.StatusChanged += OnUpdateStatus;
        helper.Dialog.FormClosed += OnSessionClosed;

        // Status text from the dialog passes through helper.Marshal.
        await helper.Dialog.CheckForUpdatesAsync(new Action<string>(helper.Marshal))
            .ConfigureAwait(false);
    }

    private async Task ReadPendingItemsAsync()
    {
        // Ends once the channel is completed and empty.
        while (await pendingItems.Reader.WaitToReadAsync())
        {
            var populator = new RowPopulator();
            populator.Host = this;

            // TryRead writes straight into the populator's field.
            while (pendingItems.Reader.TryRead(out populator.Records))
            {
                Invoke(new Action(populator.PopulateRows));
                Application.DoEvents();
            }
        }
    }

    private async void BeginReconnect()
    {
        await ReconnectAsync(true);
    }
}
