namespace BaseLibrary;

/// <summary>
/// Colour arithmetic on 8-bit RGB triples.
/// </summary>
public interface IColorServices
{
    /// <summary>A colour as far as possible in hue from the given colours (each r, g, b).</summary>
    (byte r, byte g, byte b) GenerateNewColor(byte[][] colors);
    /// <summary>"#RRGGBB".</summary>
    string RGBToHex(byte r, byte g, byte b);
    /// <summary>Hue in degrees, saturation and lightness in 0..1.</summary>
    (byte r, byte g, byte b) HSLToRGB(double hue, double saturation, double lightness);
    /// <summary>count colours spread evenly over the stops, starting at stop index start.</summary>
    IList<(byte r, byte g, byte b)> GenerateGradient((byte r, byte g, byte b)[] stops, int count, int start);
    (byte r, byte g, byte b) RGBSaturationChange(byte r, byte g, byte b, double change);
    (byte r, byte g, byte b) RGBLightnessChange(byte r, byte g, byte b, double change);
}
