using System;

/// <summary>
/// Base attribute for a setting of a service, holding its name, label and description.
/// </summary>
public class SettingAttribute : System.Attribute
{
	/// <summary>
	/// GetSettingAttributes collects only the Boolean, Integer and File subclasses of this
	/// attribute.
	/// </summary>
	public string Name { get; set; }

	public string Label { get; set; }

	public string Description { get; set; }
}

/// <summary>
/// A setting whose value is a file, chosen with a prompt and a filter.
/// </summary>
public class FileSettingAttribute : SettingAttribute
{
	public string FilePrompt { get; set; }

	public string FileFilter { get; set; }
}

/// <summary>
/// A setting holding an integer value.
/// </summary>
public class IntegerSettingAttribute : SettingAttribute
{
	public int Value { get; set; }
}

/// <summary>
/// A setting that can be marked as required.
/// </summary>
public class BooleanSettingAttribute : SettingAttribute
{
	/// <summary>
	/// Required is false unless the attribute usage sets it.
	/// </summary>
	public bool Required { get; set; }
}
