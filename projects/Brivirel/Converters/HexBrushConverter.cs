/*
 * Turns a color string into a SolidColorBrush for bindings; any non-string value, null included,
 * yields a black brush.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Brivirel.Converters;

/// <summary>
/// Converts #RRGGBB and named color strings (e.g. "Black") to SolidColorBrush.
/// </summary>
public class HexBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string s)
        {
            // Color.Parse throws on text it cannot read, so a malformed string fails here instead
            // of falling back to black.
            var c = Color.Parse(s);
            return new SolidColorBrush(c);
        }
        return new SolidColorBrush(Colors.Black);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
