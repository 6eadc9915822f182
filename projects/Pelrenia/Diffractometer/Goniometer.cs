namespace Pelrenia.Diffractometer;

public sealed record Goniometer
{
    /// <summary>
    /// Secondary arm radius falls back to this when SecondaryRadiusMm is null.
    /// </summary>
    public double PrimaryRadiusMm { get; init; } = 240.0;
    public double? SecondaryRadiusMm { get; init; } = null;
    public GoniometerMode Mode { get; init; }
    public double? FixedOmegaDeg { get; init; } = null;

    /// <summary>The effective secondary arm radius (defaults to PrimaryRadiusMm, i.e. a Bragg-Brentano focusing circle).</summary>
    public double EffectiveSecondaryRadiusMm => SecondaryRadiusMm ?? PrimaryRadiusMm;
}
