/*
 * Thin static wrappers that each set one property, read one collection or make one call on a
 * Windows Forms control, layout style, dialog or Serilog level switch, plus two small tree-item
 * types and three async helpers. The wrappers hold no state and pass values straight through, so
 * the order they are called in carries the framework's own rules: a numeric maximum before its
 * value, panel minimum sizes before the splitter distance, and resuming layout only after an
 * earlier suspend. ShowUpdateForm resolves an update dialog from the service provider, loads its
 * channels and shows it on the UI thread. The other helpers await work on the form's
 * activationHelper and connection fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;

public partial class MainForm : Form
{
	/// <summary>
	/// Adding sets the control's parent, and the add order sets z-order, which Windows Forms uses
	/// to decide which docked control claims its edge first.
	/// </summary>
	internal static void AddControl(Control.ControlCollection controls, Control control)
	{
		controls.Add(control);
	}

	internal static void SetDock(Control control, DockStyle value)
	{
		control.Dock = value;
	}

	internal static void SetMargin(Control control, Padding value)
	{
		control.Margin = value;
	}

	/// <summary>
	/// Changing the index selects that tab and raises the tab control's selection events.
	/// </summary>
	internal static void SetSelectedTabIndex(TabControl tabControl, int value)
	{
		tabControl.SelectedIndex = value;
	}

	internal static void SetTabPageLocation(TabPage tabPage, Point value)
	{
		tabPage.Location = value;
	}

	internal static void SetPadding(Control control, Padding value)
	{
		control.Padding = value;
	}

	internal static void SetTabPageTabIndex(TabPage tabPage, int value)
	{
		tabPage.TabIndex = value;
	}

	internal static void SetTreeFullRowSelect(TreeView treeView, bool value)
	{
		treeView.FullRowSelect = value;
	}

	internal static void SetTreeShowLines(TreeView treeView, bool value)
	{
		treeView.ShowLines = value;
	}

	internal static void SetTreeShowPlusMinus(TreeView treeView, bool value)
	{
		treeView.ShowPlusMinus = value;
	}

	internal static void SetTreeShowRootLines(TreeView treeView, bool value)
	{
		treeView.ShowRootLines = value;
	}

	internal static void SetFormattingEnabled(ListControl listControl, bool value)
	{
		listControl.FormattingEnabled = value;
	}

	internal static void SetGroupBoxTabStop(GroupBox groupBox, bool value)
	{
		groupBox.TabStop = value;
	}

	internal static ListView.ColumnHeaderCollection GetListColumns(ListView listView)
	{
		return listView.Columns;
	}

	internal static void AddListColumns(ListView.ColumnHeaderCollection columns, ColumnHeader[] values)
	{
		columns.AddRange(values);
	}

	internal static void SetListFullRowSelect(ListView listView, bool value)
	{
		listView.FullRowSelect = value;
	}

	internal static void SetListHeaderStyle(ListView listView, ColumnHeaderStyle value)
	{
		listView.HeaderStyle = value;
	}

	internal static void SetListHideSelection(ListView listView, bool value)
	{
		listView.HideSelection = value;
	}

	internal static void SetListMultiSelect(ListView listView, bool value)
	{
		listView.MultiSelect = value;
	}

	internal static void SetListShowGroups(ListView listView, bool value)
	{
		listView.ShowGroups = value;
	}

	internal static void SetListUseCompatibleStateImageBehavior(ListView listView, bool value)
	{
		listView.UseCompatibleStateImageBehavior = value;
	}

	internal static void SetListView(ListView listView, View value)
	{
		listView.View = value;
	}

	internal static void SetColumnHeaderText(ColumnHeader column, string value)
	{
		column.Text = value;
	}

	internal static void SetColumnHeaderWidth(ColumnHeader column, int value)
	{
		column.Width = value;
	}

	internal static void SetColumnHeaderTextAlign(ColumnHeader column, HorizontalAlignment value)
	{
		column.TextAlign = value;
	}

	internal static void SetAutoSize(Control control, bool value)
	{
		control.AutoSize = value;
	}

	internal static void SetComboAutoCompleteMode(ComboBox comboBox, AutoCompleteMode value)
	{
		comboBox.AutoCompleteMode = value;
	}

	internal static void SetComboAutoCompleteSource(ComboBox comboBox, AutoCompleteSource value)
	{
		comboBox.AutoCompleteSource = value;
	}

	internal static void SetUseVisualStyleBackColor(ButtonBase button, bool value)
	{
		button.UseVisualStyleBackColor = value;
	}

	internal static void SetTabStop(Control control, bool value)
	{
		control.TabStop = value;
	}

	/// <summary>
	/// Checked and Indeterminate both make Checked read true, so this also sets the Checked
	/// property.
	/// </summary>
	internal static void SetCheckState(CheckBox checkBox, CheckState value)
	{
		checkBox.CheckState = value;
	}

	/// <summary>
	/// Value must stay between Minimum and Maximum, so raise the maximum with this before a larger
	/// value is set through SetNumericValue.
	/// </summary>
	internal static void SetNumericMaximum(NumericUpDown numeric, decimal value)
	{
		numeric.Maximum = value;
	}

	internal static void SetTreeHideSelection(TreeView treeView, bool value)
	{
		treeView.HideSelection = value;
	}

	internal static void SetTableColumnCount(TableLayoutPanel table, int value)
	{
		table.ColumnCount = value;
	}

	internal static TableLayoutColumnStyleCollection GetTableColumnStyles(TableLayoutPanel table)
	{
		return table.ColumnStyles;
	}

	/// <summary>
	/// Add the result through AddColumnStyle; AddColumnStyle returns the new style's index in the
	/// collection.
	/// </summary>
	internal static ColumnStyle CreateColumnStyle(SizeType sizeType, float size)
	{
		return new ColumnStyle(sizeType, size);
	}

	internal static int AddColumnStyle(TableLayoutColumnStyleCollection styles, ColumnStyle style)
	{
		return styles.Add(style);
	}

	/// <summary>
	/// The parameterless constructor yields an AutoSize column, which sizes the column to fit its
	/// widest control.
	/// </summary>
	internal static ColumnStyle CreateDefaultColumnStyle()
	{
		return new ColumnStyle();
	}

	internal static TableLayoutControlCollection GetTableControls(TableLayoutPanel table)
	{
		return table.Controls;
	}

	/// <summary>
	/// Column and row give the cell; -1 for either lets the panel place the control in the next
	/// free cell.
	/// </summary>
	internal static void AddTableControl(TableLayoutControlCollection controls, Control control, int column, int row)
	{
		controls.Add(control, column, row);
	}

	internal static void SetTableRowCount(TableLayoutPanel table, int value)
	{
		table.RowCount = value;
	}

	internal static TableLayoutRowStyleCollection GetTableRowStyles(TableLayoutPanel table)
	{
		return table.RowStyles;
	}

	internal static RowStyle CreateRowStyle(SizeType sizeType, float size)
	{
		return new RowStyle(sizeType, size);
	}

	internal static int AddRowStyle(TableLayoutRowStyleCollection styles, RowStyle style)
	{
		return styles.Add(style);
	}

	internal static void SetAnchor(Control control, AnchorStyles value)
	{
		control.Anchor = value;
	}

	internal static void SetDropDownStyle(ComboBox comboBox, ComboBoxStyle value)
	{
		comboBox.DropDownStyle = value;
	}

	/// <summary>
	/// SystemColors.Window follows the user's system theme, so controls given this colour match
	/// other windows' background.
	/// </summary>
	internal static Color GetWindowColor()
	{
		return SystemColors.Window;
	}

	internal static void SetBackColor(Control control, Color value)
	{
		control.BackColor = value;
	}

	/// <summary>
	/// The returned Font wraps a GDI handle; whoever keeps it, usually the control it is assigned
	/// to, should dispose it.
	/// </summary>
	internal static Font CreateFont(string familyName, float emSize, FontStyle style, GraphicsUnit unit, byte gdiCharSet)
	{
		return new Font(familyName, emSize, style, unit, gdiCharSet);
	}

	internal static void SetTrackBarLargeChange(TrackBar trackBar, int value)
	{
		trackBar.LargeChange = value;
	}

	internal static void SetTrackBarMaximum(TrackBar trackBar, int value)
	{
		trackBar.Maximum = value;
	}

	internal static void SetTrackBarTickFrequency(TrackBar trackBar, int value)
	{
		trackBar.TickFrequency = value;
	}

	internal static void SetTrackBarTickStyle(TrackBar trackBar, TickStyle value)
	{
		trackBar.TickStyle = value;
	}

	internal static void SetLabelTextAlign(Label label, ContentAlignment value)
	{
		label.TextAlign = value;
	}

	internal static void SetPictureBoxSizeMode(PictureBox pictureBox, PictureBoxSizeMode value)
	{
		pictureBox.SizeMode = value;
	}

	internal static void SetPictureBoxTabIndex(PictureBox pictureBox, int value)
	{
		pictureBox.TabIndex = value;
	}

	internal static void SetPictureBoxTabStop(PictureBox pictureBox, bool value)
	{
		pictureBox.TabStop = value;
	}

	internal static void SetLabelBorderStyle(Label label, BorderStyle value)
	{
		label.BorderStyle = value;
	}

	/// <summary>
	/// When true, an ampersand in the button text marks the next character as the access key
	/// instead of being drawn.
	/// </summary>
	internal static void SetUseMnemonic(ButtonBase button, bool value)
	{
		button.UseMnemonic = value;
	}

	/// <summary>
	/// The caption is stored per control in the ToolTip, so a later call for the same control
	/// replaces the earlier text.
	/// </summary>
	internal static void SetToolTip(ToolTip toolTip, Control control, string caption)
	{
		toolTip.SetToolTip(control, caption);
	}

	internal static void SetPanelAutoSizeMode(Panel panel, AutoSizeMode value)
	{
		panel.AutoSizeMode = value;
	}

	internal static void SetMaxLength(TextBoxBase textBox, int value)
	{
		textBox.MaxLength = value;
	}

	internal static void AddComboItems(ComboBox.ObjectCollection items, object[] values)
	{
		items.AddRange(values);
	}

	/// <summary>
	/// A value below Minimum or above Maximum throws, so set the range first.
	/// </summary>
	internal static void SetNumericValue(NumericUpDown numeric, decimal value)
	{
		numeric.Value = value;
	}

	internal static void SetForeColor(Control control, Color value)
	{
		control.ForeColor = value;
	}

	internal static void SetFileName(FileDialog dialog, string value)
	{
		dialog.FileName = value;
	}

	/// <summary>
	/// The tray icon text has a fixed length limit, and longer text throws instead of being cut
	/// short.
	/// </summary>
	internal static void SetNotifyIconText(NotifyIcon notifyIcon, string value)
	{
		notifyIcon.Text = value;
	}

	internal static void SetSplitContainerDock(SplitContainer splitContainer, DockStyle value)
	{
		splitContainer.Dock = value;
	}

	internal static void SetSplitOrientation(SplitContainer splitContainer, Orientation value)
	{
		splitContainer.Orientation = value;
	}

	internal static void SetPanel1MinSize(SplitContainer splitContainer, int value)
	{
		splitContainer.Panel1MinSize = value;
	}

	internal static void SetPanel2MinSize(SplitContainer splitContainer, int value)
	{
		splitContainer.Panel2MinSize = value;
	}

	/// <summary>
	/// The distance is checked against Panel1MinSize, Panel2MinSize and the container's current
	/// size, so set the minimum sizes and size the container before calling this.
	/// </summary>
	internal static void SetSplitterDistance(SplitContainer splitContainer, int value)
	{
		splitContainer.SplitterDistance = value;
	}

	/// <summary>
	/// These dimensions are the design baseline; scaling divides current by baseline, e.g. a 96 by
	/// 96 baseline in Dpi mode on a 144 DPI screen scales controls by 1.5.
	/// </summary>
	internal static void SetAutoScaleDimensions(ContainerControl control, SizeF value)
	{
		control.AutoScaleDimensions = value;
	}

	internal static void SetAutoScaleMode(ContainerControl control, AutoScaleMode value)
	{
		control.AutoScaleMode = value;
	}

	internal static void SetClientSize(Form form, Size value)
	{
		form.ClientSize = value;
	}

	internal static Control.ControlCollection GetControls(Control control)
	{
		return control.Controls;
	}

	internal static void SetFormBorderStyle(Form form, FormBorderStyle value)
	{
		form.FormBorderStyle = value;
	}

	internal static void SetFormMargin(Form form, Padding value)
	{
		form.Margin = value;
	}

	internal static void SetMaximizeBox(Form form, bool value)
	{
		form.MaximizeBox = value;
	}

	internal static void SetMinimumSize(Control control, Size value)
	{
		control.MinimumSize = value;
	}

	internal static void SetControlName(Control control, string value)
	{
		control.Name = value;
	}

	/// <summary>
	/// This adds a handler with +=, so calling it twice for the same handler makes it run twice on
	/// each close.
	/// </summary>
	internal static void AddFormClosing(Form form, FormClosingEventHandler handler)
	{
		form.FormClosing += handler;
	}

	/// <summary>
	/// Balances an earlier SuspendLayout on the same control; passing true runs any layout held
	/// back while suspended.
	/// </summary>
	internal static void ResumeControlLayout(Control control, bool performLayout)
	{
		control.ResumeLayout(performLayout);
	}

	internal static void PerformControlLayout(Control control)
	{
		control.PerformLayout();
	}

	/// <summary>
	/// Ends a batch started by BeginInit on the component, which then applies the properties set
	/// during the batch.
	/// </summary>
	internal static void EndInit(ISupportInitialize component)
	{
		component.EndInit();
	}

	internal static void ResumeLayoutAfterInit(Control control, bool performLayout)
	{
		control.ResumeLayout(performLayout);
	}

	internal static void PerformLayoutAfterInit(Control control)
	{
		control.PerformLayout();
	}

	/// <summary>
	/// A fixed seed gives the same sequence of numbers on every run.
	/// </summary>
	internal static Random CreateRandom(int seed)
	{
		return new Random(seed);
	}

	/// <summary>
	/// Every logger built on this switch drops events below the new level from the next event on,
	/// with no restart.
	/// </summary>
	internal static void SetLogLevel(LoggingLevelSwitch levelSwitch, LogEventLevel value)
	{
		levelSwitch.MinimumLevel = value;
	}

	/// <summary>
	/// Plain holder for one tree item: its id, display name and the TreeNode that shows it.
	/// </summary>
	internal class ItemArgs
	{
		private string itemId;

		private string itemName;

		private TreeNode treeNode;

		public string Id
		{
			get
			{
				return itemId;
			}
			set
			{
				itemId = value;
			}
		}

		public string Name
		{
			get
			{
				return itemName;
			}
			set
			{
				itemName = value;
			}
		}

		public TreeNode Node
		{
			get
			{
				return treeNode;
			}
			set
			{
				treeNode = value;
			}
		}

		/// <summary>
		/// List and combo controls show an item through ToString, so the item appears by its Name;
		/// a null Name shows as empty text.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Tree node for one event group, keeping the event value so handlers can read EventType from a
	/// selected node.
	/// </summary>
	private class EventGroupNode : TreeNode
	{
		private readonly Speaker.bot.Enums.EventString eventValue;

		public Speaker.bot.Enums.EventString EventType => eventValue;

		public EventGroupNode(Speaker.bot.Enums.EventString eventString)
		{
			eventValue = eventString;
			// The node's caption is the event value's ToString text.
			SetNodeText(this, eventString.ToString());
		}

		internal static void SetNodeText(TreeNode node, string text)
		{
			node.Text = text;
		}
	}

	/// <summary>
	/// Being async void, the caller cannot await it, and an exception after the first await is
	/// raised on the UI synchronization context, not returned.
	/// </summary>
	private async void ShowUpdateForm()
	{
		IValueSource<UpdateForm> source = Program.Services.GetRequiredService<IValueSource<UpdateForm>>();
		UpdateForm form = source.Resolve();
		// Handlers are attached before loading so events raised while channels load are caught.
		form.ChannelChanged += OnChannelChanged;
		form.FormClosed += OnFormClosed;
		// ConfigureAwait(false) lets the code after this await run on a pool thread, which is why
		// the dialog is shown through BeginInvoke; when loading returns false no dialog is shown.
		if (await form.LoadChannelsAsync(null).ConfigureAwait(false))
		{
			// BeginInvoke queues ShowDialog onto the form's UI thread and returns at once; the
			// modal dialog then runs inside that queued call.
			BeginInvoke(new Action(() => form.ShowDialog()));
		}
	}

	private async Task RefreshVoicesAsync()
	{
		// No ConfigureAwait here, so the code after the await resumes on the captured context, and
		// a failure from RefreshAsync reaches the awaiting caller.
		await activationHelper.RefreshAsync();
	}

	private async Task ApplyIgnoredAsync()
	{
		// Failures from connection.ApplyIgnoredAsync pass through to the caller's await unchanged.
		await connection.ApplyIgnoredAsync();
	}
}
