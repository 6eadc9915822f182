using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace Brivirel.Converters;

/// <summary>
/// Converts a length in pixels kept by a view model to a GridLength for a row or column, and a
/// length dragged with a splitter back to pixels.
/// </summary>
public class DoubleGridLengthConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is double pixels ? new GridLength(pixels, GridUnitType.Pixel) : GridLength.Auto;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is GridLength length ? length.Value : 0d;
}
