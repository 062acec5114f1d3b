/*
 * Wraps Windows Forms control creation and property changes in small static helpers, and defines a
 * tree node that carries an event value plus three async state machines. ShowDialogStateMachine
 * builds an UpdateForm from the owner's settings, client and token store, awaits its patch check,
 * and shows the form modally only when the check yields true. AwaitTaskStateMachine awaits the
 * owner's source.StartAsync and passes completion or failure to its builder. Each machine records
 * its position in State: 0 while suspended at an await, -1 after resuming, and -2 once finished.
 * The Suspend/Begin helpers and their Resume/End counterparts bracket property changes so layout
 * and initialization checks run once at the end.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog.Core;
using Serilog.Events;
using Speaker.bot.Enums;

public partial class MainForm : Form
{
    /// <summary>
    /// TreeNode that keeps the EventString it was built from, so code holding the node can get the
    /// event back through Event without parsing the node text.
    /// </summary>
    private class EventTreeNode : TreeNode
    {
        private readonly EventString eventString;

        public EventString Event => eventString;

        /// <summary>
        /// The node text is fixed from eventString.ToString() at construction and does not follow
        /// later changes unless SetTreeNodeText is called again; a null argument throws
        /// NullReferenceException at that call.
        /// </summary>
        public EventTreeNode(EventString eventString)
        {
            this.eventString = eventString;
            SetTreeNodeText(this, eventString.ToString());
        }

        /// <summary>
        /// Static and typed to TreeNode, so it can relabel any node, not only an EventTreeNode.
        /// </summary>
        internal static void SetTreeNodeText(TreeNode t, string name)
        {
            t.Text = name;
        }
    }

    /// <summary>
    /// Struct driven by an AsyncVoidMethodBuilder, so no caller can await it; an exception given to
    /// SetException is raised on the captured synchronization context instead of returned to a
    /// caller.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct ShowDialogStateMachine : IAsyncStateMachine
    {
        /// <summary>
        /// 0 means resume after the patch check; any other value on entry starts from the top.
        /// </summary>
        public int State;

        public AsyncVoidMethodBuilder Builder;

        /// <summary>
        /// Supplies settings, streamerBotClient and tokenStore for the UpdateForm and the
        /// AddStatusLabel handler.
        /// </summary>
        public MainForm Owner;

        /// <summary>
        /// Kept in a field rather than a local so the same form survives the suspension at the
        /// await; set to null on both success and failure.
        /// </summary>
        private UpdateForm listener;

        /// <summary>
        /// Holds the pending awaiter while suspended; reset to default on resume so the task is no
        /// longer referenced.
        /// </summary>
        private TaskAwaiter<bool> boolAwaiter;

        /// <summary>
        /// Called once to start and again when CheckForPatches completes; if the check finishes
        /// synchronously with true, the dialog opens within this first call and the machine never
        /// suspends.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            int num = State;
            MainForm owner = Owner;
            try
            {
                TaskAwaiter<bool> resultAwaiter;
                if (num != 0)
                {
                    // A new UpdateForm is built on every start, and AddStatusLabel is subscribed
                    // before the check so status changes raised during the check and while the
                    // dialog is open reach the owner.
                    listener = new UpdateForm(owner.settings, owner.streamerBotClient, owner.tokenStore);
                    listener.UpdateChannelChanged += owner.AddStatusLabel;
                    resultAwaiter = listener.CheckForPatches(null).GetAwaiter();
                    if (!resultAwaiter.IsCompleted)
                    {
                        // State and the saved awaiter are set before the continuation is
                        // registered, because the continuation may run as soon as it is registered
                        // and must find State 0 to take the resume branch.
                        State = (num = 0);
                        boolAwaiter = resultAwaiter;
                        // Passing ref this lets the builder box the struct on the first
                        // suspension; later MoveNext calls run on that boxed copy, and returning
                        // here yields to the caller.
                        Builder.AwaitUnsafeOnCompleted(ref resultAwaiter, ref this);
                        return;
                    }
                }
                else
                {
                    resultAwaiter = boolAwaiter;
                    boolAwaiter = default(TaskAwaiter<bool>);
                    State = (num = -1);
                }
                // GetResult rethrows any exception from the check into the catch below; false
                // skips the dialog and goes straight to unsubscribing.
                if (resultAwaiter.GetResult())
                {
                    // ShowDialog is modal, so execution stays here until the user closes the
                    // update form.
                    ShowForm(listener);
                }
                // Unsubscribing after the dialog closes, or after a false result, stops later
                // UpdateChannelChanged events from reaching the owner.
                listener.UpdateChannelChanged -= owner.AddStatusLabel;
            }
            catch (Exception exception)
            {
                // -2 marks the machine finished so it is not advanced again.
                State = -2;
                listener = null;
                Builder.SetException(exception);
                return;
            }
            State = -2;
            listener = null;
            Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }

        /// <summary>
        /// The DialogResult is returned but MoveNext ignores it; only the check result decides
        /// whether the form is shown.
        /// </summary>
        internal static DialogResult ShowForm(Form f)
        {
            return f.ShowDialog();
        }
    }

    /// <summary>
    /// Struct driven by an AsyncTaskMethodBuilder, so the returned Task finishes when
    /// source.StartAsync finishes and carries its exception if it fails.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct AwaitTaskStateMachine : IAsyncStateMachine
    {
        public int State;

        public AsyncTaskMethodBuilder Builder;

        public MainForm Owner;

        private TaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            int num = State;
            MainForm owner = Owner;
            try
            {
                TaskAwaiter taskAwaiter;
                // Any State other than 0 starts StartAsync; 0 resumes after it.
                if (num != 0)
                {
                    // A null task from StartAsync makes GetAwaiter throw NullReferenceException,
                    // which the catch turns into a faulted task.
                    taskAwaiter = GetTaskAwaiter(owner.source.StartAsync());
                    if (!taskAwaiter.IsCompleted)
                    {
                        // Same order as the dialog machine: State and awaiter are stored before
                        // the continuation is registered.
                        State = (num = 0);
                        awaiter = taskAwaiter;
                        Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                        return;
                    }
                }
                else
                {
                    taskAwaiter = awaiter;
                    awaiter = default(TaskAwaiter);
                    State = (num = -1);
                }
                // GetResult rethrows a fault; an OperationCanceledException given to SetException
                // leaves the builder's task canceled rather than faulted.
                taskAwaiter.GetResult();
            }
            catch (Exception ex)
            {
                State = -2;
                Builder.SetException(ex);
                return;
            }
            State = -2;
            Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            Builder.SetStateMachine(stateMachine);
        }

        internal static TaskAwaiter GetTaskAwaiter(Task task)
        {
            return task.GetAwaiter();
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct AsyncWorkflow : IAsyncStateMachine
    {
        public int State;

        /// <summary>
        /// Task builder, so callers can await this machine.
        /// </summary>
        public AsyncTaskMethodBuilder Builder;

        public MainForm Owner;

        /// <summary>
        /// Holds a pending Task&lt;bool&gt; await across suspension.
        /// </summary>
        private TaskAwaiter<bool> boolAwaiter;

        /// <summary>
        /// Holds a pending plain Task await; two awaiter fields let one machine await both task
        /// kinds.
        /// </summary>
        private TaskAwaiter taskAwaiter;
    }

    internal static ToolStripMenuItem CreateMenuItem()
    {
        return new ToolStripMenuItem();
    }

    internal static ToolStripButton CreateToolStripButton()
    {
        return new ToolStripButton();
    }

    /// <summary>
    /// Passing the container registers the menu with it, so disposing the container disposes the
    /// menu too.
    /// </summary>
    internal static ContextMenuStrip CreateContextMenu(IContainer container)
    {
        return new ContextMenuStrip(container);
    }

    internal static TabControl CreateTabControl()
    {
        return new TabControl();
    }

    internal static TabPage CreateTabPage()
    {
        return new TabPage();
    }

    internal static TreeView CreateTreeView()
    {
        return new TreeView();
    }

    internal static ListBox CreateListBox()
    {
        return new ListBox();
    }

    internal static GroupBox CreateGroupBox()
    {
        return new GroupBox();
    }

    internal static ListView CreateListView()
    {
        return new ListView();
    }

    internal static ColumnHeader CreateColumnHeader()
    {
        return new ColumnHeader();
    }

    internal static Label CreateLabel()
    {
        return new Label();
    }

    internal static ComboBox CreateComboBox()
    {
        return new ComboBox();
    }

    internal static CheckBox CreateCheckBox()
    {
        return new CheckBox();
    }

    internal static TextBox CreateTextBox()
    {
        return new TextBox();
    }

    internal static NumericUpDown CreateNumericUpDown()
    {
        return new NumericUpDown();
    }

    internal static Button CreateButton()
    {
        return new Button();
    }

    internal static TableLayoutPanel CreateTableLayoutPanel()
    {
        return new TableLayoutPanel();
    }

    internal static TrackBar CreateTrackBar()
    {
        return new TrackBar();
    }

    internal static Panel CreatePanel()
    {
        return new Panel();
    }

    internal static PictureBox CreatePictureBox()
    {
        return new PictureBox();
    }

    internal static OpenFileDialog CreateOpenFileDialog()
    {
        return new OpenFileDialog();
    }

    internal static FolderBrowserDialog CreateFolderBrowserDialog()
    {
        return new FolderBrowserDialog();
    }

    internal static ToolTip CreateToolTip(IContainer container)
    {
        return new ToolTip(container);
    }

    /// <summary>
    /// Registered with the container, so disposing the container disposes the icon and removes it
    /// from the notification area.
    /// </summary>
    internal static NotifyIcon CreateNotifyIcon(IContainer container)
    {
        return new NotifyIcon(container);
    }

    /// <summary>
    /// SuspendLayout raises a suspend count; nested calls need the same number of ResumeLayout
    /// calls before layout runs again.
    /// </summary>
    internal static void SuspendControlLayout(Control control)
    {
        control.SuspendLayout();
    }

    /// <summary>
    /// Controls such as NumericUpDown defer range checks until EndInit, so setting Value 150 before
    /// raising Maximum from its default 100 to 200 does not throw.
    /// </summary>
    internal static void BeginInitialization(ISupportInitialize supportInitialize)
    {
        supportInitialize.BeginInit();
    }

    internal static void SuspendContainerLayout(Control control)
    {
        control.SuspendLayout();
    }

    internal static void SetToolStripImageScalingSize(ToolStrip toolStrip, Size size)
    {
        toolStrip.ImageScalingSize = size;
    }

    /// <summary>
    /// AddRange appends in array order, which sets the order of the items in the strip.
    /// </summary>
    internal static void AddToolStripItems(ToolStripItemCollection toolStripItemCollection, ToolStripItem[] toolStripItems)
    {
        toolStripItemCollection.AddRange(toolStripItems);
    }

    internal static void SetControlLocation(Control control, Point location)
    {
        control.Location = location;
    }

    internal static void SetControlName(Control control, string name)
    {
        control.Name = name;
    }

    internal static void SetControlSize(Control control, Size size)
    {
        control.Size = size;
    }

    internal static void SetControlTabIndex(Control control, int tabIndex)
    {
        control.TabIndex = tabIndex;
    }

    internal static void SetDropDownButtonAutoToolTip(ToolStripDropDownButton toolStripDropDownButton, bool autoToolTip)
    {
        toolStripDropDownButton.AutoToolTip = autoToolTip;
    }

    /// <summary>
    /// With Image display style only the picture is drawn; Text is still kept and used for the auto
    /// tooltip.
    /// </summary>
    internal static void SetItemDisplayStyle(ToolStripItem toolStripItem, ToolStripItemDisplayStyle displayStyle)
    {
        toolStripItem.DisplayStyle = displayStyle;
    }

    internal static ToolStripItemCollection GetDropDownItems(ToolStripDropDownItem toolStripDropDownItem)
    {
        return toolStripDropDownItem.DropDownItems;
    }

    internal static void SetItemImage(ToolStripItem toolStripItem, System.Drawing.Image image)
    {
        toolStripItem.Image = image;
    }

    /// <summary>
    /// Pixels of this color in the image are drawn transparent.
    /// </summary>
    internal static void SetItemImageTransparentColor(ToolStripItem toolStripItem, Color imageTransparentColor)
    {
        toolStripItem.ImageTransparentColor = imageTransparentColor;
    }

    internal static void SetItemName(ToolStripItem toolStripItem, string name)
    {
        toolStripItem.Name = name;
    }

    internal static void SetItemSize(ToolStripItem toolStripItem, Size size)
    {
        toolStripItem.Size = size;
    }

    internal static void SetItemText(ToolStripItem toolStripItem, string text)
    {
        toolStripItem.Text = text;
    }

    /// <summary>
    /// False keeps the size given through SetItemSize instead of fitting the content.
    /// </summary>
    internal static void SetItemAutoSize(ToolStripItem toolStripItem, bool autoSize)
    {
        toolStripItem.AutoSize = autoSize;
    }

    /// <summary>
    /// GetObject returns null when the key is absent, so casts by the caller must allow for that.
    /// </summary>
    internal static object GetResourceObject(System.Resources.ResourceManager resourceManager, string key)
    {
        return resourceManager.GetObject(key);
    }

    internal static Control.ControlCollection GetControlCollection(Control control)
    {
        return control.Controls;
    }

    /// <summary>
    /// Adding a control that already has a parent moves it out of that parent's collection.
    /// </summary>
    internal static void AddControlToCollection(Control.ControlCollection controlCollection, Control control)
    {
        controlCollection.Add(control);
    }

    internal static void SetControlDock(Control control, DockStyle dock)
    {
        control.Dock = dock;
    }

    internal static void SetControlMargin(Control control, Padding margin)
    {
        control.Margin = margin;
    }

    internal static void SetTabControlSelectedIndex(TabControl control, int selectedIndex)
    {
        control.SelectedIndex = selectedIndex;
    }

    internal static void SetTabPageLocation(TabPage control, Point location)
    {
        control.Location = location;
    }

    /// <summary>
    /// Padding spaces content inside the control, while Margin spaces the control from its
    /// neighbours.
    /// </summary>
    internal static void SetControlPadding(Control control, Padding padding)
    {
        control.Padding = padding;
    }

    internal static void SetTabPageTabIndex(TabPage control, int tabIndex)
    {
        control.TabIndex = tabIndex;
    }

    internal static void SetTreeViewFullRowSelect(TreeView treeView, bool fullRowSelect)
    {
        treeView.FullRowSelect = fullRowSelect;
    }

    internal static void SetTreeViewShowLines(TreeView treeView, bool showLines)
    {
        treeView.ShowLines = showLines;
    }

    internal static void SetTreeViewShowPlusMinus(TreeView treeView, bool showPlusMinus)
    {
        treeView.ShowPlusMinus = showPlusMinus;
    }

    internal static void SetTreeViewShowRootLines(TreeView treeView, bool showRootLines)
    {
        treeView.ShowRootLines = showRootLines;
    }

    internal static void SetListControlFormattingEnabled(ListControl listControl, bool formattingEnabled)
    {
        listControl.FormattingEnabled = formattingEnabled;
    }

    internal static void SetGroupBoxTabStop(GroupBox groupBox, bool tabStop)
    {
        groupBox.TabStop = tabStop;
    }

    internal static ListView.ColumnHeaderCollection GetListViewColumns(ListView listView)
    {
        return listView.Columns;
    }

    internal static void AddListViewColumns(ListView.ColumnHeaderCollection columnHeaderCollection, ColumnHeader[] columnHeaders)
    {
        columnHeaderCollection.AddRange(columnHeaders);
    }

    internal static void SetListViewFullRowSelect(ListView listView, bool fullRowSelect)
    {
        listView.FullRowSelect = fullRowSelect;
    }

    internal static void SetListViewHeaderStyle(ListView listView, ColumnHeaderStyle headerStyle)
    {
        listView.HeaderStyle = headerStyle;
    }

    internal static void SetListViewHideSelection(ListView listView, bool hideSelection)
    {
        listView.HideSelection = hideSelection;
    }

    internal static void SetListViewMultiSelect(ListView listView, bool multiSelect)
    {
        listView.MultiSelect = multiSelect;
    }

    internal static void SetListViewShowGroups(ListView listView, bool showGroups)
    {
        listView.ShowGroups = showGroups;
    }

    internal static void SetListViewUseCompatibleStateImageBehavior(ListView listView, bool useCompatibleStateImageBehavior)
    {
        listView.UseCompatibleStateImageBehavior = useCompatibleStateImageBehavior;
    }

    /// <summary>
    /// Column headers and subitems are only shown in Details view.
    /// </summary>
    internal static void SetListViewView(ListView listView, View view)
    {
        listView.View = view;
    }

    internal static void SetColumnHeaderText(ColumnHeader header, string text)
    {
        header.Text = text;
    }

    internal static void SetColumnHeaderWidth(ColumnHeader header, int width)
    {
        header.Width = width;
    }

    internal static void SetColumnHeaderTextAlign(ColumnHeader header, HorizontalAlignment alignment)
    {
        header.TextAlign = alignment;
    }

    internal static void SetControlAutoSize(Control control, bool autoSize)
    {
        control.AutoSize = autoSize;
    }

    /// <summary>
    /// Suggestions only appear once AutoCompleteSource is also set to something other than None.
    /// </summary>
    internal static void SetComboBoxAutoCompleteMode(ComboBox comboBox, AutoCompleteMode mode)
    {
        comboBox.AutoCompleteMode = mode;
    }

    internal static void SetComboBoxAutoCompleteSource(ComboBox comboBox, AutoCompleteSource source)
    {
        comboBox.AutoCompleteSource = source;
    }

    internal static void SetButtonUseVisualStyleBackColor(ButtonBase checkBox, bool useVisualStyleBackColor)
    {
        checkBox.UseVisualStyleBackColor = useVisualStyleBackColor;
    }

    internal static void SetControlTabStop(Control control, bool tabStop)
    {
        control.TabStop = tabStop;
    }

    internal static void SetTextBoxReadOnly(TextBoxBase textBox, bool readOnly)
    {
        textBox.ReadOnly = readOnly;
    }

    internal static void SetCheckBoxState(CheckBox checkBox, CheckState checkState)
    {
        checkBox.CheckState = checkState;
    }

    /// <summary>
    /// Lowering Maximum below the current Value pulls Value down to the new Maximum.
    /// </summary>
    internal static void SetNumericUpDownMaximum(NumericUpDown numericUpDown, decimal maximum)
    {
        numericUpDown.Maximum = maximum;
    }

    internal static void SetTreeViewHideSelection(TreeView treeView, bool hideSelection)
    {
        treeView.HideSelection = hideSelection;
    }

    internal static void SetTableLayoutColumnCount(TableLayoutPanel tableLayoutPanel, int columnCount)
    {
        tableLayoutPanel.ColumnCount = columnCount;
    }

    internal static TableLayoutColumnStyleCollection GetTableLayoutColumnStyles(TableLayoutPanel tableLayoutPanel)
    {
        return tableLayoutPanel.ColumnStyles;
    }

    /// <summary>
    /// Percent styles share the space left after absolute ones: Percent 30 and 70 in a 200-pixel
    /// panel give columns of 60 and 140 pixels.
    /// </summary>
    internal static ColumnStyle CreateColumnStyle(SizeType sizeType, float width)
    {
        return new ColumnStyle(sizeType, width);
    }

    /// <summary>
    /// Returns the index of the added style; the style count is not tied to ColumnCount.
    /// </summary>
    internal static int AddColumnStyle(TableLayoutColumnStyleCollection tableLayoutColumnStyleCollection, ColumnStyle columnStyle)
    {
        return tableLayoutColumnStyleCollection.Add(columnStyle);
    }

    /// <summary>
    /// A ColumnStyle built without arguments is AutoSize.
    /// </summary>
    internal static ColumnStyle CreateEmptyColumnStyle()
    {
        return new ColumnStyle();
    }

    internal static TableLayoutControlCollection GetTableLayoutControls(TableLayoutPanel tableLayoutPanel)
    {
        return tableLayoutPanel.Controls;
    }

    /// <summary>
    /// The control goes into the given cell; -1 for column or row lets the panel place it in the
    /// next free cell.
    /// </summary>
    internal static void AddTableLayoutControl(TableLayoutControlCollection tableLayoutControlCollection, Control control, int column, int row)
    {
        tableLayoutControlCollection.Add(control, column, row);
    }

    internal static void SetTableLayoutRowCount(TableLayoutPanel tableLayoutPanel, int rowCount)
    {
        tableLayoutPanel.RowCount = rowCount;
    }

    internal static TableLayoutRowStyleCollection GetTableLayoutRowStyles(TableLayoutPanel tableLayoutPanel)
    {
        return tableLayoutPanel.RowStyles;
    }

    internal static RowStyle CreateRowStyle(SizeType sizeType, float height)
    {
        return new RowStyle(sizeType, height);
    }

    internal static int AddRowStyle(TableLayoutRowStyleCollection tableLayoutRowStyleCollection, RowStyle rowStyle)
    {
        return tableLayoutRowStyleCollection.Add(rowStyle);
    }

    /// <summary>
    /// Anchor and Dock exclude each other: setting one resets the other.
    /// </summary>
    internal static void SetControlAnchor(Control control, AnchorStyles anchor)
    {
        control.Anchor = anchor;
    }

    /// <summary>
    /// DropDownList makes the text read-only, so only listed items can be chosen.
    /// </summary>
    internal static void SetComboBoxDropDownStyle(ComboBox comboBox, ComboBoxStyle dropDownStyle)
    {
        comboBox.DropDownStyle = dropDownStyle;
    }


    /// <summary>
    /// Follows the user's current system colors rather than a fixed value.
    /// </summary>
    internal static Color GetWindowColor()
    {
        return SystemColors.Window;
    }

    internal static void SetControlBackColor(Control control, Color backColor)
    {
        control.BackColor = backColor;
    }

    /// <summary>
    /// The returned Font is owned by the caller and must be disposed; charSet is a GDI character
    /// set number.
    /// </summary>
    internal static Font CreateFont(string familyName, float emSize, FontStyle style, GraphicsUnit unit, byte charSet)
    {
        return new Font(familyName, emSize, style, unit, charSet);
    }

    internal static void SetTrackBarLargeChange(TrackBar trackBar, int largeChange)
    {
        trackBar.LargeChange = largeChange;
    }

    internal static void SetTrackBarMaximum(TrackBar trackBar, int maximum)
    {
        trackBar.Maximum = maximum;
    }

    /// <summary>
    /// With Minimum 0 and Maximum 100, a frequency of 10 draws 11 ticks at 0, 10, up to 100.
    /// </summary>
    internal static void SetTrackBarTickFrequency(TrackBar trackBar, int tickFrequency)
    {
        trackBar.TickFrequency = tickFrequency;
    }

    internal static void SetTrackBarTickStyle(TrackBar trackBar, TickStyle tickStyle)
    {
        trackBar.TickStyle = tickStyle;
    }

    internal static void SetLabelTextAlign(Label label, ContentAlignment textAlign)
    {
        label.TextAlign = textAlign;
    }

    internal static void SetPictureBoxSizeMode(PictureBox pictureBox, PictureBoxSizeMode sizeMode)
    {
        pictureBox.SizeMode = sizeMode;
    }

    internal static void SetPictureBoxTabIndex(PictureBox pictureBox, int tabIndex)
    {
        pictureBox.TabIndex = tabIndex;
    }

    internal static void SetPictureBoxTabStop(PictureBox pictureBox, bool tabStop)
    {
        pictureBox.TabStop = tabStop;
    }

    internal static void SetLabelBorderStyle(Label label, BorderStyle borderStyle)
    {
        label.BorderStyle = borderStyle;
    }

    /// <summary>
    /// When true, an ampersand marks the access key, so the text "&amp;Save" underlines S; when
    /// false the ampersand is shown literally.
    /// </summary>
    internal static void SetButtonUseMnemonic(ButtonBase button, bool useMnemonic)
    {
        button.UseMnemonic = useMnemonic;
    }

    /// <summary>
    /// A later call for the same control replaces the earlier caption.
    /// </summary>
    internal static void SetToolTipText(ToolTip toolTip, Control control, string caption)
    {
        toolTip.SetToolTip(control, caption);
    }

    internal static void SetTabControlMultiline(TabControl control, bool multiline)
    {
        control.Multiline = multiline;
    }

    /// <summary>
    /// GetString returns null for an absent key and throws InvalidCastException when the resource
    /// is not a string.
    /// </summary>
    internal static string GetResourceString(System.Resources.ResourceManager resourceManager, string key)
    {
        return resourceManager.GetString(key);
    }

    /// <summary>
    /// Limits typed input only; text assigned from code can be longer.
    /// </summary>
    internal static void SetTextBoxMaxLength(TextBoxBase textBoxBase, int maxLength)
    {
        textBoxBase.MaxLength = maxLength;
    }

    internal static void AddComboBoxItems(ComboBox.ObjectCollection objectCollection, object[] items)
    {
        objectCollection.AddRange(items);
    }

    /// <summary>
    /// Outside BeginInit/EndInit a value outside Minimum..Maximum throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal static void SetNumericUpDownValue(NumericUpDown numericUpDown, decimal value)
    {
        numericUpDown.Value = value;
    }

    internal static void SetControlForeColor(Control control, Color foreColor)
    {
        control.ForeColor = foreColor;
    }

    internal static void SetTextBoxMultiline(TextBoxBase textBoxBase, bool multiline)
    {
        textBoxBase.Multiline = multiline;
    }

    internal static void SetNotifyIconText(NotifyIcon notifyIcon, string text)
    {
        notifyIcon.Text = text;
    }

    /// <summary>
    /// Controls are scaled by current size over this size: (96, 96) with Dpi mode at 144 DPI scales
    /// everything by 1.5.
    /// </summary>
    internal static void SetContainerAutoScaleDimensions(ContainerControl control, SizeF autoScaleDimensions)
    {
        control.AutoScaleDimensions = autoScaleDimensions;
    }

    internal static void SetContainerAutoScaleMode(ContainerControl control, AutoScaleMode autoScaleMode)
    {
        control.AutoScaleMode = autoScaleMode;
    }

    /// <summary>
    /// ClientSize excludes the border and title bar, so the outer form is larger.
    /// </summary>
    internal static void SetFormClientSize(Form form, Size clientSize)
    {
        form.ClientSize = clientSize;
    }

    internal static Control.ControlCollection GetControlCollectionOf(Control control)
    {
        return control.Controls;
    }

    internal static void SetFormBorderStyle(Form form, FormBorderStyle formBorderStyle)
    {
        form.FormBorderStyle = formBorderStyle;
    }

    internal static void SetFormMargin(Form form, Padding margin)
    {
        form.Margin = margin;
    }

    internal static void SetFormMaximizeBox(Form form, bool maximizeBox)
    {
        form.MaximizeBox = maximizeBox;
    }

    internal static void SetControlIdentifier(Control control, string name)
    {
        control.Name = name;
    }

    /// <summary>
    /// Uses +=, so calling this twice with the same handler makes it run twice per closing.
    /// </summary>
    internal static void AddFormClosingHandler(Form form, FormClosingEventHandler formClosing)
    {
        form.FormClosing += formClosing;
    }

    /// <summary>
    /// Passing false lowers the suspend count without an immediate layout pass, which
    /// PerformControlLayout can then trigger.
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
    /// Ends the deferred-initialization window from BeginInitialization, at which point deferred
    /// checks such as value ranges run.
    /// </summary>
    internal static void EndInitialization(ISupportInitialize supportInitialize)
    {
        supportInitialize.EndInit();
    }

    internal static void ResumeContainerLayout(Control control, bool performLayout)
    {
        control.ResumeLayout(performLayout);
    }

    internal static void PerformContainerLayout(Control control)
    {
        control.PerformLayout();
    }

    /// <summary>
    /// A fixed seed gives the same number sequence on every run.
    /// </summary>
    internal static Random CreateRandom(int seed)
    {
        return new Random(seed);
    }

    /// <summary>
    /// Loggers bound to this switch drop events below the new level from then on: setting Warning
    /// drops Information and Debug events.
    /// </summary>
    internal static void SetLoggerMinimumLevel(LoggingLevelSwitch loggingLevelSwitch, LogEventLevel minimumLevel)
    {
        loggingLevelSwitch.MinimumLevel = minimumLevel;
    }
}
