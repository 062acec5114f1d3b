/// <summary>
/// Holds settable flags for stopping the current item and for cancelling waiting ones, plus a count
/// of cancellations. Nothing here synchronizes access or keeps the count in step with the flag.
/// </summary>
public class ToggleState
{
    private bool _currentStopped = false;
    private bool _waitingCancelled = false;
    /// <summary>
    /// Starts at 0 like any int field. Clearing WaitingCancelled does not reset it.
    /// </summary>
    private int _waitingCancelledCount;

    public bool CurrentStopped
    {
        get
        {
            return this._currentStopped;
        }
        set
        {
            this._currentStopped = value;
        }
    }

    public bool WaitingCancelled
    {
        get
        {
            return this._waitingCancelled;
        }
        set
        {
            this._waitingCancelled = value;
        }
    }

    public int WaitingCancelledCount
    {
        get
        {
            return this._waitingCancelledCount;
        }
        set
        {
            this._waitingCancelledCount = value;
        }
    }
}
