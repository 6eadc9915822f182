using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Brivirel.Converters;

/// <summary>
/// Converts a colour kept as bytes (A, R, G, B; or R, G, B, opaque) to a SolidColorBrush.
/// </summary>
public class BrushAvaloniaArrayByteConverter : IValueConverter
{
    private static readonly ColorAvaloniaArrayByteConverter colors = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => colors.Convert(value, typeof(Color), parameter, culture) is Color c ? new SolidColorBrush(c) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is ISolidColorBrush brush ? colors.ConvertBack(brush.Color, targetType, parameter, culture) : null;
}
