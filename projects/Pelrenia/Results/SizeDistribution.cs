namespace Pelrenia.Results;

/// <summary>The size measure a distribution is drawn against.</summary>
public enum SizeQuantity
{
    /// <summary>The size parameter of the profile model, as refined.</summary>
    Native,
    /// <summary>The diameter of a sphere.</summary>
    Diameter,
    /// <summary>The cube root of the crystallite volume.</summary>
    CubeRootVolume,
    /// <summary>The diameter of the sphere of the same volume.</summary>
    EquivalentDiameter,
    /// <summary>The size along a lattice direction [uvw].</summary>
    Direction,
    /// <summary>The size parameter along a lattice direction [uvw].</summary>
    SizeParameter
}

/// <summary>What the frequency of a size distribution counts: crystallites, their area or their volume.</summary>
public enum SizeWeighting
{
    Number,
    Area,
    Volume
}

public static class SizeQuantities
{
    /// <summary>The quantity a saved name gives, or null for a blank or unknown name.</summary>
    public static SizeQuantity? Parse(string text)
        => Enum.TryParse(text?.Trim(), ignoreCase: true, out SizeQuantity quantity) && Enum.IsDefined(quantity) ? quantity : null;

    /// <summary>A direction is three indices, not all zero.</summary>
    public static bool IsValidDirection(int[] uvw) => uvw is { Length: 3 } && uvw.Any(i => i != 0);
}

/// <summary>
/// The size distribution behind a results chart: its shape ("Lognormal" or "Gamma"), the mean and
/// standard deviation of its size parameter in Å under its native weighting, and how the other
/// size measures follow from the size parameter (NaN where the crystallite shape gives none).
/// </summary>
public sealed record SizeDistributionChartInfo(
    string Type,
    double Mean,
    double Sd,
    SizeWeighting NativeWeighting,
    double DiameterFactor,
    double CubeRootVolumeFactor,
    double EquivalentDiameterFactor,
    Func<int[], double> DirectionFactor = null);

/// <summary>A size distribution as saved with a model, to be compared later: plain values only.</summary>
public sealed record SizeDistributionRecord(
    string Label,
    string Type,
    double Mean,
    double Sd,
    SizeWeighting Weighting,
    double DiameterFactor,
    double CubeRootVolumeFactor,
    double EquivalentDiameterFactor)
{
    public static SizeDistributionRecord FromInfo(string label, SizeDistributionChartInfo info)
        => new(label, info.Type, info.Mean, info.Sd, info.NativeWeighting,
            info.DiameterFactor, info.CubeRootVolumeFactor, info.EquivalentDiameterFactor);
}

/// <summary>A distribution to draw: its name, its values, and whether it is the chart on screen.</summary>
public sealed record SizeDistributionSource(string DisplayName, SizeDistributionRecord Record, bool IsCurrent,
    Func<int[], double> DirectionFactor = null)
{
    public static SizeDistributionSource FromChart(string label, SizeDistributionChartInfo info, bool isCurrent)
        => new(label, SizeDistributionRecord.FromInfo(label, info), isCurrent, info.DirectionFactor);

    public static SizeDistributionSource FromRecord(SizeDistributionRecord record, bool isCurrent, string displayName)
        => new(displayName, record, isCurrent);
}

/// <summary>
/// A distribution the user typed: shape, mean and standard deviation in a unit ("A" or "nm"),
/// the weighting they are given under and the measure they are given against ("Diameter",
/// "CubeRootVolume" or "EquivalentSphereDiameter"), for spherical crystallites.
/// </summary>
public sealed record SizeOverlayManualCurve(string Label, string Type, double Mean, double Sd, string Unit, string Weighting, string GivenAs);

/// <summary>The user's distributions of a size comparison.</summary>
public sealed record SizeOverlayRequest(IReadOnlyList<SizeOverlayManualCurve> Manual)
{
    // Sphere: V^(1/3) = (π/6)^(1/3) D, and the equivalent sphere diameter is D.
    private static readonly double CubeRootOfSphere = System.Math.Cbrt(System.Math.PI / 6.0);

    public IEnumerable<SizeDistributionSource> ManualSources()
    {
        foreach (SizeOverlayManualCurve curve in Manual ?? [])
        {
            double unit = curve.Unit?.Trim().ToLowerInvariant() is "nm" or "nanometer" ? 10.0 : 1.0;
            // The given measure is the size parameter of the record; the factors lead from it to the others.
            double toDiameter = curve.GivenAs?.Trim() == "CubeRootVolume" ? 1.0 / CubeRootOfSphere : 1.0;
            SizeWeighting weighting = Enum.TryParse(curve.Weighting, true, out SizeWeighting w) ? w : SizeWeighting.Number;
            yield return new SizeDistributionSource(curve.Label,
                new SizeDistributionRecord(curve.Label, curve.Type, curve.Mean * unit, curve.Sd * unit, weighting,
                    toDiameter, toDiameter * CubeRootOfSphere, toDiameter),
                false, _ => toDiameter);
        }
    }
}

/// <summary>How to draw compared distributions: weighting, measure, the direction for a directional measure, and the points per curve.</summary>
public sealed record SizeOverlayOptions(SizeWeighting Weighting, SizeQuantity Quantity, int[] Direction, int Points);

/// <summary>One drawn distribution of a size comparison.</summary>
public sealed record SizeOverlayCurve(string Legend, double[] X, double[] Y);

/// <summary>The drawn comparison: the curves, the axis titles, a description and notes on what could not be drawn.</summary>
public sealed record SizeOverlayResult(
    IReadOnlyList<SizeOverlayCurve> Curves,
    string XAxisLabel,
    string YAxisLabel,
    string Description,
    bool HighlightFirstCurve,
    IReadOnlyList<string> Notes);

/// <summary>
/// Draws several size distributions on common axes. Each is turned to the chosen weighting
/// (a weight Dᵐ moves a lognormal's μ by mσ² and a gamma's shape k by m, with m = 0, 2, 3 for
/// number, area, volume) and to the chosen measure (a linear factor of the size parameter), then
/// sampled from zero to four standard deviations past the largest mean.
/// </summary>
public static class SizeDistributionOverlay
{
    public static SizeOverlayResult Build(IReadOnlyList<SizeDistributionSource> sources, SizeOverlayOptions options)
    {
        ArgumentNullException.ThrowIfNull(sources);
        ArgumentNullException.ThrowIfNull(options);
        List<string> notes = [];
        List<(SizeDistributionSource Source, Func<double, double> Pdf, double Mean, double Sd)> drawn = [];
        foreach (SizeDistributionSource source in sources)
        {
            SizeDistributionRecord r = source.Record;
            double factor = Factor(source, options);
            if (!(factor > 0) || !double.IsFinite(factor))
            {
                notes.Add($"{source.DisplayName}: the crystallite shape gives no {Name(options.Quantity).ToLowerInvariant()}.");
                continue;
            }
            if (!(r.Mean > 0) || !(r.Sd > 0))
            {
                notes.Add($"{source.DisplayName}: no positive mean and standard deviation.");
                continue;
            }
            int m = Moment(options.Weighting) - Moment(r.Weighting);
            if (string.Equals(r.Type, "Gamma", StringComparison.OrdinalIgnoreCase))
            {
                double k = r.Mean * r.Mean / (r.Sd * r.Sd) + m, theta = r.Sd * r.Sd / r.Mean * factor;
                if (!(k > 0))
                {
                    notes.Add($"{source.DisplayName}: the gamma distribution has no {options.Weighting.ToString().ToLowerInvariant()}-weighted form.");
                    continue;
                }
                double logNorm = -k * System.Math.Log(theta) - LogGamma(k);
                drawn.Add((source, x => x > 0 ? System.Math.Exp(logNorm + (k - 1) * System.Math.Log(x) - x / theta) : 0, k * theta, System.Math.Sqrt(k) * theta));
            }
            else
            {
                double s2 = System.Math.Log(1 + r.Sd * r.Sd / (r.Mean * r.Mean));
                double mu = System.Math.Log(r.Mean) - s2 / 2 + m * s2 + System.Math.Log(factor), s = System.Math.Sqrt(s2);
                drawn.Add((source, x => x > 0 ? System.Math.Exp(-System.Math.Pow(System.Math.Log(x) - mu, 2) / (2 * s2)) / (x * s * System.Math.Sqrt(2 * System.Math.PI)) : 0,
                    System.Math.Exp(mu + s2 / 2), System.Math.Exp(mu + s2 / 2) * System.Math.Sqrt(System.Math.Exp(s2) - 1)));
            }
        }
        if (drawn.Count == 0)
            throw new ArgumentException(notes.Count > 0 ? string.Join(" ", notes) : "There is no distribution to draw.");

        int points = System.Math.Max(2, options.Points);
        double end = drawn.Max(d => d.Mean + 4 * d.Sd);
        double[] x = [.. Enumerable.Range(0, points).Select(i => end * i / (points - 1))];
        List<SizeOverlayCurve> curves = [.. drawn.Select(d => new SizeOverlayCurve(d.Source.DisplayName, x, [.. x.Select(d.Pdf)]))];
        string measure = Name(options.Quantity);
        return new SizeOverlayResult(curves, measure + " (Å)", options.Weighting + "-weighted frequency (1/Å)",
            $"{options.Weighting}-weighted distributions of the {measure.ToLowerInvariant()}.",
            drawn[0].Source.IsCurrent, notes);
    }

    private static double Factor(SizeDistributionSource source, SizeOverlayOptions options) => options.Quantity switch
    {
        SizeQuantity.Native => 1.0,
        SizeQuantity.Diameter => source.Record.DiameterFactor,
        SizeQuantity.CubeRootVolume => source.Record.CubeRootVolumeFactor,
        SizeQuantity.EquivalentDiameter => source.Record.EquivalentDiameterFactor,
        _ => SizeQuantities.IsValidDirection(options.Direction) && source.DirectionFactor is { } along ? along(options.Direction) : double.NaN
    };

    private static int Moment(SizeWeighting weighting) => weighting switch { SizeWeighting.Area => 2, SizeWeighting.Volume => 3, _ => 0 };

    private static string Name(SizeQuantity quantity) => quantity switch
    {
        SizeQuantity.Diameter => "Diameter D",
        SizeQuantity.CubeRootVolume => "Cube root of volume V^(1/3)",
        SizeQuantity.EquivalentDiameter => "Equivalent sphere diameter",
        SizeQuantity.Direction or SizeQuantity.SizeParameter => "Size along the direction",
        _ => "Size"
    };

    // Lanczos approximation (g = 7, n = 9).
    private static double LogGamma(double x)
    {
        double[] c = [0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313, -176.61502916214059,
            12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6, 1.5056327351493116e-7];
        if (x < 0.5)
            return System.Math.Log(System.Math.PI / System.Math.Abs(System.Math.Sin(System.Math.PI * x))) - LogGamma(1 - x);
        x -= 1;
        double a = c[0], t = x + 7.5;
        for (int i = 1; i < 9; i++) a += c[i] / (x + i);
        return 0.5 * System.Math.Log(2 * System.Math.PI) + (x + 0.5) * System.Math.Log(t) - t + System.Math.Log(a);
    }
}
