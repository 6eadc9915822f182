/*
 * Holds app-wide values for code without a PoolBrivirel instance: a stopwatch, file and folder
 * names, RGB color tables for light and dark themes, and the accent color and dev-mode flag.
 * PoolBrivirel writes the accent color from its theme subscription.
 */
using System.Diagnostics;

namespace Brivirel.Models.Basic;

/// <summary>
/// Shared static state for code that has no PoolBrivirel instance; ModeDev here is kept in step by
/// PoolBrivirel.ChangeModeDev.
/// </summary>
public static class BrivirelStatic
{
    /// <summary>
    /// Null until PoolBrivirel's theme subscription first fires; after that it holds
    /// SystemAccentColorLight1 when IsDarkTheme is true, otherwise SystemAccentColorDark1.
    /// </summary>
    public static byte[]? SystemAccentColor;

    static BrivirelStatic()
    {
        SW = new Stopwatch();
        // Started here, so SW's elapsed time counts from the first use of any BrivirelStatic
        // member.
        SW.Start();
    }

    public static Stopwatch SW { get; }

    public static readonly string PelreniaFileName = "Workfile.sin";

    public static string FolderApplicationData { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
        "Brivirel");

    //POWDER
    //================
    public static readonly byte[] DiffractogramExperimentalColorLight = [100, 100, 100];
    public static readonly byte[] DiffractogramExperimentalColorDark = [154, 154, 154];

    /// <summary>
    /// Each entry is three bytes; the light and dark palettes both hold six colors, so one index
    /// gives a series its matching color in either theme.
    /// </summary>
    public static readonly byte[][] ChartColorsLight = [
        [80, 161, 79],
        [228, 86, 74],
        [193, 132, 3],
        [0, 132, 188],
        [166, 38, 164],
        [240, 72, 0]];

    public static readonly byte[][] ChartColorsDark = [
        [152, 195, 121],
        [224, 108, 117],
        [229, 192, 123],
        [97, 175, 240],
        [198, 120, 221],
        [255, 130, 92]];

    public static readonly byte[][] BrivirelColors = [
        [23, 195, 178],
        [254, 109, 115],
        [255, 203, 119],
        [70, 130, 180],
        [188, 99, 233],
        [237, 130, 94]];
        

    public static bool ModeDev { get; private set; } = false;


    public static void ChangeModeDev(bool modeDev) => ModeDev = modeDev;
   

}
