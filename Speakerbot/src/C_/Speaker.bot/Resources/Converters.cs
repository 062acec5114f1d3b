using System;
using System.Linq;
using System.Net.Mail;
using System.Globalization;
using System.Security.Cryptography;
using System.Windows.Data;
using System.Windows;

/// <summary>
/// Provides a converter that passes in a bool value and returns the specified
/// true or false value given.
/// </summary>
/// <typeparam name="T">The type to convert from bool to.</typeparam>
public class BooleanConverter<T> : IValueConverter {
    /// <summary>
    /// Both start as default(T); for Visibility that is Visible, so unless set, true and false give
    /// the same result.
    /// </summary>
    private T _falseValue;
    private T _trueValue;
    
    public T FalseValue {
        get => this._falseValue;
        set => this._falseValue = value;
    }
    
    public T TrueValue {
        get => this._trueValue;
        set => this._trueValue = value;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        // Null maps to FalseValue; other values that ToBoolean cannot read make it throw.
        return value != null ? (System.Convert.ToBoolean(value) ? this.TrueValue : this.FalseValue) : this.FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        // Only a value equal to TrueValue gives true; all else, null included, gives false.
        return value != null ? value.Equals(this.TrueValue) : false;
    }
}

/// <summary>
/// Provides a converter from bool to Visibility using the BooleanConverter.
/// </summary>
public class VisibilityConverter : BooleanConverter<Visibility> {}
