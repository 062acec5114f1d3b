#region Public Classes

public class ReferenceListItem : System.Windows.Forms.ListViewItem
{

    #region Private Fields

    private readonly VoiceRepository.PastVoice _itemValue;

    #endregion

    #region Public Properties

    public VoiceRepository.PastVoice Reference => this._itemValue;

    #endregion

    #region Public Constructors

    public ReferenceListItem(
        VoiceRepository.PastVoice item) :
        base()
    {
        this._itemValue = item;
        this.Tag = item;
    }

    #endregion

}

#endregion
