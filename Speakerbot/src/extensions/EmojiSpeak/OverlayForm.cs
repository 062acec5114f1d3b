/*
 * Builds and wires part of the main form's event-speech settings. Right-clicking a list entry or
 * pressing the browse button shows a menu of voices whose names appear in botState.VoiceNames, and
 * choosing one calls OnItemToggled. InitializeControls2 fills the event tree, selects the stored
 * voice in the combo box, binds checkboxes and numeric boxes to settings objects and hooks the
 * key, selection and commit handlers. OnVoiceSelected writes the chosen voice's Id into
 * settings.events.Voice. Both menu handlers do nothing until botState reports it is initialized.
 */
using Speaker.bot.Enums;

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

public partial class MainForm : Form {

	/// <summary>
	/// Builds a new context menu on each right-click. The header, separators and event entry are
	/// added only when the click lands on an item.
	/// </summary>
	private void ShowItemContextMenu( object sender, MouseEventArgs e ) {
		if ( !botState.IsInitialized )
			return;

		var listBox = sender as ListBox;
		if ( listBox == null )
			return;

		if ( e.Button != MouseButtons.Right )
			return;

		var menu = new ContextMenuStrip();
		// IndexFromPoint returns -1 when the point is below the last item, which leaves out every
		// item-specific entry.
		int index = listBox.IndexFromPoint( e.Location );
		IListItem item = null;
		if ( index != -1 ) {
			// Selecting the clicked row first keeps the list's selection on the item the menu acts
			// on.
			listBox.SelectedIndex = index;
			item = listBox.Items[ index ] as IListItem;
			menu.Items.Add( CreateMenuItem( item.Name, null, false, true, false, null ) );
			menu.Items.Add( new ToolStripSeparator() );
		}

		var voiceMenu = new ToolStripMenuItem( Module.q<string>( -1708298717 ) );
		// Voices are sorted by GetCommandLabel, and only those named in botState.VoiceNames are
		// added, so the submenu can end up empty.
		foreach ( var voice in GetVoiceEntries().OrderBy( GetCommandLabel ) ) {
			if ( botState.VoiceNames.Contains( GetVoiceName( GetVoiceDetails( voice ) ) ) )
				voiceMenu.DropDownItems.Add( CreateMenuItem( GetVoiceId( GetVoiceDetails( voice ) ), OnItemToggled, true, true, false, voice ) );
		}
		menu.Items.Add( voiceMenu );

		if ( index != -1 ) {
			menu.Items.Add( new ToolStripSeparator() );
			// The clicked item's Id is the last argument given to CreateMenuItem for the entry
			// that calls OnEventSelected.
			menu.Items.Add( CreateMenuItem( Module.q<string>( 1703397567 ), OnEventSelected, true, true, false, item.Id ) );
		}

		menu.Show( listBox, e.Location );
	}

	private void OnBrowseButtonClick( object sender, EventArgs e ) {
		if ( !botState.IsInitialized )
			return;

		var menu = new ContextMenuStrip();
		// Uses the same filter as the voice submenu, but sorts by GetCommandText.
		foreach ( var voice in GetVoiceEntries().OrderBy( GetCommandText ) ) {
			if ( botState.VoiceNames.Contains( GetVoiceName( GetVoiceDetails( voice ) ) ) )
				menu.Items.Add( CreateMenuItem( GetVoiceId( GetVoiceDetails( voice ) ), OnItemToggled, true, true, false, voice ) );
		}

		// An offset equal to the button's height opens the menu just below the button's lower
		// edge.
		menu.Show( browseButton, new Point( 0, browseButton.Height ) );
	}

	private void InitializeControls2() {
		speakCheckBox.Checked = settings.events.Speak;
		speakCheckBox.Click += OnSpeakCheckBoxClick;

		// Every EventString value except Host becomes a tree node, in the order Enum.GetValues
		// returns them.
		var eventTypes = Enum.GetValues( typeof( EventString ) ).Cast<EventString>().ToList();
		eventTypes.Remove( EventString.Host );
		EventNode[] nodes = eventTypes.Select( WrapEvent ).ToArray();
		eventTree.Nodes.AddRange( nodes );

		SelectDeviceById( encodingCombo, settings.events.Voice );
		encodingCombo.KeyDown += OnDeviceKeyDown;
		encodingCombo.DropDown += ResizeDeviceComboBox;
		encodingCombo.SelectionChangeCommitted += OnVoiceSelected;

		// OnPropertyChanged writes each edit to the settings object as soon as the control's value
		// changes, not only when the control is validated; formatting is turned off.
		compactModeCheck.DataBindings.Add( Module.p<string>( -379282545 ), settings.events, Module.r<string>( 701819251 ), false, DataSourceUpdateMode.OnPropertyChanged );
		autoSortCheck.DataBindings.Add( Module.r<string>( 1624954672 ), settings.events, Module.q<string>( 789779614 ), false, DataSourceUpdateMode.OnPropertyChanged );
		filterCheckBox.DataBindings.Add( Module.q<string>( -916068528 ), settings.events, Module.s<string>( -1434075638 ), false, DataSourceUpdateMode.OnPropertyChanged );
		allowCheckBox.DataBindings.Add( Module.r<string>( 1624954672 ), settings.events, Module.p<string>( 1667148889 ), false, DataSourceUpdateMode.OnPropertyChanged );
		rateUpDown.DataBindings.Add( Module.s<string>( -757152724 ), settings.events, Module.t<string>( -2046198711 ), false, DataSourceUpdateMode.OnPropertyChanged );
		muteCheckBox.DataBindings.Add( Module.t<string>( -1771699011 ), settings.events, Module.r<string>( 1971660485 ), false, DataSourceUpdateMode.OnPropertyChanged );
		maxRetriesUpDown.DataBindings.Add( Module.q<string>( 1582009803 ), settings.events, Module.p<string>( -1733481493 ), false, DataSourceUpdateMode.OnPropertyChanged );
		confirmDeleteCheck.DataBindings.Add( Module.t<string>( -1771699011 ), settings.events, Module.s<string>( -1877568740 ), false, DataSourceUpdateMode.OnPropertyChanged );
		batchSizeUpDown.DataBindings.Add( Module.r<string>( 1919668477 ), settings.events, Module.t<string>( -1200745970 ), false, DataSourceUpdateMode.OnPropertyChanged );
		mentionCheckBox.DataBindings.Add( Module.s<string>( 1378647663 ), settings.events, Module.r<string>( 1880397192 ), false, DataSourceUpdateMode.OnPropertyChanged );
		skipBotCheckBox.DataBindings.Add( Module.q<string>( -916068528 ), settings.events, Module.p<string>( -811317990 ), false, DataSourceUpdateMode.OnPropertyChanged );
		readUsernamesCheckBox.DataBindings.Add( Module.p<string>( -379282545 ), settings.events, Module.p<string>( -1935585921 ), false, DataSourceUpdateMode.OnPropertyChanged );
		readLinksCheckBox.DataBindings.Add( Module.r<string>( 1624954672 ), settings.channelPoints, Module.t<string>( -1566745570 ), false, DataSourceUpdateMode.OnPropertyChanged );
		readEmotesCheckBox.DataBindings.Add( Module.s<string>( 1378647663 ), settings.events, Module.p<string>( -1079826140 ), false, DataSourceUpdateMode.OnPropertyChanged );

		eventList.KeyUp += HandleDeleteKey;
		eventTree.AfterSelect += HandleTreeSelection;
	}

	private void OnVoiceSelected( object sender, EventArgs e ) {
		// A null selection leaves the stored voice unchanged.
		if ( ( ( ComboBox )sender ).SelectedItem == null )
			return;

		// A selection that is not an AudioSourceView throws ArgumentException instead of storing
		// an Id.
		var source = ( ( ComboBox )sender ).SelectedItem as AudioSourceView;
		if ( source == null )
			throw new ArgumentException( Module.r<string>( -247312174 ) );

		settings.events.Voice = source.Id;
	}
}
