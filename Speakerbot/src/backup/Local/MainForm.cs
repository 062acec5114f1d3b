/*
 * Builds the right-click menu for list boxes and the menu-button drop-down, and wires the event
 * settings controls to the settings object. Both menus list voices sorted by display name, leaving
 * out any whose Name is in appEvents.VoiceNames. Both menus are skipped while appEvents.IsDrained
 * is false. The bindings write control changes straight into settings.Events, and one into
 * settings.ChannelPoints. The voice combo box stores the selected ProfileSnapshot's Id back into
 * settings.Events.Voice.
 */
using System.Linq;

public partial class MainForm : System.Windows.Forms.Form
{
    private void OnListBoxMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        // Until appEvents reports drained, a click builds no menu and does nothing else.
        if (!appEvents.IsDrained)
        {
            return;
        }
        var listBox = sender as System.Windows.Forms.ListBox;
        if (listBox == null)
        {
            return;
        }
        // Only the right button opens a menu; other buttons return before any menu is built.
        if (e.Button != System.Windows.Forms.MouseButtons.Right)
        {
            return;
        }
        var menu = new System.Windows.Forms.ContextMenuStrip();
        // IndexFromPoint gives -1 when the click lands below the last row, and assigning -1 clears
        // the selection. A click on the third row gives 2, so that row is selected before the menu
        // opens.
        var index = listBox.IndexFromPoint(e.Location);
        listBox.SelectedIndex = index;
        ItemArgs item = null;
        if (index != -1)
        {
            item = listBox.Items[index] as ItemArgs;
            // The header entry shows the item's name and has no click handler.
            menu.Items.Add(CreateMenuItem(item.Name, null, false, true, false, null));
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
        }
        var voicesMenu = new System.Windows.Forms.ToolStripMenuItem(Module.q<string>(-258073620));
        // Each voice descriptor is handed to CreateMenuItem together with OnVoiceMenuItemClick.
        foreach (var voice in GetVoices().OrderBy(descriptor => descriptor.Voice.DisplayName))
        {
            if (!appEvents.VoiceNames.Contains(voice.Voice.Name))
            {
                voicesMenu.DropDownItems.Add(CreateMenuItem(voice.Voice.DisplayName,
                    new System.EventHandler(OnVoiceMenuItemClick), true, true, false, voice));
            }
        }
        menu.Items.Add(voicesMenu);
        // The item-specific entry is added only when a row was hit, and it carries item.Id.
        if (index != -1)
        {
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            menu.Items.Add(CreateMenuItem(Module.t<string>(1095920325),
                new System.EventHandler(OnItemMenuItemClick), true, true, false, item.Id));
        }
        // The menu opens at the click point, relative to the list box.
        menu.Show(listBox, e.Location);
    }

    private void OnMenuButtonClick(object sender, System.EventArgs e)
    {
        if (!appEvents.IsDrained)
        {
            return;
        }
        var menu = new System.Windows.Forms.ContextMenuStrip();
        // The voices are filtered as in the list box menu, but there is no item header or item
        // action.
        foreach (var voice in GetVoices().OrderBy(descriptor => descriptor.Voice.DisplayName))
        {
            if (!appEvents.VoiceNames.Contains(voice.Voice.Name))
            {
                menu.Items.Add(CreateMenuItem(voice.Voice.DisplayName, new System.EventHandler(OnVoiceMenuItemClick), true, true,
                    false, voice));
            }
        }
        // Point (0, Height) places the menu just below the button's bottom-left corner.
        menu.Show(menuButton, new System.Drawing.Point(0, menuButton.Height));
    }

    private void InitializeBindings()
    {
        // Checked is set before the handler is attached, so loading the saved value does not run
        // OnSpeakCheckedChanged.
        speakCheckBox.Checked = settings.Events.Speak;
        speakCheckBox.CheckedChanged += new System.EventHandler(OnSpeakCheckedChanged);
        // Every EventString value except Host gets its own group node, in the order Enum.GetValues
        // returns them.
        var eventStrings = System.Linq.Enumerable.ToList<Speaker.bot.Enums.EventString>(
            System.Linq.Enumerable.Cast<Speaker.bot.Enums.EventString>(
                System.Enum.GetValues(typeof(Speaker.bot.Enums.EventString))));
        eventStrings.Remove(Speaker.bot.Enums.EventString.Host);
        EventGroupNode[] groupNodes = eventStrings
            .Select(eventString => new EventGroupNode(eventString))
            .ToArray();
        eventTree.Nodes.AddRange(groupNodes);
        // The saved selection is restored before SelectedIndexChanged is hooked, so restoring it
        // does not write back into settings.Events.Voice.
        RestoreComboSelection(voiceComboBox, settings.Events.Voice);
        voiceComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(OnComboKeyDown);
        voiceComboBox.DropDown += new System.EventHandler(UpdateComboWidth);
        voiceComboBox.SelectedIndexChanged += new System.EventHandler(OnVoiceSelectedIndexChanged);
        // OnPropertyChanged pushes each control change into the settings object as soon as the
        // bound property changes, not when focus leaves. Formatting is turned off for every
        // binding.
        logCheckBox2.DataBindings.Add(Module.s<string>(1039806132), settings.Events, Module
        .t<string>(-1836734061), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        autoScrollCheckBox.DataBindings.Add(Module.p<string>(318957850), settings.Events, Module
        .p<string>(-73389996), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        notifyCheckBox.DataBindings.Add(Module.s<string>(1039806132), settings.Events, Module
        .p<string>(-55556003), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        repeatCheckBox.DataBindings.Add(Module.s<string>(1039806132), settings.Events, Module
        .r<string>(-1482373560), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        rateNumeric.DataBindings.Add(Module.s<string>(1694926605), settings.Events, Module
        .s<string>(-666902616), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        pauseCheckBox.DataBindings.Add(Module.p<string>(318957850), settings.Events, Module
        .p<string>(-305231905), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        volumeNumeric.DataBindings.Add(Module.r<string>(-340064309), settings.Events, Module
        .t<string>(45650264), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        hideCheckBox.DataBindings.Add(Module.q<string>(1180140181), settings.Events, Module
        .q<string>(1560141956), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        _EH0HRS8YNsdy2UgDWq2oBigNhwe.DataBindings.Add(Module.q<string>(1340629908), settings.Events, Module
        .s<string>(-2031137775), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        silentCheckBox.DataBindings.Add(Module.r<string>(-843373306), settings.Events, Module
        .p<string>(535674674), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        enabledCheckBox.DataBindings.Add(Module.r<string>(-843373306), settings.Events,
                Module.r<string>(2145300353), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        confirmCheckBox.DataBindings.Add(Module.t<string>(-370406868), settings.Events,
                Module.s<string>(1905244260), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        // This checkbox binds to settings.ChannelPoints, unlike the others, which bind to
        // settings.Events.
        saveCheckBox.DataBindings.Add(Module.t<string>(-370406868), settings.ChannelPoints,
                Module.q<string>(-117258000), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        debugCheckBox.DataBindings.Add(Module.s<string>(1039806132), settings.Events,
                Module.t<string>(-27068335), false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        eventList.KeyDown += new System.Windows.Forms.KeyEventHandler(OnEventListKeyDown);
        // The tree selection handler is attached only after the group nodes are in place.
        eventTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(OnGroupSelected);
    }

    private void OnVoiceSelectedIndexChanged(object sender, System.EventArgs e)
    {
        // A cleared selection leaves the stored voice unchanged.
        if (((System.Windows.Forms.ComboBox)sender).SelectedItem == null)
        {
            return;
        }
        // Any selected item that is not a ProfileSnapshot throws an ApplicationException instead
        // of being stored.
        var voice = ((System.Windows.Forms.ComboBox)sender).SelectedItem as ProfileSnapshot;
        if (voice == null)
        {
            throw new System.ApplicationException(Module.p<string>(497297780));
        }
        // Only the snapshot's Id is kept in the settings, not the snapshot object.
        settings.Events.Voice = voice.Id;
    }
}
