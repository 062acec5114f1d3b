/// <summary>
/// Donation kinds: Donation, plus Unknown as the zero default value.
/// </summary>
public enum DonationKind
{
    Unknown,
    Donation
}
