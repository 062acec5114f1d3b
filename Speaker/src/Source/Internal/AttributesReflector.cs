/*
 * ServiceOptionAttribute describes an option by id, name, description, value type and optional
 * flag. ServiceOptionInfo pairs such an attribute with a Type.
 */
using Newtonsoft.Json.Linq;
using System;

public class
	ServiceOptionAttribute : Attribute
{
	public string Id { get; set; }

	public string Name { get; set; }

	public string Description { get; set; }

	public Type ValueType { get; set; }

	public bool IsOptional { get; set; }
}

public class
	ServiceOptionInfo
{
	public Type Type { get; set; }

	public ServiceOptionAttribute Attribute { get; set; }
}
