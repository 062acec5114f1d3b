/*
 * Expands %key% placeholders in a template with values read by reflection from the public
 * properties of the passed objects, plus built-in now, today, time and newline entries.
 * GetPropertyMap builds a lowercase key map for each call, and Format scans the template once,
 * looking keys up case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

/// <summary>
/// Excludes a property from the values available to templates.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class PropertyTagAttribute : System.Attribute { }

/// <summary>
/// Allows the property to have multiple aliases, each with an optional format. Without an alias the property name
/// converted to lowercase is used.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
public class FieldFormatAttribute : System.Attribute
{
	/// <summary>
	/// When null, the lowercased property name is the key.
	/// </summary>
	public string? Alias { get; set; }
	public string Format { get; set; }
}

public static class TemplateFormatter
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static Dictionary<string, FormattedValue> GetPropertyMap(object[] setting)
	{
		// Read once so now, today and time all show the same instant.
		var returnCache = DateTime.Now;
		var map = new Dictionary<string, FormattedValue>
		{
			{ "now", new FormattedValue(returnCache, "G") },
			{ "today", new FormattedValue(returnCache, "d") },
			{ "time", new FormattedValue(returnCache, "t") },
			{ "newline", new FormattedValue(Environment.NewLine, null) },
		};

		foreach (var value in setting)
		{
			foreach (var property in value.GetType().GetProperties())
			{
				if (property.GetCustomAttributes(typeof(PropertyTagAttribute), false).Length != 0)
					continue;

				var obj = property.GetValue(value);
				var aliases = property.GetCustomAttributes(typeof(FieldFormatAttribute), false)
					.Cast<FieldFormatAttribute>();
				if (aliases.Count() == 0)
				{
					// Dictionary.Add throws on a repeated key, so two objects with the same
					// property name, or a property named like a built-in entry, make the call
					// fail.
					map.Add(property.Name.ToLowerInvariant(), new FormattedValue(obj, null));
					continue;
				}

				foreach (var alias in aliases)
				{
					var name = alias.Alias;
					map.Add(
						name != null ? name.ToLowerInvariant() : property.Name.ToLowerInvariant(),
						new FormattedValue(obj, alias.Format));
				}
			}
		}

		return map;
	}
	public static string Format(string format, params object[] setting)
	{
		var propertyMap = GetPropertyMap(setting);
		var returnCache = new StringBuilder(format.Length);
		for (var index1 = 0; index1 < format.Length; ++index1)
		{
			var @char = format[index1];
			if (@char != '%')
			{
				returnCache.Append(@char);
				continue;
			}

			var start = index1 + 1;
			var length = 0;
			// The closing % must fall within 31 characters of the opening one, so a key, colon
			// part included, is at most 30 characters.
			var end = Math.Min(index1 + 32, format.Length);
			for (var index2 = start; index2 < end; ++index2)
			{
				if (format[index2] == '%')
				{
					length = index2 - start;
					break;
				}
			}

			// With no closing % in range, or an empty %% pair, the % is copied as text; in
			// "%%name%" the second % then opens the name placeholder.
			if (length == 0)
			{
				returnCache.Append(@char);
				continue;
			}

			var key = format.Substring(start, length);
			var prefix = string.Empty;
			var colon = key.IndexOf(':');
			// For "%user: by %" the key is user, and " by " is written before the value only when
			// it renders non-empty.
			if (colon > 0)
			{
				prefix = key.Substring(colon + 1);
				key = key.Substring(0, colon);
			}

			// Unknown keys drop the placeholder entirely.
			if (propertyMap.TryGetValue(key.ToLowerInvariant(), out var configDesc))
			{
				var text = configDesc.ToString();
				returnCache.Append((!string.IsNullOrEmpty(text) ? prefix : string.Empty) + text);
			}

			index1 += length + 1;
		}

		return returnCache.ToString();
	}

	internal class FormattedValue
	{
		public FormattedValue(object value, string format = null)
		{
			Value = value;
			Format = format;
		}
		public object Value { get; set; }
		public string Format { get; set; }
		public override string ToString()
		{
			if (string.IsNullOrEmpty(Format))
				return Value?.ToString() ?? string.Empty;

			// Uses the invariant culture; a format on a non-IFormattable value is ignored.
			if (Value is IFormattable formattable)
				return formattable.ToString(Format, CultureInfo.InvariantCulture);

			return Value?.ToString() ?? string.Empty;
		}
	}
}
