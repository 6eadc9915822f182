using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Brivirel.Converters;

/// <summary>
/// Converts a colour kept as bytes (A, R, G, B; or R, G, B, opaque) to an Avalonia Color for the
/// colour pickers, and a picked Color back to four bytes A, R, G, B.
/// </summary>
public class ColorAvaloniaArrayByteConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        byte[] { Length: 4 } argb => Color.FromArgb(argb[0], argb[1], argb[2], argb[3]),
        byte[] { Length: 3 } rgb => Color.FromRgb(rgb[0], rgb[1], rgb[2]),
        _ => null,
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is Color c ? new[] { c.A, c.R, c.G, c.B } : null;
}
