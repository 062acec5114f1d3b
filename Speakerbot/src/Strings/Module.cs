using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// The obfuscator's string class: each <c>Module.x&lt;string&gt;(id)</c> call stands for a string that was moved out of
/// the code. The strings of the ids that the built files reach are in Module.tsv (id, tab, text with \n, \t and \\
/// escapes), shipped inside the program; each holds what the readable twin of its line says.
/// </summary>
internal static class Module
{
    private static readonly Dictionary<int, string> Strings = Load();

    private static Dictionary<int, string> Load()
    {
        var strings = new Dictionary<int, string>();
        using var reader = new StreamReader(typeof(Module).Assembly.GetManifestResourceStream("Module.tsv"), Encoding.UTF8);
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            var tab = line.IndexOf('\t');
            if (tab > 0)
                strings[int.Parse(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
        }

        return strings;
    }

    private static string Unescape(string text)
    {
        var result = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] != '\\' || i + 1 == text.Length)
            {
                result.Append(text[i]);
                continue;
            }

            var next = text[++i];
            result.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next == 'r' ? '\r' : next);
        }

        return result.ToString();
    }

    private static T Get<T>(int id)
    {
        if (!Strings.TryGetValue(id, out var text))
            throw new KeyNotFoundException("Module string " + id + " is not in Module.tsv");
        return (T)(object)text;
    }

    public static T o<T>(int id) => Get<T>(id);
    public static T p<T>(int id) => Get<T>(id);
    public static T q<T>(int id) => Get<T>(id);
    public static T r<T>(int id) => Get<T>(id);
    public static T s<T>(int id) => Get<T>(id);
    public static T t<T>(int id) => Get<T>(id);
}
