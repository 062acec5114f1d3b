public class ToggleState
{
    private bool _isEnabled = false;
    private bool _isVisible = false;
    private int _level;

    public bool IsEnabled
    {
        get
        {
            return this._isEnabled;
        }
        set
        {
            this._isEnabled = value;
        }
    }

    public bool IsVisible
    {
        get
        {
            return this._isVisible;
        }
        set
        {
            this._isVisible = value;
        }
    }

    public int Level
    {
        get
        {
            return this._level;
        }
        set
        {
            this._level = value;
        }
    }
}
