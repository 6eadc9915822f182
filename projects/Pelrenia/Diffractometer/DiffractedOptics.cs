/*
 * Groups the diffracted-beam components into immutable init-only records, where a null optional
 * part means that component is absent.
 */
namespace Pelrenia.Diffractometer;

public sealed record DiffractedOptics
{
    public AntiScatterSlit? AntiScatterSlit { get; init; }

    public SollerSlit? Soller { get; init; }

    public KBetaFilter? Filter { get; init; }

    /// <summary>
    /// Unlike the other parts, the receiving slit starts as a new instance (0.2 mm wide, 12 mm
    /// axial length), so it is present unless set to null.
    /// </summary>
    public ReceivingSlit ReceivingSlit { get; init; } = new();

    public Monochromator? Monochromator { get; init; }

    public AnalyzerCrystal? Analyzer { get; init; }
}

public sealed record AntiScatterSlit
{
    public double WidthMm { get; init; } = 2;

    public double DistanceToAxisMm { get; init; } = 120;
}

public sealed record ReceivingSlit
{
    public double WidthMm { get; init; } = 0.2;

    public double AxialLengthMm { get; init; } = 12;
}

public sealed record AnalyzerCrystal
{
    public string Crystal { get; init; } = "Ge (220)";

    public double AcceptanceDeg { get; init; } = 0.005;
}
