using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Pelrenia.Basic;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Builds the fit script a profile fit submits to the engine.
/// </summary>
public static class ProfileFitScriptBuilder
{
    // Numbers go into the script with invariant decimals, whatever the current culture.
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Fallback seeds for when ClassList doesn't carry the class.
    private static readonly string[] FallbackPseudoVoigt7 = ["0.00001", "-0.00001", "0.00001", "0", "0.1", "0", "0"];
    /// <summary>
    /// These values match the first four pseudo-Voigt fallbacks, so both fallbacks give the same
    /// starting widths.
    /// </summary>
    private static readonly string[] FallbackCagliotiSeed = ["0.00001", "-0.00001", "0.00001", "0"];

    /// <summary>
    /// The fit script: the experimental pattern, the radiation lines, the pseudo-Voigt
    /// profile, the background, the phase and the running peaks.
    ///
    /// When <paramref name="cagliotiParams"/> is given, its values take the profile's first
    /// width-parameter slots; missing ones fall back to the class seeds.
    /// </summary>
    public static string Build(
        ProfileFitRequest request,
        IReadOnlyList<string> experimentalFileNames,
        IReadOnlyList<double> peakPositions,
        IReadOnlyList<double> peakIntensities,
        double backgroundFloor,
        IReadOnlyList<string>? cagliotiParams = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(experimentalFileNames);
        ArgumentNullException.ThrowIfNull(peakPositions);
        ArgumentNullException.ThrowIfNull(peakIntensities);

        // Radiation and peak text carry their own tabs. Profile, background and phase get one tab
        // from the template, and peaks get two from BuildPeaks.
        var text = "{EXPERIMENTAL}\n{RADIATION}\n\t{PROFILE}\n\t{BACKGROUND}\n\tPhase \"Profile Fit\"\n{PEAKS}\n";

        return text
            .Replace("{EXPERIMENTAL}", BuildExperimental(experimentalFileNames))
            .Replace("{RADIATION}", BuildRadiation(request))
            .Replace("{PROFILE}", BuildProfile(cagliotiParams))
            .Replace("{BACKGROUND}", BuildBackground(request, backgroundFloor))
            .Replace("{PEAKS}", BuildPeaks(request, peakPositions, peakIntensities));
    }

    /// <summary>
    /// The Caglioti fit script — a data line binding the Caglioti FWHM function, seeded from
    /// its class declaration, to the given FWHM data file.
    /// </summary>
    public static string BuildCagliotiScript(string fwhmDataFileName)
    {
        ArgumentNullException.ThrowIfNull(fwhmDataFileName);

        // Example: "w.dat" gives Data "w.dat", then a tab and CagliotiFWHM followed by its four
        // seeds, then a newline.
        return "Data \"" + fwhmDataFileName + "\"\n\tCagliotiFWHM " + string.Join(" ", CagliotiSeed()) + "\n";
    }

    /// <summary>
    /// A background-function script: a <c>Data "&lt;file&gt;"</c> line followed by the indented
    /// function line anchored at <paramref name="seed"/>. A Polynomial also gets a
    /// <c>CenteredInMiddle</c> line.
    /// </summary>
    public static string BuildBackgroundFunctionScript(string baselineDataFileName, string functionName, double seed)
    {
        ArgumentNullException.ThrowIfNull(baselineDataFileName);
        ArgumentException.ThrowIfNullOrWhiteSpace(functionName);

        // Example: ("b.dat", "Polynomial", 100) gives Data "b.dat", then a tab and Polynomial
        // @100.0, then a second-level CenteredInMiddle true line.
        var script = "Data \"" + baselineDataFileName + "\"\n\t" + functionName + " @" + Num(seed) + "\n";
        // The name is matched case-insensitively, so "polynomial" also gets the centering line.
        if (functionName.Equals("Polynomial", StringComparison.OrdinalIgnoreCase))
        {
            script += "\t\tCenteredInMiddle true\n";
        }
        return script;
    }

    private static string BuildExperimental(IReadOnlyList<string> fileNames)
    {
        // One quoted name per pattern.
        var sb = new StringBuilder("Experimental");
        foreach (var fileName in fileNames)
        {
            // File names are inserted between quotes exactly as given.
            sb.Append(" \"").Append(fileName).Append('"');
        }
        return sb.ToString();
    }

    // A monochromatic pattern gets a single K-alpha1 line at unit intensity; otherwise the
    // K-alpha2 line follows with the intensity ratio.
    private static string BuildRadiation(ProfileFitRequest r) => r.IsMonochromatic ?
        $"\tRadiation {Num(r.Lambda1)} 1" : $"\tRadiation {Num(r.Lambda1)} 1\n\tRadiation {Num(r.Lambda2)} {Num(r.Tau)}";

    private static string BuildProfile(IReadOnlyList<string>? cagliotiParams)
    {
        // The first four slots take the given Caglioti parameters where present; the rest, and any
        // missing ones, come from the pseudo-Voigt class seeds ("0" past their end).
        var pseudoVoigt = PseudoVoigt7Value0();
        string Seed(int i) => pseudoVoigt.Count > i ? pseudoVoigt[i] : "0";
        // Missing entries fall back slot by slot. With two parameters given, slots 2 and 3 take
        // the class seeds.
        string Caglioti(int i) => cagliotiParams is not null && cagliotiParams.Count > i ? cagliotiParams[i] : Seed(i);
        return FormattableString.Invariant($"psVoigt {Caglioti(0)} {Caglioti(1)} {Caglioti(2)} {Caglioti(3)} {Seed(4)} {Seed(5)} {Seed(6)}");
    }

    private static IReadOnlyList<string> PseudoVoigt7Value0()
    {
        // The default values of the 7-parameter psVoigt declaration, or the fallback seeds.
        var decl = ClassList.GetClassInfo("psVoigt")?.Declaration
            .FirstOrDefault(d => d.Parameters.Length == 7);
        // A parameter without a default becomes "0". If the class is missing or has no 7-parameter
        // declaration, the fallback array is used.
        return decl?.Parameters.Select(p => p.Item3 ?? "0").ToArray() ?? FallbackPseudoVoigt7;
    }

    private static IReadOnlyList<string> CagliotiSeed()
    {
        // The default values of the 4-parameter CagliotiFWHM declaration, or the fallback seeds.
        var decl = ClassList.GetClassInfo("CagliotiFWHM")?.Declaration
            .FirstOrDefault(d => d.Parameters.Length == 4);
        // Same rule as the psVoigt seeds, applied to the 4-parameter CagliotiFWHM declaration.
        return decl?.Parameters.Select(p => p.Item3 ?? "0").ToArray() ?? FallbackCagliotiSeed;
    }

    /// <summary>
    /// The user's Chebyshev background line, cleaned up; otherwise a Chebyshev anchored at the
    /// pattern's background floor.
    /// </summary>
    private static string BuildBackground(ProfileFitRequest request, double backgroundFloor) =>
        SanitizeChebyshev(request.BackgroundFunction) ?? $"Chebyshev {Num(backgroundFloor)}";

    /// <summary>
    /// Normalizes a Chebyshev background line: a leading sigil (<c>@</c>, <c>!</c>) and anything
    /// from an opening brace on are stripped from each operand. Returns null when the line doesn't
    /// lead with the <c>Chebyshev</c> family name or has no operand left.
    /// </summary>
    private static string? SanitizeChebyshev(string? line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }
        // Passing a null separator array splits on any whitespace, and empty entries are dropped.
        var tokens = line!.Trim().Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
        // At least one operand is required. The family name matches in any case, but the output is
        // always spelled "Chebyshev".
        if (tokens.Length < 2 || !tokens[0].Equals("Chebyshev", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Keep the family and every cleaned operand in original order.
        var sb = new StringBuilder("Chebyshev");
        for (int i = 1; i < tokens.Length; i++)
        {
            var cleaned = tokens[i];
            // Only one leading sigil is removed, so "@!5" becomes "!5".
            if (cleaned.Length > 0 && (cleaned[0] == '@' || cleaned[0] == '!'))
            {
                cleaned = cleaned.Substring(1);
            }
            // The brace and everything after it are dropped, so "@12.3{x}" becomes "12.3".
            var braceAt = cleaned.IndexOf('{');
            if (braceAt >= 0)
            {
                cleaned = cleaned.Substring(0, braceAt);
            }
            if (cleaned.Length > 0)
            {
                sb.Append(' ').Append(cleaned);
            }
        }
        // When every operand cleans to empty, for example "Chebyshev @ !", null is returned and
        // the floor-anchored default is used.
        return sb.Length > "Chebyshev".Length ? sb.ToString() : null;
    }

    private static string BuildPeaks(
        ProfileFitRequest r,
        IReadOnlyList<double> positions,
        IReadOnlyList<double> intensities)
    {
        // Extra entries in the longer list are ignored. An empty list leaves an empty peaks line.
        var count = Math.Min(positions.Count, intensities.Count);
        var sb = new StringBuilder();
        for (var i = 0; i < count; i++)
        {
            // Lines are joined with no trailing newline, because the template adds the final one.
            if (i > 0)
            {
                sb.Append('\n');
            }
            sb.Append("\t\tReflectionXI ").Append(Num(positions[i])).Append(' ').Append(Num(intensities[i]));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Always at least one decimal and at most eight, with a culture-independent point. For
    /// example, 2 becomes "2.0" and 0.123456789 becomes "0.12345679".
    /// </summary>
    private static string Num(double value) => value.ToString("0.0#######", Inv);
}
