/// <summary>
/// Prediction states, including pending steps before resolved or canceled; Unknown is zero.
/// </summary>
public enum PredictionStatus
{
    Unknown,
    Active,
    Locked,
    ResolvePending,
    Resolved,
    CancelPending,
    Canceled
}
