/*
 * Wraps one voice history entry as a list view row: the timestamp is the row text, and name,
 * pitch, rate and volume follow as sub-items in that column order.
 */
#region Public Classes

public class ReferenceListItem : System.Windows.Forms.ListViewItem
{

    #region Private Fields

    private readonly VoiceHistory.VoiceEntry _itemValue;

    #endregion

    #region Public Properties

    public VoiceHistory.VoiceEntry Reference => this._itemValue;

    #endregion

    #region Public Constructors

    public ReferenceListItem(
        VoiceHistory.VoiceEntry item) :
        base()
    {
        this._itemValue = item;
        // Tag and Reference both expose the same entry.
        this.Tag = item;
        this.Text = item.Timestamp.ToString();
        this.SubItems.Add(item.VoiceName);
        this.SubItems.Add(item.VoicePitch.ToString());
        this.SubItems.Add(item.VoiceRate.ToString());
        // Volume goes through a format string fetched from Module.s.
        this.SubItems.Add(string.Format(Module.s<string>(1921521509), item.VoiceVolume));
    }

    #endregion

}

#endregion
