/// <summary>
/// Distinguishes the two chat event kinds; Message is zero, so it is the default value.
/// </summary>
public enum ChatEventKind
{
  Message,
  Action
}
