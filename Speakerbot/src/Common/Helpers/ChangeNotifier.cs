using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Sets a property's backing field and raises PropertyChanged when the value changes (missing from the first commit;
/// written from its callers, the settings and model classes).
/// </summary>
public static class ChangeNotifier
{
    public static bool SetProperty<T>(object sender, ref T field, T value, PropertyChangedEventHandler handler, string propertyName)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        RaisePropertyChanged(sender, handler, propertyName);
        return true;
    }

    public static bool SetField<T>(object sender, ref T field, T value, PropertyChangedEventHandler handler, string propertyName) =>
        SetProperty(sender, ref field, value, handler, propertyName);

    public static void RaisePropertyChanged(object sender, PropertyChangedEventHandler handler, string propertyName) =>
        handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
}
