/*
 * Shows one VoiceProfile3 as a ListView row of name, API token, model and formatted token count,
 * keeping the profile in Tag and Details. The row is a snapshot: nothing listens for later changes
 * to the profile.
 */
using System.Windows.Forms;

#region Public Classes

public class DetailListItem : ListViewItem
{

    #region Private Fields

    private readonly VoiceProfile3 _itemValue;

    #endregion

    #region Public Properties

    public VoiceProfile3 Details => this._itemValue;

    #endregion

    #region Public Constructors

    public DetailListItem(VoiceProfile3 item) :
        base(
            item.Name)
    {
        this._itemValue = item;
        this.Tag = item;
        this.SubItems.Add(
            item.ApiToken.ToString());
        this.SubItems.Add(
            item.Model.ToString());
        // MaxTokens appears in the row only if the format string has a {0} placeholder.
        this.SubItems.Add(
            string.Format(
                AutomaticMessages.TOKENS_AVAILABLE_FORMAT,
                item.MaxTokens));
    }

    #endregion

}

#endregion
