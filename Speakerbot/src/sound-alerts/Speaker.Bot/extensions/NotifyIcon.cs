/*
 * Sets a NotifyIcon's tooltip through reflection on non-public instance members. It writes a
 * private field and, when another private field reads true, invokes a private method with true.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

static class NotifyIconExtensions {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void SetTooltipText(this NotifyIcon icon, string text) {
        Type type = typeof(NotifyIcon);
        BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;

        // Text of 128 characters or more keeps its first 128. For example, 200 characters become
        // 128, and exactly 128 stays as it is.
        if (text.Length >= 128) {
            text = text.Substring(0, 128);
        }

        type.GetField(Module.p<string>(-412868081), flags).SetValue(icon, text);

        FieldInfo addedField = type.GetField(Module.p<string>(-562718422), flags);

        if ((bool) addedField.GetValue(icon)) {
            type.GetMethod(Module.p<string>(-509216443), flags)
                .Invoke(icon, new object[] {true});
        }
    }
}
