/*
 * One-way converter that picks one of two texts from a bool.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace FenlaNia.Desktop.Converters;

/// <summary>Bool to text: the parameter holds "text if true|text if false".</summary>
public sealed class BoolStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // With the parameter "Sim|Não", true gives "Sim" and false or any non-bool value gives
        // "Não". Without a '|', the false case gives an empty string. A null parameter gives empty
        // text either way.
        var parts = (parameter as string ?? string.Empty).Split('|');
        return value is true ? parts[0] : parts.Length > 1 ? parts[1] : string.Empty;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
