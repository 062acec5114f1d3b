/*
 * Declares an attribute carrying service metadata as plain settable properties, plus a class
 * pairing a type with such an attribute.
 */
using Newtonsoft.Json;

public class ServiceAttribute : System.Attribute
{
	public string Id { get; set; }
	public string Name { get; set; }
	public string Version { get; set; }
	public System.Type ValueType { get; set; }

	public bool Required { get; set; }
}

public class TypeAttributePair2
{
	public System.Type Type { get; set; }

	public ServiceAttribute Attribute { get; set; }
}
