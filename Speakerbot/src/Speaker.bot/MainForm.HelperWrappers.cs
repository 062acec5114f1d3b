/*
 * Static pass-through helpers inside the partial MainForm class, each forwarding a single call to
 * WinForms, GDI+, ADO.NET, Serilog, threading types or the app's own device, status and clip
 * types. None of them holds state or checks its arguments, so every exception and side effect is
 * the wrapped member's own. Some helpers must be called in pairs or in order: EnterMonitor before
 * ExitMonitor, BeginListViewUpdate before EndListViewUpdate, CreateDataRow before AddDataRow, and
 * the Graphics setters before DrawScaledImage. GetFormHandle is the only instance method, because
 * it reads this form's own Handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class MainForm : Form
{
    internal static void SetListViewItemSelected(ListViewItem item, bool selected)
    {
        item.Selected = selected;
    }

    internal static void AddComboBoxSelectedIndexChanged(ComboBox comboBox, EventHandler handler)
    {
        comboBox.SelectedIndexChanged += handler;
    }

    internal static void ClearListBoxItems(ListBox.ObjectCollection items)
    {
        items.Clear();
    }

    /// <summary>
    /// Returns the zero-based index the ListBox gave the new item, which can differ from the last
    /// position when the ListBox is sorted.
    /// </summary>
    internal static int AddListBoxItem(ListBox.ObjectCollection items, object item)
    {
        return items.Add(item);
    }

    internal static void SetControlTag(Control control, object tag)
    {
        control.Tag = tag;
    }

    /// <summary>
    /// Enum.HasFlag throws ArgumentException when the two values have different enum types. A zero
    /// flag always yields true, so a check against a "None" member cannot tell values apart.
    /// </summary>
    internal static bool HasEnumFlag(Enum value, Enum flag)
    {
        return value.HasFlag(flag);
    }

    internal static void AddControlMouseDoubleClick(Control control, MouseEventHandler handler)
    {
        control.MouseDoubleClick += handler;
    }

    internal static void AddControlTextChanged(Control control, EventHandler handler)
    {
        control.TextChanged += handler;
    }

    internal static object GetControlTag(Control control)
    {
        return control.Tag;
    }

    internal static void SetFolderBrowserShowNewFolderButton(FolderBrowserDialog dialog, bool show)
    {
        dialog.ShowNewFolderButton = show;
    }

    internal static void SetFolderBrowserSelectedPath(FolderBrowserDialog dialog, string path)
    {
        dialog.SelectedPath = path;
    }

    internal static void SetFolderBrowserDescription(FolderBrowserDialog dialog, string description)
    {
        dialog.Description = description;
    }

    /// <summary>
    /// Blocks until the dialog closes. Passing the owner keeps the dialog modal to that window.
    /// </summary>
    internal static DialogResult ShowCommonDialog(CommonDialog dialog, IWin32Window owner)
    {
        return dialog.ShowDialog(owner);
    }

    internal static string GetFolderBrowserSelectedPath(FolderBrowserDialog dialog)
    {
        return dialog.SelectedPath;
    }

    internal static object GetListBoxSelectedItem(ListBox listBox)
    {
        return listBox.SelectedItem;
    }

    internal static void RemoveListBoxItem(ListBox.ObjectCollection items, object item)
    {
        items.Remove(item);
    }

    internal static void SetListBoxSelectedItem(ListBox listBox, object item)
    {
        listBox.SelectedItem = item;
    }

    internal static void AddListViewItemSelectionChanged(ListView listView, ListViewItemSelectionChangedEventHandler handler)
    {
        listView.ItemSelectionChanged += handler;
    }

    internal static void SetControlVisible(Control control, bool visible)
    {
        control.Visible = visible;
    }

    internal static bool IsControlKeyPressed(KeyEventArgs e)
    {
        return e.Control;
    }

    /// <summary>
    /// Insert throws ArgumentOutOfRangeException unless index lies in 0..Count, so inserting at
    /// Count appends to the end.
    /// </summary>
    internal static ListViewItem InsertListViewItem(ListView.ListViewItemCollection items, int index, ListViewItem item)
    {
        return items.Insert(index, item);
    }

    internal static void SetListViewItemFocused(ListViewItem item, bool focused)
    {
        item.Focused = focused;
    }

    internal static void SetKeyEventHandled(KeyEventArgs e, bool handled)
    {
        e.Handled = handled;
    }

    /// <summary>
    /// Builds a new Regex on each call. An invalid pattern throws ArgumentException here, not later
    /// when the Regex is used.
    /// </summary>
    internal static Regex CreateRegex(string pattern)
    {
        return new Regex(pattern);
    }


    /// <summary>
    /// The static Regex.Replace caches parsed patterns. In the replacement, $1 or ${name} insert
    /// captured groups, so a literal dollar sign must be written as $$.
    /// </summary>
    internal static string ReplaceByRegex(string input, string pattern, string replacement)
    {
        return Regex.Replace(input, pattern, replacement);
    }

    /// <summary>
    /// String concatenation treats null as empty, so ("a", null, "c", "d") gives "acd" without an
    /// exception.
    /// </summary>
    internal static string ConcatenateFourStrings(string first, string second, string third, string fourth)
    {
        return first + second + third + fourth;
    }

    /// <summary>
    /// The message is used as a Serilog message template, so any text in braces is parsed as a
    /// named property instead of being logged as written.
    /// </summary>
    internal static void LogError(string message)
    {
        Serilog.Log.Error(message);
    }

    internal static void AddCheckBoxCheckedChanged(CheckBox checkBox, EventHandler handler)
    {
        checkBox.CheckedChanged += handler;
    }

    /// <summary>
    /// Shows a modal box and returns which button closed it, e.g. DialogResult.Yes for
    /// MessageBoxButtons.YesNo.
    /// </summary>
    internal static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
        return MessageBox.Show(text, caption, buttons, icon);
    }

    internal static void LogInformation(string message)
    {
        Serilog.Log.Information(message);
    }

    internal static void SetPictureBoxImage(PictureBox pictureBox, Image image)
    {
        pictureBox.Image = image;
    }

    internal static void RefreshControl(Control control)
    {
        control.Refresh();
    }

    internal static Font GetMessageBoxFont()
    {
        return SystemFonts.MessageBoxFont;
    }

    internal static FontFamily GetFontFamily(Font font)
    {
        return font.FontFamily;
    }

    /// <summary>
    /// Throws ArgumentException if the family does not support the requested style, e.g. Italic on
    /// a family that has no italic face.
    /// </summary>
    internal static Font CreateFontWithStyle(FontFamily family, float size, FontStyle style)
    {
        return new Font(family, size, style);
    }

    internal static void SetControlFont(Control control, Font font)
    {
        control.Font = font;
    }

    internal static string GetStatusTitle(StatusEventArgs args)
    {
        return args.Title;
    }

    internal static string GetStatusMessage(StatusEventArgs args)
    {
        return args.Message;
    }

    /// <summary>
    /// Returns only the access token. Any other fields of the OAuthTokens instance stay untouched.
    /// </summary>
    internal static string GetAccessToken(Speaker.bot.Models.OAuthTokens source)
    {
        return source.AccessToken;
    }

    internal static char GetPasswordChar(TextBox textBox)
    {
        return textBox.PasswordChar;
    }

    /// <summary>
    /// Setting '\0' shows the text in plain form, and any other character masks each typed
    /// character, so toggling between the two works as a show or hide switch.
    /// </summary>
    internal static void SetPasswordChar(TextBox textBox, char passwordChar)
    {
        textBox.PasswordChar = passwordChar;
    }

    /// <summary>
    /// A null on both sides compares equal. With StringComparison.OrdinalIgnoreCase, "Abc" and
    /// "aBC" compare equal, while Ordinal tells them apart.
    /// </summary>
    internal static bool StringsEqualWithComparison(string first, string second, StringComparison comparison)
    {
        return string.Equals(first, second, comparison);
    }


    internal static Font CreateFontBySize(FontFamily family, float size)
    {
        return new Font(family, size);
    }

    /// <summary>
    /// WebRequest.Create chooses the request type from the URL scheme and throws
    /// NotSupportedException for a scheme it has no handler for.
    /// </summary>
    internal static WebRequest CreateWebRequest(string url)
    {
        return WebRequest.Create(url);
    }

    /// <summary>
    /// Throws WebException for HTTP error statuses and network failures. The caller owns the
    /// returned response and must dispose it.
    /// </summary>
    internal static WebResponse GetWebResponse(WebRequest request)
    {
        return request.GetResponse();
    }

    internal static Stream GetResponseStream(WebResponse response)
    {
        return response.GetResponseStream();
    }

    /// <summary>
    /// GDI+ needs the stream to stay open for the whole life of the returned Image, so disposing
    /// the stream first can make later drawing or saving fail.
    /// </summary>
    internal static Image LoadImageFromStream(Stream stream)
    {
        return Image.FromStream(stream);
    }

    /// <summary>
    /// Width and height must be positive. A format with an alpha channel, such as Format32bppArgb,
    /// keeps areas that are never drawn transparent.
    /// </summary>
    internal static Bitmap CreateBitmap(int width, int height, PixelFormat format)
    {
        return new Bitmap(width, height, format);
    }

    internal static float GetHorizontalResolution(Image image)
    {
        return image.HorizontalResolution;
    }

    internal static float GetVerticalResolution(Image image)
    {
        return image.VerticalResolution;
    }

    /// <summary>
    /// Copying the source image's DPI onto the new bitmap makes GDI+ draw at pixel size. With
    /// differing DPI a 96-dpi source drawn onto a 72-dpi target would be rescaled.
    /// </summary>
    internal static void SetBitmapResolution(Bitmap bitmap, float horizontal, float vertical)
    {
        bitmap.SetResolution(horizontal, vertical);
    }

    /// <summary>
    /// The returned Graphics draws onto the image and must be disposed by the caller. GDI+ cannot
    /// create one for indexed pixel formats.
    /// </summary>
    internal static Graphics CreateGraphicsFromImage(Image image)
    {
        return Graphics.FromImage(image);
    }

    internal static GraphicsPath CreateGraphicsPath()
    {
        return new GraphicsPath();
    }

    internal static ImageAttributes CreateImageAttributes()
    {
        return new ImageAttributes();
    }

    internal static void SetGraphicsSmoothingMode(Graphics graphics, SmoothingMode mode)
    {
        graphics.SmoothingMode = mode;
    }

    internal static void SetGraphicsCompositingQuality(Graphics graphics, CompositingQuality quality)
    {
        graphics.CompositingQuality = quality;
    }

    internal static void SetGraphicsInterpolationMode(Graphics graphics, InterpolationMode mode)
    {
        graphics.InterpolationMode = mode;
    }

    internal static void SetGraphicsPixelOffsetMode(Graphics graphics, PixelOffsetMode mode)
    {
        graphics.PixelOffsetMode = mode;
    }

    /// <summary>
    /// Adds an ellipse inscribed in the given rectangle. Equal width and height, e.g. 0,0,64,64,
    /// give a circle.
    /// </summary>
    internal static void AddPathEllipse(GraphicsPath path, int x, int y, int width, int height)
    {
        path.AddEllipse(x, y, width, height);
    }

    /// <summary>
    /// After this, drawing on the Graphics is limited to the path. CombineMode.Replace discards any
    /// earlier clip, while Intersect narrows it.
    /// </summary>
    internal static void SetGraphicsClip(Graphics graphics, GraphicsPath path, CombineMode mode)
    {
        graphics.SetClip(path, mode);
    }

    /// <summary>
    /// A wrap mode such as TileFlipXY makes GDI+ sample mirrored pixels at the image edges during
    /// scaling, so no faint border bleeds in from outside the image.
    /// </summary>
    internal static void SetImageAttributesWrapMode(ImageAttributes attributes, WrapMode mode)
    {
        attributes.SetWrapMode(mode);
    }

    internal static int GetImageWidth(Image image)
    {
        return image.Width;
    }

    internal static int GetImageHeight(Image image)
    {
        return image.Height;
    }

    /// <summary>
    /// Scales the source rectangle, given in the stated unit, into the destination rectangle. For
    /// example, source 0,0,200,100 drawn into a 50x50 destination squeezes the width by 4 and the
    /// height by 2, and the attributes and Graphics modes set earlier control the sampling.
    /// </summary>
    internal static void DrawScaledImage(Graphics graphics, Image image, Rectangle destination, int sourceX, int sourceY, int sourceWidth, int sourceHeight, GraphicsUnit unit, ImageAttributes attributes)
    {
        graphics.DrawImage(image, destination, sourceX, sourceY, sourceWidth, sourceHeight, unit, attributes);
    }

    internal static bool IsStatusError(StatusEventArgs args)
    {
        return args.IsError;
    }

    /// <summary>
    /// Positional holes are filled in order, e.g. ("{0} items", 3) gives "3 items". A format with a
    /// hole index past the arguments throws FormatException.
    /// </summary>
    internal static string FormatString(string format, object arg)
    {
        return string.Format(format, arg);
    }

    /// <summary>
    /// Removing a handler that was never attached does nothing. A handler that stays attached keeps
    /// its target reachable through the timer.
    /// </summary>
    internal static void RemoveTimerTick(System.Windows.Forms.Timer timer, EventHandler handler)
    {
        timer.Tick -= handler;
    }

    internal static void StopTimer(System.Windows.Forms.Timer timer)
    {
        timer.Stop();
    }

    /// <summary>
    /// Disposing a component releases its resources, and using it afterwards can throw
    /// ObjectDisposedException.
    /// </summary>
    internal static void DisposeComponent(Component component)
    {
        component.Dispose();
    }

    internal static void RemoveListViewItem(ListView.ListViewItemCollection items, ListViewItem item)
    {
        items.Remove(item);
    }

    internal static Icon GetFormIcon(Form form)
    {
        return form.Icon;
    }

    internal static void SetNotifyIconIcon(NotifyIcon notifyIcon, Icon icon)
    {
        notifyIcon.Icon = icon;
    }

    internal static void AddControlResize(Control control, EventHandler handler)
    {
        control.Resize += handler;
    }

    internal static void AddNotifyIconDoubleClick(NotifyIcon notifyIcon, EventHandler handler)
    {
        notifyIcon.DoubleClick += handler;
    }

    internal static void SetNotifyIconContextMenu(NotifyIcon notifyIcon, ContextMenuStrip menu)
    {
        notifyIcon.ContextMenuStrip = menu;
    }

    internal static ContextMenuStrip GetNotifyIconContextMenu(NotifyIcon notifyIcon)
    {
        return notifyIcon.ContextMenuStrip;
    }

    internal static void SetToolStripItemTag(ToolStripItem item, object tag)
    {
        item.Tag = tag;
    }

    internal static void AddToolStripItemClick(ToolStripItem item, EventHandler handler)
    {
        item.Click += handler;
    }

    internal static void SetToolStripItemEnabled(ToolStripItem item, bool enabled)
    {
        item.Enabled = enabled;
    }

    internal static void SetToolStripItemVisible(ToolStripItem item, bool visible)
    {
        item.Visible = visible;
    }

    internal static void SetToolStripMenuItemChecked(ToolStripMenuItem item, bool isChecked)
    {
        item.Checked = isChecked;
    }

    /// <summary>
    /// Ordinal, case-sensitive comparison. Two nulls are equal, and null never equals a non-null
    /// string.
    /// </summary>
    internal static bool StringsEqual(string first, string second)
    {
        return string.Equals(first, second);
    }

    internal static FormWindowState GetFormWindowState(Form form)
    {
        return form.WindowState;
    }

    internal static void HideControl(Control control)
    {
        control.Hide();
    }

    internal static void SetNotifyIconVisible(NotifyIcon notifyIcon, bool visible)
    {
        notifyIcon.Visible = visible;
    }

    internal static void ShowControl(Control control)
    {
        control.Show();
    }

    internal static void SetFormWindowState(Form form, FormWindowState state)
    {
        form.WindowState = state;
    }

    internal static void CloseForm(Form form)
    {
        form.Close();
    }

    internal static DataTable CreateDataTable(string tableName)
    {
        return new DataTable(tableName);
    }

    internal static DataColumnCollection GetDataTableColumns(DataTable table)
    {
        return table.Columns;
    }

    /// <summary>
    /// Throws DuplicateNameException when a column with that name, compared case-insensitively,
    /// already exists in the table.
    /// </summary>
    internal static DataColumn AddDataColumn(DataColumnCollection columns, string columnName, Type type)
    {
        return columns.Add(columnName, type);
    }

    internal static DataView CreateDataView(DataTable table)
    {
        return new DataView(table);
    }

    /// <summary>
    /// Takes a sort expression such as "Name ASC". A column name the table does not have throws
    /// IndexOutOfRangeException.
    /// </summary>
    internal static void SetDataViewSort(DataView view, string sort)
    {
        view.Sort = sort;
    }

    /// <summary>
    /// The filter uses DataColumn expression syntax, e.g. "Name LIKE 'a%'", and a malformed
    /// expression throws on assignment. An empty string removes the filter.
    /// </summary>
    internal static void SetDataViewRowFilter(DataView view, string filter)
    {
        view.RowFilter = filter;
    }

    internal static UnboundedChannelOptions CreateUnboundedChannelOptions()
    {
        return new UnboundedChannelOptions();
    }

    /// <summary>
    /// True tells the channel that at most one reader runs at a time, which allows a faster
    /// implementation. Reading from two places concurrently breaks that promise.
    /// </summary>
    internal static void SetChannelSingleReader(ChannelOptions options, bool singleReader)
    {
        options.SingleReader = singleReader;
    }

    /// <summary>
    /// StartNew on this factory schedules on TaskScheduler.Current, not always on the thread pool,
    /// unlike Task.Run in RunAction.
    /// </summary>
    internal static TaskFactory GetTaskFactory()
    {
        return Task.Factory;
    }

    internal static void AddDataViewListChanged(DataView view, ListChangedEventHandler handler)
    {
        view.ListChanged += handler;
    }

    internal static void SetListControlDisplayMember(ListControl control, string displayMember)
    {
        control.DisplayMember = displayMember;
    }

    /// <summary>
    /// Lets callers skip UI updates for a form or control that is already disposed, since most
    /// members then throw ObjectDisposedException.
    /// </summary>
    internal static bool IsControlDisposed(Control control)
    {
        return control.IsDisposed;
    }

    /// <summary>
    /// NewRow only creates a row with the table's schema. The row stays detached, and invisible to
    /// any DataView, until AddDataRow adds it to the Rows collection.
    /// </summary>
    internal static DataRow CreateDataRow(DataTable table)
    {
        return table.NewRow();
    }

    /// <summary>
    /// An unknown column name throws ArgumentException. A value that cannot be converted to the
    /// column's type also throws.
    /// </summary>
    internal static void SetDataRowValue(DataRow row, string columnName, object value)
    {
        row[columnName] = value;
    }

    internal static DataRowCollection GetDataTableRows(DataTable table)
    {
        return table.Rows;
    }

    internal static void AddDataRow(DataRowCollection rows, DataRow row)
    {
        // Throws ArgumentException if the row belongs to another table or has already been added.
        // Adding it raises ListChanged on views over the table.
        rows.Add(row);
    }

    /// <summary>
    /// Reading Handle forces the window to be created, so this check lets code avoid Invoke or
    /// BeginInvoke before a handle exists.
    /// </summary>
    internal static bool IsControlHandleCreated(Control control)
    {
        return control.IsHandleCreated;
    }

    /// <summary>
    /// lockTaken must be false on entry, otherwise ArgumentException is thrown. Monitor sets it to
    /// true only once the lock is held, so a finally block can call ExitMonitor only when lockTaken
    /// is true.
    /// </summary>
    internal static void EnterMonitor(object lockObject, ref bool lockTaken)
    {
        Monitor.Enter(lockObject, ref lockTaken);
    }

    internal static object GetDataRowViewValue(DataRowView rowView, string columnName)
    {
        return rowView[columnName];
    }

    /// <summary>
    /// Calls ToString on the instance, so a null value throws NullReferenceException.
    /// </summary>
    internal static string ObjectToString(object value)
    {
        return value.ToString();
    }

    /// <summary>
    /// Throws SynchronizationLockException if the current thread does not hold the lock, so it must
    /// run on the same thread that called EnterMonitor.
    /// </summary>
    internal static void ExitMonitor(object lockObject)
    {
        Monitor.Exit(lockObject);
    }

    internal static void StopTimerNow(System.Windows.Forms.Timer timer)
    {
        timer.Stop();
    }

    internal static void RemoveControlTextChanged(Control control, EventHandler handler)
    {
        control.TextChanged -= handler;
    }

    internal static void EnsureListViewItemVisible(ListViewItem item)
    {
        item.EnsureVisible();
    }

    internal static void LogErrorWithException(Exception ex, string message)
    {
        Serilog.Log.Error(ex, message);
    }

    internal static Point GetCursorPosition()
    {
        return Cursor.Position;
    }

    /// <summary>
    /// Location is in screen coordinates, which matches Cursor.Position, so passing
    /// GetCursorPosition opens the drop-down at the mouse pointer.
    /// </summary>
    internal static void ShowDropDownAt(ToolStripDropDown dropDown, Point location)
    {
        dropDown.Show(location);
    }

    /// <summary>
    /// After a data source is set, the Items collection can no longer be changed directly. Setting
    /// a new data source rebuilds the list and can raise SelectedIndexChanged.
    /// </summary>
    internal static void SetComboBoxDataSource(ComboBox comboBox, object dataSource)
    {
        comboBox.DataSource = dataSource;
    }

    internal static NamedItem CreateDeviceItem()
    {
        return new NamedItem();
    }

    internal static void SetDeviceName(NamedItem device, string name)
    {
        device.Name = name;
    }

    internal static void SetDeviceId(NamedItem device, Guid? id)
    {
        device.Id = id;
    }

    /// <summary>
    /// Stores the flag in the item's SuppressSuffix property.
    /// </summary>
    internal static void SetDeviceActive(NamedItem device, bool active)
    {
        device.SuppressSuffix = active;
    }

    internal static ICollection<NamedItem> GetRenderDevices(DeviceNotifier notifier)
    {
        return notifier.RenderDevices;
    }

    internal static void SubscribeDevicesChanged(DeviceNotifier notifier, EventHandler handler)
    {
        notifier.DevicesChanged += handler;
    }

    internal static void AddListViewSelectedIndexChanged(ListView listView, EventHandler handler)
    {
        listView.SelectedIndexChanged += handler;
    }

    internal static void AddTrackBarValueChanged(TrackBar trackBar, EventHandler handler)
    {
        trackBar.ValueChanged += handler;
    }

    internal static int GetMouseX(MouseEventArgs e)
    {
        return e.X;
    }

    internal static int GetMouseY(MouseEventArgs e)
    {
        return e.Y;
    }

    /// <summary>
    /// Coordinates are in the ListView's client space, as MouseEventArgs X and Y are.
    /// GetHitTestItem returns null when no item lies under the point.
    /// </summary>
    internal static ListViewHitTestInfo HitTestListView(ListView listView, int x, int y)
    {
        return listView.HitTest(x, y);
    }

    internal static ListViewItem GetHitTestItem(ListViewHitTestInfo info)
    {
        return info.Item;
    }

    /// <summary>
    /// Stops redrawing until EndListViewUpdate is called, so adding many items repaints once. The
    /// two calls must be balanced, or the list stays frozen.
    /// </summary>
    internal static void BeginListViewUpdate(ListView listView)
    {
        listView.BeginUpdate();
    }

    internal static void EndListViewUpdate(ListView listView)
    {
        listView.EndUpdate();
    }

    internal static TreeNode AddTreeNode(TreeNodeCollection nodes, string text)
    {
        return nodes.Add(text);
    }

    internal static TreeNodeCollection GetTreeNodeChildren(TreeNode node)
    {
        return node.Nodes;
    }

    internal static int GetTreeNodeCount(TreeNodeCollection nodes)
    {
        return nodes.Count;
    }

    internal static void ExpandAllTreeNodes(TreeView treeView)
    {
        treeView.ExpandAll();
    }

    internal static Guid? GetDeviceId(NamedItem device)
    {
        return device.Id;
    }

    internal static string ConcatenateStrings(string first, string second)
    {
        return first + second;
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException when the value lies outside Minimum..Maximum, so stored
    /// settings may need clamping first.
    /// </summary>
    internal static void SetTrackBarValue(TrackBar trackBar, int value)
    {
        trackBar.Value = value;
    }

    /// <summary>
    /// Case-insensitive prefix match from the first item. It returns the index of the first match,
    /// e.g. "en" matches "English", or -1 when nothing matches.
    /// </summary>
    internal static int FindComboBoxString(ComboBox comboBox, string text)
    {
        return comboBox.FindString(text);
    }

    internal static int GetTrackBarValue(TrackBar trackBar)
    {
        return trackBar.Value;
    }

    internal static void AddControlKeyPress(Control control, KeyPressEventHandler handler)
    {
        control.KeyPress += handler;
    }

    internal static void SetTextBoxSelectionStart(TextBoxBase textBox, int start)
    {
        textBox.SelectionStart = start;
    }

    internal static char GetKeyPressChar(KeyPressEventArgs e)
    {
        return e.KeyChar;
    }

    /// <summary>
    /// Marking the key press handled stops the character from reaching the control, which is how a
    /// KeyPress handler can reject input.
    /// </summary>
    internal static void SetKeyPressHandled(KeyPressEventArgs e, bool handled)
    {
        e.Handled = handled;
    }

    internal static object CreateObject()
    {
        return new object();
    }

    internal static System.Timers.Timer CreateTimersTimer()
    {
        return new System.Timers.Timer();
    }

    /// <summary>
    /// Reads PluginRegistry.Plugins only for whatever its getter does and discards the value.
    /// </summary>
    internal static void InitializeStartup()
    {
        _ = PluginRegistry.Plugins;
    }

    internal static string FormatStringThreeArgs(string format, object arg0, object arg1, object arg2)
    {
        return string.Format(format, arg0, arg1, arg2);
    }

    internal static string GetExecutablePath()
    {
        return Application.ExecutablePath;
    }

    /// <summary>
    /// Takes the icon the shell associates with the file, such as the executable's own icon. Throws
    /// FileNotFoundException if the path does not exist.
    /// </summary>
    internal static Icon ExtractIconFromFile(string filePath)
    {
        return Icon.ExtractAssociatedIcon(filePath);
    }

    internal static void SetFormIcon(Form form, Icon icon)
    {
        form.Icon = icon;
    }

    internal static ComboBox.ObjectCollection GetComboBoxItems(ComboBox comboBox)
    {
        return comboBox.Items;
    }

    internal static int AddComboBoxItem(ComboBox.ObjectCollection items, object item)
    {
        return items.Add(item);
    }

    internal static void SetComboBoxSelectedItem(ComboBox comboBox, object item)
    {
        comboBox.SelectedItem = item;
    }

    internal static void RefreshDevices(DeviceNotifier notifier)
    {
        notifier.RefreshDevices();
    }

    internal static void SetTimerAutoReset(System.Timers.Timer timer, bool autoReset)
    {
        timer.AutoReset = autoReset;
    }

    /// <summary>
    /// Interval is in milliseconds and must be greater than zero. With AutoReset false the Elapsed
    /// event fires only once per Start.
    /// </summary>
    internal static void SetTimerInterval(System.Timers.Timer timer, double interval)
    {
        timer.Interval = interval;
    }

    internal static void AddTimerElapsed(System.Timers.Timer timer, System.Timers.ElapsedEventHandler handler)
    {
        // Elapsed runs on a thread-pool thread unless a SynchronizingObject is set, so handlers
        // must marshal any UI access back to the form.
        timer.Elapsed += handler;
    }

    internal static TabControl.TabPageCollection GetTabPages(TabControl tabControl)
    {
        return tabControl.TabPages;
    }

    internal static void RemoveTabPage(TabControl.TabPageCollection pages, TabPage page)
    {
        pages.Remove(page);
    }

    /// <summary>
    /// Reading Handle creates the window if it does not exist yet, and it must be read on the UI
    /// thread.
    /// </summary>
    internal IntPtr GetFormHandle()
    {
        return this.Handle;
    }

    internal static Color GetTreeNodeBackColor(TreeNode node)
    {
        return node.BackColor;
    }

    internal static void SetTreeNodeBackColor(TreeNode node, Color color)
    {
        node.BackColor = color;
    }

    internal static void EnsureTreeNodeVisible(TreeNode node)
    {
        node.EnsureVisible();
    }

    internal static Task RunAction(Action action)
    {
        return Task.Run(action);
    }

    /// <summary>
    /// Task.Run unwraps the inner task, so the returned Task completes when the async function
    /// finishes, not when it reaches its first await.
    /// </summary>
    internal static Task RunAsyncFunc(Func<Task> function)
    {
        return Task.Run(function);
    }

    internal static void RemoveFormClosedHandler(Form form, FormClosedEventHandler handler)
    {
        form.FormClosed -= handler;
    }

    internal static void RemoveToolStripItem(ToolStripItemCollection items, ToolStripItem item)
    {
        items.Remove(item);
    }

    internal static ToolStripLabel CreateToolStripLabel(string text)
    {
        return new ToolStripLabel(text);
    }

    internal static void SetToolStripItemAlignment(ToolStripItem item, ToolStripItemAlignment alignment)
    {
        item.Alignment = alignment;
    }

    internal static void SetToolStripItemPadding(ToolStripItem item, Padding padding)
    {
        item.Padding = padding;
    }

    internal static string GetPropertyName(PropertyChangedEventArgs e)
    {
        return e.PropertyName;
    }

    internal static void SetComboBoxDroppedDown(ComboBox comboBox, bool droppedDown)
    {
        comboBox.DroppedDown = droppedDown;
    }

    internal static BindingContext CreateBindingContext()
    {
        return new BindingContext();
    }

    /// <summary>
    /// A separate BindingContext gives the control its own currency position, so two ComboBoxes
    /// bound to the same source can select independently.
    /// </summary>
    internal static void SetControlBindingContext(Control control, BindingContext context)
    {
        control.BindingContext = context;
    }

    internal static IEnumerator GetComboBoxEnumerator(ComboBox.ObjectCollection items)
    {
        return items.GetEnumerator();
    }

    internal static string GetListItemText(ListControl control, object item)
    {
        return control.GetItemText(item);
    }

    internal static Font GetControlFont(Control control)
    {
        return control.Font;
    }

    /// <summary>
    /// Returns the text's pixel size in that font. With GetVerticalScrollBarWidth, a 180-pixel item
    /// plus a 17-pixel scroll bar gives a drop-down width of 197.
    /// </summary>
    internal static Size MeasureTextSize(string text, Font font)
    {
        return TextRenderer.MeasureText(text, font);
    }

    internal static int GetVerticalScrollBarWidth()
    {
        return SystemInformation.VerticalScrollBarWidth;
    }

    internal static void SetComboBoxDropDownWidth(ComboBox comboBox, int width)
    {
        comboBox.DropDownWidth = width;
    }

    internal static CloseReason GetCloseReason(FormClosingEventArgs e)
    {
        return e.CloseReason;
    }

    /// <summary>
    /// Together with GetCloseReason, a handler can cancel only some closes, e.g. a UserClosing
    /// close, and let shutdown reasons through.
    /// </summary>
    internal static void SetCancel(CancelEventArgs e, bool cancel)
    {
        e.Cancel = cancel;
    }

    internal static bool IsTimerEnabled(System.Timers.Timer timer)
    {
        return timer.Enabled;
    }

    internal static void StopElapsedTimer(System.Timers.Timer timer)
    {
        timer.Stop();
    }

    internal static void RemoveTimerElapsed(System.Timers.Timer timer, System.Timers.ElapsedEventHandler handler)
    {
        timer.Elapsed -= handler;
    }

    /// <summary>
    /// Returns null when no new process is started, e.g. when the shell hands the request to an
    /// already running process. Throws Win32Exception when the file cannot be run.
    /// </summary>
    internal static Process StartProcess(string fileName, string arguments)
    {
        return Process.Start(fileName, arguments);
    }

    internal static void ClearListBoxSelection(ListBox listBox)
    {
        listBox.ClearSelected();
    }

    /// <summary>
    /// Casts the AudioSession to VoiceClip, which throws InvalidCastException for any other session
    /// type. The GetClip helpers below all cast the same way.
    /// </summary>
    internal static object GetClipContext(AudioSession args)
    {
        return ((VoiceClip)args).Context;
    }

    internal static string GetClipVoiceName(AudioSession args)
    {
        return ((VoiceClip)args).VoiceName;
    }

    internal static double GetClipPitch(AudioSession args)
    {
        return ((VoiceClip)args).Pitch;
    }

    internal static double GetClipVolume(AudioSession args)
    {
        return ((VoiceClip)args).Volume;
    }

    /// <summary>
    /// Rate is narrowed with an explicit float cast.
    /// </summary>
    internal static float GetClipRate(AudioSession args)
    {
        return (float)((VoiceClip)args).Rate;
    }

    internal static bool IsClipRandomVoice(AudioSession args)
    {
        return ((VoiceClip)args).IsRandomVoice;
    }

    internal static string FormatWithArguments(string format, object[] args)
    {
        return string.Format(format, args);
    }

    internal static string GetClipText(AudioSession args)
    {
        return ((VoiceClip)args).Text;
    }

    /// <summary>
    /// Positional arguments fill the template's named holes in order, e.g. "Speaking {Text}" with
    /// one argument.
    /// </summary>
    internal static void LogInformationWithArgs(string messageTemplate, object[] args)
    {
        Serilog.Log.Information(messageTemplate, args);
    }

    internal static ArgumentNullException CreateArgumentNullException(string paramName)
    {
        return new ArgumentNullException(paramName);
    }

    internal static bool IsMenuItemChecked(ToolStripMenuItem item)
    {
        return item.Checked;
    }

    internal static System.Windows.Forms.Timer CreateFormsTimer()
    {
        return new System.Windows.Forms.Timer();
    }

    /// <summary>
    /// Milliseconds, and zero or less throws ArgumentOutOfRangeException. Tick events run on the UI
    /// thread, so handlers may touch controls directly.
    /// </summary>
    internal static void SetFormsTimerInterval(System.Windows.Forms.Timer timer, int interval)
    {
        timer.Interval = interval;
    }

    internal static void AddFormsTimerTick(System.Windows.Forms.Timer timer, EventHandler handler)
    {
        timer.Tick += handler;
    }

    internal static void SetFormsTimerTag(System.Windows.Forms.Timer timer, object tag)
    {
        timer.Tag = tag;
    }

    internal static void StartFormsTimer(System.Windows.Forms.Timer timer)
    {
        timer.Start();
    }

    internal static void WriteConsoleLine(string text)
    {
        Console.WriteLine(text);
    }

    internal static object GetFormsTimerTag(System.Windows.Forms.Timer timer)
    {
        return timer.Tag;
    }

    internal static void RefreshRenderDevices(DeviceNotifier notifier)
    {
        notifier.RefreshRenderDevices();
    }

    internal static string TrimString(string text)
    {
        return text.Trim();
    }

    internal static void AddListBoxItemRange(ListBox.ObjectCollection items, object[] range)
    {
        items.AddRange(range);
    }

    internal static void AddFormClosedEvent(Form form, EventHandler handler)
    {
        form.Closed += handler;
    }

    internal static void RemoveFormClosedEvent(Form form, EventHandler handler)
    {
        form.Closed -= handler;
    }

    internal static Container CreateComponentContainer()
    {
        return new Container();
    }

    internal static ComponentResourceManager CreateResourceManager(Type type)
    {
        return new ComponentResourceManager(type);
    }

    internal static ToolStrip CreateToolStrip()
    {
        return new ToolStrip();
    }

    internal static ToolStripDropDownButton CreateToolStripDropDownButton()
    {
        return new ToolStripDropDownButton();
    }

    internal static ToolStripMenuItem CreateToolStripMenuItem()
    {
        return new ToolStripMenuItem();
    }


    internal static ContextMenuStrip CreateContextMenuStrip(IContainer container)
    {
        return new ContextMenuStrip(container);
    }




    internal static SplitContainer CreateSplitContainer()
    {
        return new SplitContainer();
    }




















    /// <summary>
    /// Must be matched by EndInit on the same component before the component is used, as
    /// designer-style setup does.
    /// </summary>
    internal static void BeginInitialize(ISupportInitialize component)
    {
        component.BeginInit();
    }

    internal static SplitterPanel GetSplitterPanel1(SplitContainer container)
    {
        return container.Panel1;
    }

    internal static SplitterPanel GetSplitterPanel2(SplitContainer container)
    {
        return container.Panel2;
    }

    /// <summary>
    /// Layout is deferred until ResumeLayout runs, so property changes made in between cause only
    /// one layout pass.
    /// </summary>
    internal static void SuspendLayoutOfControl(Control control)
    {
        control.SuspendLayout();
    }


    internal static void AddToolStripItemRange(ToolStripItemCollection items, ToolStripItem[] range)
    {
        items.AddRange(range);
    }






    internal static void SetToolStripItemDisplayStyle(ToolStripItem item, ToolStripItemDisplayStyle style)
    {
        item.DisplayStyle = style;
    }

    internal static void SetToolStripItemImage(ToolStripItem item, Image image)
    {
        item.Image = image;
    }

    internal static void SetToolStripItemImageTransparentColor(ToolStripItem item, Color color)
    {
        // Pixels of this color in the item's image are drawn as transparent.
        item.ImageTransparentColor = color;
    }
}
