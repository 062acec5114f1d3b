/// <summary>
/// Turns a string into one of two shared ChoiceOption instances by comparing it, ignoring case,
/// with each instance's stored text. Parse returns null when neither matches, and FromString simply
/// forwards to Parse.
/// </summary>
public class ChoiceOption
{
	public static readonly ChoiceOption Primary = new ChoiceOption("auto");
	public static readonly ChoiceOption Secondary = new ChoiceOption("htsvoice");
	internal string text;
    
	public ChoiceOption(string value)
	{
		text = value;
	}

	public static ChoiceOption Parse(string value)
	{
		if (MatchesName(Primary.text, value, System.StringComparison.OrdinalIgnoreCase))
		{
			return Primary;
		}
        
		if (MatchesName(Secondary.text, value, System.StringComparison.OrdinalIgnoreCase))
		{
			return Secondary;
		}
        
		// Input that matches neither name, including null, gives null rather than a new instance.
		return null;
	}

	public static ChoiceOption FromString(string value)
	{
		return Parse(value);
	}
    
	internal static bool MatchesName(string name, string value, System.StringComparison comparison)
	{
		return string.Equals(name, value, comparison);
	}
}
