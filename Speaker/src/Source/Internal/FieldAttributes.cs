/*
 * ConfigFieldAttribute gives a settings property a key, display name and hint. The subclasses add
 * a file picker's placeholder and filter, an int value, or a required flag.
 */
using System;

public class
	ConfigFieldAttribute : Attribute
{
	public string Name { get; set; }

	public string DisplayName { get; set; }

	public string Hint { get; set; }
}

public class
	FileFieldAttribute : ConfigFieldAttribute
{
	public string Placeholder { get; set; }
	/// <summary>
	/// Takes the dialog pattern form description|pattern, as in "JSON File (*.json)|*.json".
	/// </summary>
	public string Filter { get; set; }
}

public class
	IntFieldAttribute : ConfigFieldAttribute
{
	public int Value { get; set; }
}

public class
	RequiredFieldAttribute : ConfigFieldAttribute
{
	public bool Required { get; set; }
}
