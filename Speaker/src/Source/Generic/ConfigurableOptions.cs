/*
 * Base for every backend settings class. Deserialize builds the concrete subclass from JSON,
 * GetAttributedFields reads the field attributes on its properties, and Validate is the check that
 * subclasses override.
 */
using Newtonsoft.Json.Linq;
using Semver;
using System;
using System.Collections.Generic;

public class
	SettingsBase
{
	/// <summary>
	/// ToObject creates an instance of the given type; the cast throws if that type does not derive
	/// from SettingsBase.
	/// </summary>
	public static SettingsBase Deserialize( Type type,JObject jObject )
	{
		return
			(SettingsBase)jObject.
			ToObject( type );
	}

	/// <summary>
	/// Reads the attributes on every public property, including inherited ones. Each RequiredField,
	/// IntField or FileField is added once, since the three types are siblings. Properties follow
	/// GetProperties order, which is not guaranteed.
	/// </summary>
	public static List<ConfigFieldAttribute> GetAttributedFields( Type type )
	{
		List<ConfigFieldAttribute> fields = new List<ConfigFieldAttribute>();

		var props = type.GetProperties();

		foreach ( var prop in props )
		{
			var attrs = prop.GetCustomAttributes( true );
			
			foreach ( var attr in attrs )
			{
				var requiredAttr = attr as RequiredFieldAttribute;

				if ( requiredAttr != null )
				{
					fields.Add( requiredAttr );
				}

				var intAttr = attr as IntFieldAttribute;

				if ( intAttr != null )
				{
					fields.Add( intAttr );
				}

				var fileAttr = attr as FileFieldAttribute;

				if ( fileAttr != null )
				{
					fields.Add( fileAttr );
				}
			}
		}

		return fields;
	}

	/// <summary>
	/// The default accepts any values and returns an empty error; the file-based settings override
	/// it.
	/// </summary>
	public virtual bool Validate( out string error )
	{
		error = string.Empty;

		return true;
	}
}
