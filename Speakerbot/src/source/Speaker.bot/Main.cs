/*
 * Adds helper types for list and tree display, an update check that shows its form only when an
 * update is found, and async wrappers over controller start and auth refresh.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Extensions.DependencyInjection;
using Speaker.bot.Enums;

public partial class MainForm : Form
{
    internal class IListItem
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public TreeNode Node { get; set; }

        /// <summary>
        /// List controls display an item by this text, so the Name appears instead of the type
        /// name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }   
    
    private class EventNode : TreeNode
    {
        private readonly EventString eventKey;
        public EventString EventValue => eventKey;
        public EventNode(EventString @event)
        {
            eventKey = @event;
            Text = @event.ToString();
        }
    }

    private async void CheckForUpdates()
    {
        var factory = HeadlessServiceHost.Services.GetRequiredService<Factory<UpdateForm>>();
        var updateForm = factory.GetValue();
        updateForm.StatusChanged += OnUpdateStatusChanged;
        updateForm.FormClosed += OnSessionClosed;
        if (await updateForm.CheckForUpdateAsync(null).ConfigureAwait(false))
        {
            // ConfigureAwait(false) may resume off the UI thread, so showing the form is
            // marshalled back through BeginInvoke.
            BeginInvoke(new Action(() => updateForm.Show()));
        }
    }

    private async Task InitializeControllerAsync()
    {
        await controller.StartAsync();
    }

    private async Task LoadProfilesAsync()
    {
        await authService.RefreshAsync();
    }
}
