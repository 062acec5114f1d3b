/*
 * Fills '%name%' and '%name:format%' placeholders in a template string from a lookup keyed by
 * lowercased names. Format builds that lookup by reflecting over the public properties of each
 * source object, while FormatVariables takes it from a caller's dictionary. Both start from the
 * same five kinds of built-in entry: four pair one DateTime.Now reading with different format
 * strings, and the fifth holds Environment.NewLine. ReplaceVariables then walks the template once,
 * using ParseVariable to split each placeholder into name and format, and
 * TemplateValue.ToFormattedString to render the matched value.
 */
using System;
using Module = _xQsZmD9tjeYDcpsGaoJd1ZBapPE6;
using System.Collections.Generic;
using System.Linq;

public static class TemplateFormatter
{
    private const char VariableDelimiter = '%';
    private const char FormatSeparator = ':';

    /// <summary>
    /// A null template throws here, unlike in FormatVariables, because ReplaceVariables reads
    /// template.Length without a guard.
    /// </summary>
    public static string Format(string template, params object[] sources)

    {
        var values = BuildValues(sources);
        return ReplaceVariables(template, values);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static Dictionary<string, TemplateValue> BuildValues(object[] sources)
    {
        var now = DateTime.Now;
        // All four time entries share one captured moment, so every time placeholder in a single
        // call renders the same instant; keys and formats come from Module lookups.
        var list = new Dictionary<string, TemplateValue>()
        {
            { Module.t<string>(1306764194), new TemplateValue(now, Module.r<string>(514311012))},
            { Module.s<string>(1045264211), new TemplateValue(now, Module.p<string>(1132323167))},
            { Module.r<string>(1501104522), new TemplateValue(now, Module.p<string>(1167991153))},
            { Module.t<string>(121184166), new TemplateValue(now, Module.s<string>(-887873864))},
            {
                Module.t<string>(-1594594508),
                new TemplateValue(Environment.NewLine)
            }
        };
        foreach (var value in sources)
        {
            // A null element in sources throws on GetType(); GetProperties() yields every public
            // property, static or instance, of each source.
            foreach (var propertyInfo in value.GetType().GetProperties())
            {
                // Properties carrying PropertyMarkerAttribute get no entry, so templates cannot
                // reference them.
                if (propertyInfo.GetCustomAttributes(typeof(PropertyMarkerAttribute), false).Length != 0)
                    continue;
                var propertyValue = propertyInfo.GetValue(value);
                var aliases = propertyInfo.GetCustomAttributes(typeof(AliasAttribute), false)
                               .Cast<AliasAttribute>()
                               .ToList();
                // Dictionary.Add throws ArgumentException on a repeated key, so two sources
                // sharing a property name, or a property colliding with a built-in key, make
                // Format fail; FormatVariables overwrites instead.
                if (aliases.Count == 0)
                    list.Add(propertyInfo.Name.ToLowerInvariant(),
                        new TemplateValue(propertyValue));
                else
                    foreach (var alias in aliases)
                    {
                        var aliasName = alias.Name;
                        // An alias with no Name still keys on the property name; its Title becomes
                        // the default format, which a non-empty inline ':format' replaces.
                        list.Add(aliasName != null ? aliasName.ToLowerInvariant() : propertyInfo.Name.ToLowerInvariant(),
                            new TemplateValue(propertyValue, alias.Title));
                    }
            }
        }

        return list;
    }
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static string FormatVariables(string template, Dictionary<string, object> variables)
    {
        if (string.IsNullOrEmpty(template))
            return string.Empty;
        var now = DateTime.Now;
        var list = new Dictionary<string, TemplateValue>()
        {
            { Module.t<string>(1306764194), new TemplateValue(now, Module.t<string>(-648338730))},
            { Module.q<string>(1789855726), new TemplateValue(now, Module.t<string>(225198449))},
            { Module.p<string>(1114489174), new TemplateValue(now, Module.s<string>(-1246459125))},
            { Module.t<string>(121184166), new TemplateValue(now, Module.s<string>(-887873864))},
            {
                Module.q<string>(1950345453),
                new TemplateValue(Environment.NewLine)
            }
        };

        if (variables != null)
            foreach (var keyValuePair in variables)
            {
                var key = keyValuePair.Key.ToLowerInvariant();
                // Caller entries replace built-in ones of the same lowercased name, and the
                // replacement carries no default format; keys differing only in case collapse to
                // the last one seen.
                if (list.ContainsKey(key))
                {
                    list[key] = new TemplateValue(keyValuePair.Value);
                    continue;
                }

                list.Add(keyValuePair.Key.ToLowerInvariant(), new TemplateValue(keyValuePair.Value));
            }

        return ReplaceVariables(template, list);
    }
    private static int ParseVariable(string template, int start, char terminator, out string name, out string format)
    {
        var length = 0;
        name = string.Empty;
        format = null;
        // Finds the first terminator after start; if none exists, or it sits right at start as in
        // '%%', length stays 0 and the caller copies the '%' literally.
        for (var index = start; index < template.Length; ++index)
        {
            if (template[index] != terminator)
                continue;
            length = index - start;
            break;
        }

        if (length <= 0)
            return length;

        name = template.Substring(start, length);
        format = string.Empty;
        var separator = 0;
        for (var index = 0; index < name.Length; ++index)
        {
            if (name[index] != FormatSeparator)
                continue;
            separator = index;
            break;
        }

        // Only a colon after at least one character splits; a leading colon stays part of the
        // name. Example: 'price:N2' gives name 'price' and format 'N2', and the returned length 8
        // still covers the whole text between the delimiters.
        if (separator > 0)
        {
            format = name.Substring(separator + 1);
            name = name.Substring(0, separator);
        }

        return length;
    }

    private static string ReplaceVariables(string template, IReadOnlyDictionary<string, TemplateValue> values, System.Globalization.CultureInfo culture = null)
    {
        var stringBuilder = new System.Text.StringBuilder(template.Length);
        for (var index = 0; index < template.Length; ++index)
        {
            var current = template[index];
            if (current == VariableDelimiter)
            {
                var length = ParseVariable(template, index + 1, VariableDelimiter, out var name, out var format);
                // Unknown names fall through, so the opening '%' is copied as is and scanning
                // resumes on the next character; that placeholder's closing '%' may then open a
                // new one.
                if (length > 0 && values.TryGetValue(name.ToLowerInvariant(), out var value))
                {
                    if (!string.IsNullOrEmpty(format))
                        value.Format = format;
                    var str = value.ToFormattedString(culture);
                    stringBuilder.Append(str ?? "");
                    // Skips the name text plus the closing delimiter: for '%price:N2%' with '%' at
                    // index 1, index becomes 10, and the loop's increment moves past the closing
                    // '%' at 10.
                    index += length + 1;
                    continue;
                }
            }

            stringBuilder.Append(current);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Mutable pair of a value and its optional .NET format string; ReplaceVariables writes an
    /// inline format into it before rendering.
    /// </summary>
    internal class TemplateValue
    {
        private object _value;
        private string _format;

        public string Format
        {
            get => _format;
            set => _format = value;
        }

        public object Value
        {
            get => _value;
            set => _value = value;
        }

        public TemplateValue(object value, string format = null)
        {
            Value = value;
            Format = format;
        }

        /// <summary>
        /// With no culture, a format goes through IFormattable under InvariantCulture. A value with
        /// no format uses its own ToString, which for types such as DateTime follows the current
        /// culture. A format on a non-IFormattable value is ignored, and a null value yields an
        /// empty string.
        /// </summary>
        public string ToFormattedString(System.Globalization.CultureInfo culture = null)
        {
            if (culture != null)
                return string.IsNullOrEmpty(Format)
                    ? Convert.ToString(this.Value, culture) ?? string.Empty
                    : this.Value is IFormattable formattable
                        ? formattable.ToString(Format, culture)
                        : Convert.ToString(this.Value, culture) ?? string.Empty;
            return string.IsNullOrEmpty(Format)
                ? this.Value?.ToString() ?? string.Empty
                : this.Value is IFormattable invariantFormattable
                    ? invariantFormattable.ToString(Format, System.Globalization.CultureInfo.InvariantCulture)
                    : this.Value?.ToString() ?? string.Empty;
        }
    }
}
