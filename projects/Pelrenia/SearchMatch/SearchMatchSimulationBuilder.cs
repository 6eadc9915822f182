using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Builds the transient script used to draw the Fit chart for a SearchMatch candidate.
/// </summary>
/// <remarks>
/// The script holds the "Experimental" header with the preview label, the measured interval,
/// the radiation, a profile line, a background line and one Phase whose reflections are written
/// as ReflectionXI lines (d and intensity).
/// </remarks>
public static class SearchMatchSimulationBuilder
{
    /// <summary>Default profile when no fitted profile is available.</summary>
    public const string DefaultProfileLine = "psVoigt 0.0001 0 0.02 0 0.5 0 0";

    /// <summary>Label written on the Experimental line of the preview script.</summary>
    public const string PreviewLabel = "preview";

    /// <summary>
    /// Builds the preview script. Empty profile or background lines fall back to
    /// <see cref="DefaultProfileLine"/> and to a Chebyshev background at <paramref name="backgroundFloor"/>.
    /// </summary>
    public static string Build(
        double lambda,
        double xi,
        double xf,
        double step,
        string profileLine,
        string backgroundLine,
        double backgroundFloor,
        IReadOnlyList<(double D, double Intensity)> reflections)
    {
        ArgumentNullException.ThrowIfNull(reflections);

        // Whitespace-only input counts as absent, so the defaults fill in as well.
        string profile = string.IsNullOrWhiteSpace(profileLine) ? DefaultProfileLine : profileLine.Trim();
        string background = string.IsNullOrWhiteSpace(backgroundLine)
            ? "Chebyshev " + Num(backgroundFloor)
            : backgroundLine.Trim();

        // The trailing "1" is written for every preview.
        string radiation = "Radiation " + Num(lambda) + " 1";
        string reflectionBlock = BuildReflections(reflections);
        var sb = new StringBuilder();
        sb.Append("Experimental \"").Append(PreviewLabel).Append("\"\n");
        sb.Append('\t').Append("Interval ").Append(Num(xi)).Append(' ').Append(Num(xf)).Append(' ').Append(Num(step)).Append('\n');
        AppendModel(sb, radiation, profile, background, reflectionBlock);
        return sb.ToString();
    }

    private static void AppendModel(StringBuilder sb, string radiation, string profile, string background, string reflectionBlock)
    {
        sb.Append('\t').Append(radiation).Append('\n');
        sb.Append('\t').Append(profile).Append('\n');
        sb.Append('\t').Append(background).Append('\n');
        sb.Append('\t').Append("Phase \"Preview\"\n");
        sb.Append(reflectionBlock);
    }

    private static string BuildReflections(IReadOnlyList<(double D, double Intensity)> reflections)
    {
        var sb = new StringBuilder();
        foreach (var (d, i) in reflections)
        {
            // Invalid or non-positive reflections are skipped silently, so the phase block can end
            // up empty.
            if (double.IsNaN(d) || double.IsNaN(i) || d <= 0.0 || i <= 0.0) continue;
            sb.Append("\t\tReflectionXI ").Append(Num(d)).Append(' ').Append(Num(i)).Append('\n');
        }
        return sb.ToString();
    }

    /// <summary>First 'psVoigt ...' line of a script, markers sanitized; null if none.</summary>
    public static string? ExtractProfileLine(string? fitScript) => ExtractSanitizedLine(fitScript, "psVoigt");

    /// <summary>First 'Chebyshev ...' (or 'Polynomial ...') line of a script, sanitized; null if none.</summary>
    public static string? ExtractBackgroundLine(string? fitScript) =>
        ExtractSanitizedLine(fitScript, "Chebyshev") ?? ExtractSanitizedLine(fitScript, "Polynomial");

    /// <summary>
    /// Drops the leading fit-markers ('@' and '!') of each token. Tokens carrying a
    /// "{...}" suffix are cut at it.
    /// </summary>
    private static string? ExtractSanitizedLine(string? script, string keyword)
    {
        if (string.IsNullOrEmpty(script)) return null;
        // Only the first line with a matching keyword counts; later matches are ignored, even when
        // the first one sanitizes to nothing.
        foreach (string raw in script.Split('\n'))
        {
            string line = raw.Trim();
            if (!line.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)) continue;
            // A keyword must be followed by whitespace or end the line, which rejects longer words
            // that only start with it.
            if (line.Length > keyword.Length && !char.IsWhiteSpace(line[keyword.Length])) continue; // "psVoigtVoigt..." false positive

            string[] tokens = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder(keyword);
            for (int i = 1; i < tokens.Length; i++)
            {
                string t = tokens[i];
                // Only one leading marker is removed, so a token beginning with "@!" keeps its
                // second marker.
                if (t.Length > 0 && (t[0] == '@' || t[0] == '!')) t = t.Substring(1);
                int brace = t.IndexOf('{');
                if (brace >= 0) t = t.Substring(0, brace);
                if (t.Length > 0) sb.Append(' ').Append(t);
            }
            // A line holding only the keyword returns null instead of a bare keyword.
            return sb.Length > keyword.Length ? sb.ToString() : null;
        }
        return null;
    }

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// The invariant culture keeps "." as the decimal separator whatever the user's locale. The
    /// format keeps at least one and at most eight decimals.
    /// </summary>
    private static string Num(double value) => value.ToString("0.0#######", Inv);
}
