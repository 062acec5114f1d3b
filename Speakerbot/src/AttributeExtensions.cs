/*
 * Fills a text template by replacing %name% tokens with values read from the public properties of
 * the given objects. ExplodeObject builds a table of FormattedValue entries keyed by name, and
 * Format scans the template once, rendering each known token through FormattedValue.ToString. The
 * table starts with entries for the current time and a newline. SkipPropertyAttribute leaves a
 * property out of the table, and NamedFormatAttribute adds it under another name or format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class SkipPropertyAttribute : Attribute
{ }

/// <summary>
/// Each instance adds one more table entry for the property. Name defaults to the property name,
/// and Format is passed to IFormattable.ToString.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
public class NamedFormatAttribute : Attribute
{
    public string Name { get; set; }
    public string Format { get; set; }
}


public static class TemplateFormatter
{
    /// <summary>
    /// dict.Add throws ArgumentException when two properties, attributes or seeded entries produce
    /// the same key.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]static Dictionary<string, FormattedValue> ExplodeObject(params object[] objects)
    {
        // Read once so all time entries share one instant.
        var now = DateTime.Now;
        var dict = new Dictionary<string, FormattedValue>{
            {
                Module.t<string>(1271103753),
                new FormattedValue(now, Module.s<string>(-1472942701))
            },
            {
                Module.t<string>(226776090),
                new FormattedValue(now, Module.t<string>(342812497))
            },
            {
                Module.p<string>(-1641657472),
                new FormattedValue(now, Module.r<string>(1006472060))
            },
            {
                Module.q<string>(-104040902),
                new FormattedValue(Environment.NewLine, null)
            }
        };


        foreach (var o in objects)
        {
            foreach (var prop in o.GetType().GetProperties())
            {
                if (prop.GetCustomAttributes(typeof(SkipPropertyAttribute), false).Length > 0)
                {
                    continue;
                }

                var value = prop.GetValue(o);
                var desc = prop.GetCustomAttributes(typeof(NamedFormatAttribute), false).Cast<NamedFormatAttribute>();

                // Properties with NamedFormat attributes get only the attribute entries, not a
                // plain one.
                if (desc.Count() == 0)
                {
                    dict.Add(prop.Name.ToLowerInvariant(), new FormattedValue(value, null));
                }

                foreach (var descm in desc)
                {
                    dict.Add(descm.Name != null ? descm.Name.ToLowerInvariant() : prop.Name.ToLowerInvariant(), 
                        new FormattedValue(value, descm.Format));

                }
            }

          
        }
        return dict;
    }




    public static string Format(string format, params object[] args)
    {
        var dict = ExplodeObject(args);
        int formatLen = format.Length;
        StringBuilder bld = new StringBuilder(formatLen);

        for (int pos = 0; pos < format.Length; pos++)
        {
            char c = format[pos];
            if (c == '%')
            {
                int start = pos+1;
                int len = 0;
                // The closing '%' must fall within 31 characters of the opening one, so tokens
                // hold at most 30 characters. An unclosed token leaves '%' as literal text.
                int end = Math.Min(pos + 32, format.Length);
                for (int p = start; p < end; p++)
                {
                    if (format[p] == '%')
                    {
                        len = p - start;
                        break;
                    }  
                }

                if(len > 0) { 
                    var token = format.Substring(start, len);

                
                    string formatter = String.Empty;
                    int pipeIdx = 0;
                    // Text after the first ':' is a prefix, not a format string: "%name:by %" with
                    // name "Ann" gives "by Ann", and nothing if the value renders empty. A leading
                    // ':' causes no split, because pipeIdx must be above 0.
                    for (int i = 0; i < token.Length; i++)
                    {
                        var ch = token[i];
                        if(ch == ':')
                        {
                            pipeIdx = i;
                            break;
                        }
                    }

                    if(pipeIdx > 0)
                    {
                        formatter = token.Substring(pipeIdx + 1);
                        token = token.Substring(0, pipeIdx);
                    }



                    // Lowercasing the token makes lookup case-insensitive against the lowercased
                    // property keys.
                    if (dict.TryGetValue(token.ToLowerInvariant(), out var kv))
                    {
                        var str = kv.ToString();
                        bld.Append(!String.IsNullOrEmpty(str) ? formatter : String.Empty);
                        bld.Append(str);
                        // Skips the token and its closing '%'. With "a%x%b", pos goes from 1 to 3
                        // and the loop increment lands on 'b'.
                        pos += len + 1;
                        continue;
                    }
                }
            }
            // Also reached for an unmatched '%', an unknown token and "%%". In "%%" len is 0, so
            // the second '%' starts a new scan.
            bld.Append(c);
        }

        return bld.ToString();
    }

    internal class FormattedValue
    {
        public object Value { get; set; }
        public string Format { get; set; }

        public FormattedValue(object value, string format = null)
        {
            Value = value;
            Format = format;
        }

        /// <summary>
        /// Format is applied only to IFormattable values, with invariant culture. A null value
        /// renders as empty.
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Format))
            {
                var formattable = Value as IFormattable;
                if (formattable != null)
                {
                    return formattable.ToString(Format, CultureInfo.InvariantCulture);
                }
            }

            return Value?.ToString() ?? String.Empty;
        }
    }
}
