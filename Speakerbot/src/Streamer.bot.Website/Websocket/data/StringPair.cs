/// <summary>
/// Holds two strings as a plain pair with no added behaviour.
/// </summary>
internal class StringPair
{
	public string First { get; set; }
	public string Second { get; set; }
}
