/*
 * Gives every credentials type two shared helpers. One builds a typed credentials object from
 * JSON. The other lists the setting attributes on that type's properties, which describe the
 * fields to collect.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

/// <summary>
/// A base class for the credentials of a service.
/// </summary>
public class CredentialsBase
{
	/// <summary>
	/// Json.NET fills the object by the JsonProperty names; the cast throws if the type does not
	/// derive from CredentialsBase.
	/// </summary>
	public static CredentialsBase ConvertFromJson(Type type, JObject json)
	{
		return (CredentialsBase)json.ToObject(type);
	}

	/// <summary>
	/// Scans each public property, inherited attributes included, and keeps only boolean, integer
	/// and file setting attributes.
	/// </summary>
	public static List<SettingAttribute> GetSettingAttributes(Type type)
	{
		var properties = type.GetProperties();
		var attributes = new List<SettingAttribute>();
		foreach(System.Reflection.PropertyInfo propertyInfo in properties)
		{
			var objs = propertyInfo.GetCustomAttributes(true);
			foreach (var obj in objs)
			{
				var attr = obj as BooleanSettingAttribute;
				if (attr != null)
				{
					attributes.Add(attr);
				}
				var attrInteger = obj as IntegerSettingAttribute;
				if (attrInteger != null)
				{
					attributes.Add(attrInteger);
				}
				var attrFilePicker = obj as FileSettingAttribute;
				if (attrFilePicker != null)
				{
					attributes.Add(attrFilePicker);
				}
			}
		}
		return attributes;
	}
}
