/*
 * Picks phase colours from the light or dark chart palette and formats them as #RRGGBB hex.
 */
using Brivirel.Models.Basic;
using System.Globalization;

namespace Brivirel.ViewModels.Results;

internal static class ResultsPhaseColors
{
    internal static string HexFor(int phaseIndex, bool isDark) => Hex(RgbFor(phaseIndex, isDark));

    internal static byte[] RgbFor(int phaseIndex, bool isDark)
    {
        byte[][] palette = Palette(isDark);
        // The index is offset by two and wrapped: with eight colours, phase 0 gets entry 2 and
        // phase 7 gets entry 1.
        return palette[(2 + phaseIndex) % palette.Length];
    }

    internal static byte[][] Palette(bool isDark)
        => isDark ? BrivirelStatic.ChartColorsDark : BrivirelStatic.ChartColorsLight;

    internal static string Hex(byte[] rgb)
        => string.Create(CultureInfo.InvariantCulture, $"#{rgb[0]:X2}{rgb[1]:X2}{rgb[2]:X2}");
}
