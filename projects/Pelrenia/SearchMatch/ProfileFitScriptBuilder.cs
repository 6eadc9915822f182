namespace Pelrenia.SearchMatch;

using System.Globalization;
using Pelrenia.SearchMatch.Contracts;

/// <summary>
/// Pure synthesis of the Topas control script for a profile fit. The script is rendered from a
/// template rather than concatenated inline. The template has no trailing <c>Run { } Seed {}</c> block.
/// </summary>
public static class ProfileFitScriptBuilder
{
    // One merged template, placeholder substitutions. No Run{}/Seed{}.
    public const string Template = "{EXPERIMENTAL}\n{RADIATION}\n{CIRCLE_ASYMMETRY}{PROFILE_LINE}{SPLIT_ASYMMETRY}\t{BACKGROUND}\n\tPhase \"Profile Fit\"\n{PEAKS}\n";

    public static string Build(ProfileFitRequest request, IReadOnlyList<string> experimentalFileNames, IReadOnlyList<double> peakPositions, IReadOnlyList<double> peakIntensities, double backgroundFloor, IReadOnlyList<string>? cagliotiParams = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(experimentalFileNames);
        ArgumentNullException.ThrowIfNull(peakPositions);
        ArgumentNullException.ThrowIfNull(peakIntensities);

        var perReflection = request.ProfileShape == ProfileFitProfileShape.PerReflection;
        var hasDisplacement = request.Asymmetry == ProfileFitAsymmetryModel.Circle;
        var hasSplit = request.Asymmetry == ProfileFitAsymmetryModel.Split;

        // The global profile line is suppressed entirely for PerReflection: the per-reflection block
        // inside Phase "Profile Fit" takes over (see BuildPeaksPerReflection).
        return Template
            .Replace("{EXPERIMENTAL}", BuildExperimental(experimentalFileNames))
            .Replace("{RADIATION}", BuildRadiation(request))
            // Absent lines are replaced by an empty string so no stray blank line is left behind.
            .Replace("{CIRCLE_ASYMMETRY}", hasDisplacement ? "\tCircle 0 0 0\n" : string.Empty)
            .Replace("{PROFILE_LINE}", perReflection ? string.Empty : "\t" + BuildProfile(cagliotiParams) + "\n")
            .Replace("{SPLIT_ASYMMETRY}", !perReflection && hasSplit ? "\t\tSplit 0 0 0\n" : string.Empty)
            .Replace("{BACKGROUND}", BuildBackground(request, backgroundFloor))
            .Replace("{PEAKS}", perReflection ? BuildPeaksPerReflection(peakPositions, peakIntensities, hasSplit, cagliotiParams) : BuildPeaks(peakPositions, peakIntensities));
    }

    /// <summary>
    /// The pre-fit script: model the peak FWHM as a smooth function of 2*theta via CagliotiFWHM. The
    /// seed is sourced from the model's own declaration, not from the request.
    /// </summary>
    public static string BuildCagliotiScript(string fwhmDataFileName)
    {
        ArgumentNullException.ThrowIfNull(fwhmDataFileName);

        return "Data \"" + fwhmDataFileName + "\"\n\tCagliotiFWHM " + string.Join(" ", CagliotiSeed()) + "\n";
    }

    /// <summary>
    /// Standalone working script for a Chebyshev baseline refinement.
    /// </summary>
    public static string BuildChebyshevScript(string baselineDataFileName, double seed) =>
        BuildBackgroundFunctionScript(baselineDataFileName, "Chebyshev", seed);

    public static string BuildBackgroundFunctionScript(string baselineDataFileName, string functionName, double seed, int points = int.MaxValue)
    {
        ArgumentNullException.ThrowIfNull(baselineDataFileName);
        ArgumentException.ThrowIfNullOrWhiteSpace(functionName);

        // The '@' prefix marks a coefficient as refined: the seed, then one zero per further term up
        // to the profile fit's background order (ProfileFitRequest.BackgroundOrder), and no more terms
        // than the points to fit can fix.
        var line = "Data \"" + baselineDataFileName + "\"\n\t" + functionName + " @" + Num(seed)
            + string.Concat(Enumerable.Repeat(" @0", System.Math.Min(new ProfileFitRequest().BackgroundOrder, points - 1))) + "\n";
        // Polynomial baselines also get centring.
        if (functionName.Equals("Polynomial", StringComparison.OrdinalIgnoreCase))
        {
            line += "\t\tCenteredInMiddle true\n";
        }

        return line;
    }

    private static string BuildExperimental(IReadOnlyList<string> fileNames)
    {
        var quoted = new System.Text.StringBuilder("Experimental");
        foreach (var f in fileNames)
        {
            quoted.Append(" \"").Append(f).Append('"');
        }
        return quoted.ToString();
    }

    private static string BuildRadiation(ProfileFitRequest r)
    {
        return BuildRadiation(r.Lambda1, r.Lambda2, r.Tau, r.IsMonochromatic);
    }

    /// <summary>
    /// The Radiation sub-directive rendered on its own.
    /// </summary>
    public static string BuildRadiation(double lambda1, double lambda2, double tau, bool isMonochromatic)
    {
        // Monochromatic tubes have a single Kα1 line; otherwise the Kα2 line follows with its ratio.
        return isMonochromatic
            ? "\tRadiation " + Num(lambda1) + " 1"
            : "\tRadiation " + Num(lambda1) + " 1\n\tRadiation " + Num(lambda2) + " " + Num(tau);
    }

    private static string BuildProfile(IReadOnlyList<string>? cagliotiParams)
    {
        // The first four parameters come from the Caglioti coefficients when given, else from the
        // model's declared seed; the rest always come from the seed.
        var seed = PseudoVoigt7Value0();
        // A Caglioti list shorter than the index falls back to the seed, then to "0", so any list
        // length is accepted.
        string Caglioti(int index) => cagliotiParams != null && cagliotiParams.Count > index ? cagliotiParams[index] : (seed.Count > index ? seed[index] : "0");
        string Other(int index) => seed.Count > index ? seed[index] : "0";
        return FormattableString.Invariant($"psVoigt {Caglioti(0)} {Caglioti(1)} {Caglioti(2)} {Caglioti(3)} {Other(4)} {Other(5)} {Other(6)}");
    }

    // The model's 7-parameter psVoigt declaration is the seed source.
    private static IReadOnlyList<string> PseudoVoigt7Value0()
    {
        // Uses the first registered seven-parameter overload; a null default value on any
        // parameter becomes "0".
        return Pelrenia.Basic.ClassList.GetClassInfo("psVoigt")?.Declaration.FirstOrDefault(d => d.Parameters.Length == 7) is { } declaration
            ? declaration.Parameters.Select(p => p.Item3 ?? "0").ToArray()
            : FallbackPseudoVoigt7;
    }

    private static IReadOnlyList<string> CagliotiSeed()
    {
        // Same lookup for the four-parameter CagliotiFWHM declaration; an unregistered class gives
        // the fallback seed.
        return Pelrenia.Basic.ClassList.GetClassInfo("CagliotiFWHM")?.Declaration.FirstOrDefault(d => d.Parameters.Length == 4) is { } declaration
            ? declaration.Parameters.Select(p => p.Item3 ?? "0").ToArray()
            : FallbackCagliotiSeed;
    }

    private static string BuildBackground(ProfileFitRequest request, double backgroundFloor)
    {
        // The request's Chebyshev line, sanitised for the script grammar ('@' holds, '!' locks and
        // brace suffixes are stripped), else a Chebyshev at the floor.
        return SanitizeChebyshev(request.BackgroundFunction) ?? "Chebyshev " + Num(backgroundFloor);
    }

    private static string? SanitizeChebyshev(string? line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }

        // Splitting on null separators breaks on any whitespace, so tabs and repeated spaces are
        // tolerated.
        var tokens = line.Trim().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        // Anything that is not a Chebyshev line with at least one coefficient is rejected and the
        // caller uses the floor default.
        if (tokens.Length < 2 || !tokens[0].Equals("Chebyshev", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var text = new System.Text.StringBuilder("Chebyshev");
        for (var t = 1; t < tokens.Length; t++)
        {
            var value = tokens[t];
            // Only one leading '@' or '!' is stripped per token.
            if (value.Length > 0 && value[0] is '@' or '!')
            {
                value = value[1..];
            }

            // Everything from the first '{' onward is dropped, and tokens emptied this way are
            // skipped.
            var brace = value.IndexOf('{');
            if (brace >= 0)
            {
                value = value[..brace];
            }

            if (value.Length > 0)
            {
                text.Append(' ').Append(value);
            }
        }

        // If every coefficient was stripped away, null is returned so the floor default is used.
        return text.Length > "Chebyshev".Length ? text.ToString() : null;
    }

    private static string BuildPeaks(IReadOnlyList<double> positions, IReadOnlyList<double> intensities)
    {
        // One ReflectionXI per reflection.
        var count = System.Math.Min(positions.Count, intensities.Count);
        var sb = new System.Text.StringBuilder();
        for (var i = 0; i < count; i++)
        {
            if (i > 0)
            {
                sb.Append('\n');
            }
            sb.Append("\t\tReflectionXI ").Append(Num(positions[i])).Append(' ').Append(Num(intensities[i]));
        }
        return sb.ToString();
    }

    private static string BuildPeaksPerReflection(IReadOnlyList<double> positions, IReadOnlyList<double> intensities, bool hasSplit, IReadOnlyList<string>? cagliotiParams)
    {
        // PerReflection shape: one anonymous psVoigt per reflection, with Split nested inside psVoigt.
        // Each block is seeded with an initial FWHM estimated from the Caglioti polynomial at the
        // reflection's own 2*theta.
        var count = System.Math.Min(positions.Count, intensities.Count);
        var sb = new System.Text.StringBuilder();
        for (var i = 0; i < count; i++)
        {
            // Newlines separate entries only, so the {PEAKS} template line adds the sole trailing
            // newline.
            if (i > 0)
            {
                sb.Append('\n');
            }

            var fwhm = EstimateFwhm(positions[i], cagliotiParams);
            sb.Append("\t\tReflectionXI ").Append(Num(positions[i])).Append(' ').Append(Num(intensities[i]));
            // 0.5 = the neutral Gaussian/Lorentzian seed.
            sb.Append("\n\t\t\tpsVoigt ").Append(Num(fwhm)).Append(" 0.5");
            if (hasSplit)
            {
                sb.Append("\n\t\t\t\tSplit 0");
            }
        }
        return sb.ToString();
    }

    // Γ²(tt) = A·tan²+B·tan+C + D/cos². Falls back to a plain 0.1° with fewer than three coefficients.
    // The floor of 0.01° keeps the psVoigt kernel away from a zero width.
    private static double EstimateFwhm(double twoTheta, IReadOnlyList<string>? cagliotiParams)
    {
        if (cagliotiParams is not { Count: >= 3 })
        {
            return 0.1;
        }

        // An unparseable coefficient leaves its value at 0 rather than failing the build.
        _ = double.TryParse(cagliotiParams[0], NumberStyles.Float, Inv, out var a);
        _ = double.TryParse(cagliotiParams[1], NumberStyles.Float, Inv, out var b);
        _ = double.TryParse(cagliotiParams[2], NumberStyles.Float, Inv, out var c);
        var d = cagliotiParams.Count > 3 && double.TryParse(cagliotiParams[3], NumberStyles.Float, Inv, out var dd) ? dd : 0d;
        // Converts 2θ in degrees to θ in radians; for example 2θ = 90 gives θ = π/4, tan = 1, cos²
        // = 0.5, so Γ² = A+B+C+2D.
        var theta = twoTheta * System.Math.PI / 360d;
        var tan = System.Math.Tan(theta);
        var cos = System.Math.Cos(theta);
        // The D/cos² term is skipped where cos is near zero to avoid division blow-up.
        var variance = (a * tan * tan) + (b * tan) + c + (System.Math.Abs(cos) > 1e-9 ? d / (cos * cos) : 0d);
        // A negative Γ² is clamped to 0 before the root, and the result never goes below 0.01.
        return System.Math.Max(System.Math.Sqrt(System.Math.Max(variance, 0d)), 0.01);
    }

    /// <summary>
    /// At least one decimal and at most eight, always with a '.' separator regardless of the
    /// current culture.
    /// </summary>
    private static string Num(double value) => value.ToString("0.0#######", Inv);

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Defaults used when no declaration is registered.
    private static readonly string[] FallbackPseudoVoigt7 = ["0.00001", "-0.00001", "0.00001", "0", "0.1", "0", "0"];
    private static readonly string[] FallbackCagliotiSeed = ["0.00001", "-0.00001", "0.00001", "0"];
}
