/*
 * Expands percent-delimited tokens in a template string into values drawn from a per-call table.
 * Format and FormatDictionary each build that table and hand it to Render. Each table starts with
 * four entries that share one DateTime.Now reading, plus a newline entry, and then adds caller
 * data under lowercased keys. Render scans the template, uses ParseToken to split each token into
 * a name and an optional format, and asks the matching TemplateValue for its text. Table entries
 * are mutable, so a per-token format stays on its entry for the rest of that render.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

public static class TemplateRenderer
{
    private const char TokenDelimiter = '%';
    private const char FormatSeparator = ':';

    /// <summary>
    /// Pairs a value with an optional .NET format string; the format is settable so Render can
    /// apply a per-token override.
    /// </summary>
    internal class TemplateValue
    {
        private object _value;
        private string _formatString;

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string FormatString
        {
            get { return _formatString; }
            set { _formatString = value; }
        }

        public TemplateValue(object value, string format = null)
        {
            Value = value;
            FormatString = format;
        }

        /// <summary>
        /// With no provider, a non-empty format is applied through IFormattable using the invariant
        /// culture, and anything else falls back to ToString. With a provider, the format path uses
        /// that provider and the fallback goes through Convert.ToString. A null value yields an
        /// empty string on every path.
        /// </summary>
        public string ToFormattedString(global::System.Globalization.CultureInfo formatProvider = null)
        {
            if (formatProvider == null)
            {
                if (IsEmptyText(FormatString) == false)
                {
                    var formattable = Value as global::System.IFormattable;
                    if (formattable != null)
                    {
                        return FormatWith(formattable, FormatString, GetInvariantCulture());
                    }

                    // A value that is not IFormattable ignores the format string.
                    return Value != null ? ObjectToString(Value) : global::System.String.Empty;
                }

                var convertible = Value;
                return (convertible != null ? ObjectToString(convertible) : null) ?? global::System.String.Empty;
            }

            if (IsEmptyText(FormatString) == false)
            {
                var formattableObject = Value as global::System.IFormattable;
                if (formattableObject != null)
                {
                    return FormatWith(formattableObject, FormatString, formatProvider);
                }
            }

            return ConvertToString(Value, formatProvider) ?? global::System.String.Empty;
        }

        internal static bool IsEmptyText(string text)
        {
            return global::System.String.IsNullOrEmpty(text);
        }

        internal static string ObjectToString(object value)
        {
            return value.ToString();
        }

        internal static global::System.Globalization.CultureInfo GetInvariantCulture()
        {
            return global::System.Globalization.CultureInfo.InvariantCulture;
        }

        internal static string FormatWith(global::System.IFormattable formattable, string format, global::System.IFormatProvider formatProvider)
        {
            return formattable.ToString(format, formatProvider);
        }

        internal static string ConvertToString(object value, global::System.IFormatProvider formatProvider)
        {
            return global::System.Convert.ToString(value, formatProvider);
        }
    }

    /// <summary>
    ///    Formats the string using the given arguments
    /// </summary>
    /// <param name="format">The format string</param>
    /// <param name="arguments">The arguments</param>
    /// <returns>The formatted string</returns>
    public static string Format(string format, params object[] arguments)
    {
        var args = BuildArguments(arguments);
        return Render(format, args);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static global::System.Collections.Generic.Dictionary<string, TemplateValue> BuildArguments(object[] arguments)
    {
        // One clock reading is shared by all four time entries, so they describe the same instant.
        var now = global::System.DateTime.Now;
        var args = new global::System.Collections.Generic.Dictionary<string, TemplateValue>
        {
            {
                Module.t<string>(11023121),
                new TemplateValue(now, Module.q<string>(2020874448))
            },
            {
                Module.t<string>(-2067835602),
                new TemplateValue(now, Module.s<string>(-1857262522))
            },
            {
                Module.s<string>(2099243317),
                new TemplateValue(now, Module.s<string>(-1180339608))
            },
            {
                Module.r<string>(860926400),
                new TemplateValue(now, Module.q<string>(1076909554))
            },
            {
                // The newline entry has no format, so it renders through ToString.
                Module.p<string>(800184737),
                new TemplateValue(global::System.Environment.NewLine, null)
            },
        };

        foreach (var obj in arguments)
        {
            foreach (var propertyInfo in obj.GetType().GetProperties())
            {
                // Properties carrying MarkerAttribute are left out of the table.
                if (propertyInfo.GetCustomAttributes(typeof(MarkerAttribute), false).Length != 0)
                {
                    continue;
                }

                var value = propertyInfo.GetValue(obj);
                var aliases = propertyInfo.GetCustomAttributes(typeof(AliasAttribute), false).Cast<AliasAttribute>().ToList();
                // Without aliases, the property is exposed under its lowercased name with no
                // format. Add throws ArgumentException if that key is already present, including a
                // built-in key.
                if (aliases.Count == 0)
                {
                    args.Add(propertyInfo.Name.ToLowerInvariant(), new TemplateValue(value));
                    continue;
                }

                // Each alias adds a separate entry, so one property can appear under several
                // names, each with its own format from alias.Alias. A null alias name reuses the
                // property name.
                foreach (var alias in aliases)
                {
                    var name = alias.Name;
                    args.Add(name != null ? name.ToLowerInvariant() : propertyInfo.Name.ToLowerInvariant(), new TemplateValue(value, alias.Alias));
                }
            }
        }

        return args;
    }

    /// <summary>
    ///    Formats the string using the given arguments
    /// </summary>
    /// <param name="format">The format string</param>
    /// <param name="arguments">The arguments</param>
    /// <returns>The formatted string</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string FormatDictionary(string format, global::System.Collections.Generic.Dictionary<string, object> arguments)
    {
        // A null or empty template returns before any table is built.
        if (global::System.String.IsNullOrEmpty(format))
        {
            return global::System.String.Empty;
        }

        var now = global::System.DateTime.Now;
        var args = new global::System.Collections.Generic.Dictionary<string, TemplateValue>
        {
            {
                Module.r<string>(-1574772052),
                new TemplateValue(now, Module.t<string>(-1451132611))
            },
            {
                Module.r<string>(1181636209),
                new TemplateValue(now, Module.r<string>(-664634633))
            },
            {
                Module.t<string>(56773071),
                new TemplateValue(now, Module.s<string>(-1180339608))
            },
            {
                Module.s<string>(1188890591),
                new TemplateValue(now, Module.t<string>(-1313882761))
            },
            {
                Module.t<string>(1152929203),
                new TemplateValue(global::System.Environment.NewLine, null)
            },
        };

        if (arguments != null)
        {
            foreach (var keyValuePair in arguments)
            {
                // Caller keys are lowercased and replace a built-in entry of the same name instead
                // of throwing. Keys differing only in case collapse, and the later one wins.
                // Caller values carry no format string, so only a token's own format applies to
                // them.
                if (args.ContainsKey(keyValuePair.Key.ToLowerInvariant()))
                {
                    args[keyValuePair.Key.ToLowerInvariant()] = new TemplateValue(keyValuePair.Value);
                }
                else
                {
                    args.Add(keyValuePair.Key.ToLowerInvariant(), new TemplateValue(keyValuePair.Value));
                }
            }
        }

        return Render(format, args);
    }

    /// <summary>
    /// Scans from start for the closing delimiter and returns the distance to it, or zero if none
    /// is found or the token is empty. Example: for "%Total:N2%" with start 1, it finds '%' at 9
    /// and returns 8, with name "Total" and format "N2".
    /// </summary>
    private static int ParseToken(string text, int start, char delimiter, out string name, out string format)
    {
        name = global::System.String.Empty;
        format = null;
        var index = start;
        int length = 0;

        while (index < text.Length)
        {
            if (text[index] == delimiter)
            {
                length = index - start;
                break;
            }

            index++;
        }

        if (length > 0)
        {
            name = text.Substring(start, length);
            format = global::System.String.Empty;

            int separatorIndex = 0;
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] == FormatSeparator)
                {
                    separatorIndex = i;
                    break;
                }
            }

            // A separator at index 0 is not treated as one, so ":x" stays a whole name. A name
            // with no separator gets an empty format, which Render treats as no override.
            if (separatorIndex > 0)
            {
                format = name.Substring(separatorIndex + 1);
                name = name.Substring(0, separatorIndex);
            }
        }

        return length;
    }

    private static string Render(string format, global::System.Collections.Generic.IReadOnlyDictionary<string, TemplateValue> arguments, global::System.Globalization.CultureInfo formatProvider = null)
    {
        var stringBuilder = new global::System.Text.StringBuilder(format.Length);
        int index = 0;

        while (index < format.Length)
        {
            char c = format[index];
            if (c == TokenDelimiter)
            {
                // A delimiter with no closing match, or whose name is not in the table, falls
                // through and is copied literally. Scanning then resumes at the next character, so
                // the closing delimiter of an unknown token can open a new token.
                int length = ParseToken(format, index + 1, TokenDelimiter, out var name, out var tokenFormat);
                // The name is lowercased to match the lowercased table keys, so token names are
                // case-insensitive.
                if (length > 0 && arguments.TryGetValue(name.ToLowerInvariant(), out var value))
                {
                    if (!global::System.String.IsNullOrEmpty(tokenFormat))
                    {
                        // This overwrites the shared entry's format, so later tokens with the same
                        // name and no format of their own reuse it within this render.
                        value.FormatString = tokenFormat;
                    }

                    // Both public entry points call Render without a provider, so formatted values
                    // use the invariant culture.
                    string text = value.ToFormattedString(formatProvider);
                    stringBuilder.Append(text ?? string.Empty);
                    // Skips the opening delimiter and the name; the following increment skips the
                    // closing delimiter. For "%Total:N2%" at index 0, index becomes 9 and then 10.
                    index += length + 1;
                    index++;
                    continue;
                }
            }

            stringBuilder.Append(c);
            index++;
        }

        return stringBuilder.ToString();
    }
}
