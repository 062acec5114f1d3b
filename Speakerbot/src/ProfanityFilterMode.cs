/// <summary>
/// Selects one of three profanity filter behaviours; Disabled is zero, so it is the default.
/// </summary>
public enum ProfanityFilterMode
{
  Disabled,
  Strip,
  YeetAll
}
