/*
 * Converts colours between RGB bytes and HSL, and builds new colours in HSL space. It can pick a
 * hue in the widest gap among existing colours, sample an even gradient, or shift saturation or
 * lightness. The shifts go through RGBToHSL, change one component and return through HSLToRGB.
 * ToByte clamps every channel to 0..1 before scaling to 0..255. No state is kept, so calls may
 * come in any order.
 */
namespace BaseLibrary;

/// <inheritdoc cref="IColorServices"/>
public class ColorServices : IColorServices
{
    /// <summary>
    /// The hue halfway across the widest gap between the hues of the given colours, at their mean
    /// saturation and lightness (0.7 and 0.5 when none is given).
    /// </summary>
    public (byte r, byte g, byte b) GenerateNewColor(byte[][] colors)
    {
        if (colors.Length == 0)
            return HSLToRGB(0, 0.7, 0.5);
        var hsl = colors.Select(c => RGBToHSL(c[0], c[1], c[2])).ToArray();
        double[] hues = hsl.Select(x => x.h).OrderBy(h => h).ToArray();
        // The wrap-around gap from the highest hue back to the lowest is the first candidate. For
        // hues 0 and 120 it is 240 starting at 120, which beats the inner gap of 120, so the new
        // hue is 240; a single colour gives a 360 gap and the opposite hue.
        double bestGap = 360 - hues[^1] + hues[0], bestStart = hues[^1];
        for (int i = 1; i < hues.Length; i++)
            if (hues[i] - hues[i - 1] > bestGap)
                (bestGap, bestStart) = (hues[i] - hues[i - 1], hues[i - 1]);
        return HSLToRGB((bestStart + bestGap / 2) % 360, hsl.Average(x => x.s), hsl.Average(x => x.l));
    }

    public string RGBToHex(byte r, byte g, byte b) => $"#{r:X2}{g:X2}{b:X2}";

    public (byte r, byte g, byte b) HSLToRGB(double hue, double saturation, double lightness)
    {
        // The hue is first brought into 0..360 even when negative (-60 becomes 300), then split
        // into six 60° sectors whose whole part chooses the arm below; sector 5 falls to the
        // default arm.
        double h = ((hue % 360) + 360) % 360 / 60.0;
        double c = (1 - System.Math.Abs(2 * lightness - 1)) * saturation;
        double x = c * (1 - System.Math.Abs(h % 2 - 1));
        double m = lightness - c / 2;
        (double r, double g, double b) = (int)h switch
        {
            0 => (c, x, 0.0),
            1 => (x, c, 0.0),
            2 => (0.0, c, x),
            3 => (0.0, x, c),
            4 => (x, 0.0, c),
            _ => (c, 0.0, x),
        };
        return (ToByte(r + m), ToByte(g + m), ToByte(b + m));
    }

    /// <summary>
    /// count colours spread evenly from stop <paramref name="start"/> to the last stop, each blended
    /// linearly between its two neighbouring stops.
    /// </summary>
    public IList<(byte r, byte g, byte b)> GenerateGradient((byte r, byte g, byte b)[] stops, int count, int start)
    {
        var result = new List<(byte r, byte g, byte b)>(System.Math.Max(count, 0));
        if (stops.Length == 0 || count <= 0)
            return result;
        int last = stops.Length - 1;
        for (int i = 0; i < count; i++)
        {
            // With three stops, count 5 and start 0, the positions run 0, 0.5, 1, 1.5, 2.
            double position = count == 1 ? start : start + (double)(last - start) * i / (count - 1);
            int k = System.Math.Clamp((int)System.Math.Floor(position), 0, last);
            // At the last stop k1 equals k and t is 0, so the stop itself is returned.
            int k1 = System.Math.Min(k + 1, last);
            double t = position - k;
            var (a, b) = (stops[k], stops[k1]);
            // Each channel is divided by 255 because ToByte expects the 0..1 scale.
            result.Add((ToByte((a.r + (b.r - a.r) * t) / 255), ToByte((a.g + (b.g - a.g) * t) / 255), ToByte((a.b + (b.b - a.b) * t) / 255)));
        }
        return result;
    }

    /// <summary>The saturation moved by <paramref name="change"/> (on the 0..1 scale) and clamped.</summary>
    public (byte r, byte g, byte b) RGBSaturationChange(byte r, byte g, byte b, double change)
    {
        var (h, s, l) = RGBToHSL(r, g, b);
        return HSLToRGB(h, System.Math.Clamp(s + change, 0, 1), l);
    }

    /// <summary>The lightness moved by <paramref name="change"/> (on the 0..1 scale) and clamped.</summary>
    public (byte r, byte g, byte b) RGBLightnessChange(byte r, byte g, byte b, double change)
    {
        var (h, s, l) = RGBToHSL(r, g, b);
        return HSLToRGB(h, s, System.Math.Clamp(l + change, 0, 1));
    }

    private static (double h, double s, double l) RGBToHSL(byte red, byte green, byte blue)
    {
        double r = red / 255.0, g = green / 255.0, b = blue / 255.0;
        double max = System.Math.Max(r, System.Math.Max(g, b)), min = System.Math.Min(r, System.Math.Min(g, b));
        double l = (max + min) / 2, d = max - min;
        // Equal channels are a grey, so hue and saturation are 0, and the division below never
        // sees a d of 0.
        if (d == 0)
            return (0, 0, l);
        double s = d / (1 - System.Math.Abs(2 * l - 1));
        // The red branch's % 6 can be negative, which the +360 and final modulo bring back into
        // 0..360.
        double h = max == r ? 60 * (((g - b) / d) % 6) : max == g ? 60 * ((b - r) / d + 2) : 60 * ((r - g) / d + 4);
        return ((h + 360) % 360, s, l);
    }

    /// <summary>
    /// 0.5 gives 127.5, which Math.Round takes to 128.
    /// </summary>
    private static byte ToByte(double unit) => (byte)System.Math.Round(System.Math.Clamp(unit, 0, 1) * 255);
}
