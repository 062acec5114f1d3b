/*
 * Sets a tray icon's tooltip by writing non-public NotifyIcon members through reflection.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

internal static class NotifyIconTextExtensions
{
    internal static void SetTooltipText(this NotifyIcon notifyIcon, string text)
    {
        string tooltip = text;
        // Text of 128 or more characters is cut to its first 128; null text throws here.
        if (tooltip.Length >= 128)
        {
            tooltip = tooltip.Substring(0, 128);
        }

        Type type = typeof(NotifyIcon);
        BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        type.GetField("", flags).SetValue(notifyIcon, tooltip);
        // A non-public method is invoked with true only when this non-public bool field reads
        // true.
        if ((bool)type.GetField("", flags).GetValue(notifyIcon))
        {
            type.GetMethod("", flags).Invoke(notifyIcon, new object[] { true });
        }
    }
}
