using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

public static class TextNormalizer
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string TransformWords(this string text)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;
        text = text.Trim();
        string[] strArray = text.Split(' ');
        for (int index = 0; index < strArray.Length; ++index)
        {
            if (strArray[index].Length > 0 && strArray[index][0] == '*')
                strArray[index] = "<sub alias=\"" + strArray[index].Substring(1) + "\"></sub>";
        }
        return string.Join(" ", strArray);
    }

    /// <summary>Escapes the text's ampersands and angle brackets for SSML, keeping the break and sub tags that the queue and TransformWords write.</summary>
    public static string EscapeMarkup(this string text)
    {
        return Regex.Replace(text.Replace("&", "&amp;"), "<(?!break |sub |/sub>)", "&lt;");
    }
}
