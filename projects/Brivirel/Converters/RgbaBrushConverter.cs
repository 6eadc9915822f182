using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Viewer3D;

namespace Brivirel.Converters;

/// <summary>
/// Converts a scene colour (Viewer3D.Rgba) to a SolidColorBrush, e.g. for a legend swatch.
/// </summary>
public class RgbaBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is Rgba c ? new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)) : null;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
