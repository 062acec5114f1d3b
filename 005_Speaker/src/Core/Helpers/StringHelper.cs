using System;
using System.Runtime.CompilerServices;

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
}
