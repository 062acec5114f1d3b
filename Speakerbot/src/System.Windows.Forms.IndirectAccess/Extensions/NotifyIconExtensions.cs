/*
 * Sets a NotifyIcon's tooltip text by reflection: truncates it, writes the private text field,
 * and, if a private boolean field reads true, calls private UpdateIcon(true) to refresh the shown
 * icon.
 */
using System.Reflection;
using System.Windows.Forms;

internal static class NotifyIconExtensions
{
    internal static void SetLegacyText(this NotifyIcon notifyIcon, string text)
    {
        // Icon text max length is 128 characters
        if (text.Length >= 128)
        {
            // Keeps the first 128 characters; a null text throws here before any reflection runs.
            text = text.Substring(0, 128);
        }

        // Access and set the icon text
        FieldInfo fieldInfo = typeof(NotifyIcon).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic);
        fieldInfo.SetValue(notifyIcon, text);
        FieldInfo addedFieldInfo = typeof(NotifyIcon).GetField("", BindingFlags.Instance | BindingFlags.NonPublic);
        if ((bool)addedFieldInfo.GetValue(notifyIcon))
        {
            MethodInfo methodInfo =
                typeof(NotifyIcon).GetMethod("UpdateIcon", BindingFlags.Instance | BindingFlags.NonPublic);
            methodInfo.Invoke(notifyIcon, new object[] { true });
        }
    }
}
