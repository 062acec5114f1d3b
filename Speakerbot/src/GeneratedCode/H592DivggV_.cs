public partial class MainForm : System.Windows.Forms.Form {
    /// <summary>
    /// Removes the entry named by the clicked menu item's Tag. The awaited removal through
    /// appEvents comes first, and the key leaves the settings filter list only after that
    /// completes.
    /// </summary>
    private async void RemoveItemMenuClick(object sender, System.EventArgs e) {
        System.Windows.Forms.ToolStripMenuItem menuItem = sender as System.Windows.Forms.ToolStripMenuItem;
        if (menuItem == null) {
            return;
        }
        string key = menuItem.Tag.ToString();
        // An empty key ends the handler, so neither store is touched.
        if (string.IsNullOrEmpty(key)) {
            return;
        }
        await appEvents.RemoveEntryAsync(key);
        settings.Filters.Entries.Remove(key);
    }
    private async void InputTextChanged(object sender, System.EventArgs e) {
        MainForm.TextBoxHolder holder = new MainForm.TextBoxHolder();
        holder.InputBox = sender as System.Windows.Forms.TextBox;
        if (holder.InputBox == null) {
            return;
        }
        if (string.IsNullOrEmpty(holder.InputBox.Text)) {
            // Clearing the box resets lastInputText to null, and that null value is still sent
            // below.
            lastInputText = null;
        } else {
            // A true result skips sending and leaves lastInputText unchanged.
            if (await holder.CheckInputAsync()) {
                return;
            }
            // Repeated text is not resent, so only changed, non-empty text reaches the connection.
            if (holder.InputBox.Text == lastInputText) {
                return;
            }
            lastInputText = holder.InputBox.Text;
        }
        connectionService.SendValue(KnownGuids.TertiaryGuid, lastInputText);
    }
}
