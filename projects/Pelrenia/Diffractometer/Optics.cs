namespace Pelrenia.Diffractometer;

using System.Linq;
using BaseLibrary.Math;
using Pelrenia.Basic;

/// <summary>Incident-beam anti-scatter slit.</summary>
public sealed record IncidentAntiScatterSlit
{
    public double ApertureDeg { get; init; } = 1;
    public double? DistanceToAxisMm { get; init; }
}

/// <summary>Incident beam mask. <see cref="AxialWidthMm"/> is the illuminated (axial) extent of the beam
/// on the sample surface; <see cref="DistanceToAxisMm"/> is the mask's radial position.</summary>
public sealed record BeamMask
{
    public double AxialWidthMm { get; init; } = 10;
    public double DistanceToAxisMm { get; init; } = 120;
}

/// <summary>Soller slit.</summary>
public sealed record SollerSlit
{
    public double? ApertureDeg { get; init; }
    public double? SpacingMm { get; init; }
    public double? LengthMm { get; init; }
    public double? DistanceToAxisMm { get; init; }
}

/// <summary>Filter that attenuates Kβ using an absorbing foil. <see cref="DistanceToAxisMm"/> is the
/// foil's radial position.</summary>
public sealed record KBetaFilter
{
    public string Material { get; init; } = "Ni";
    public double ThicknessMm { get; init; } = 0.02;
    /// <summary>
    /// These coefficients must belong to the same material as Material. Changing Material alone
    /// keeps the nickel values.
    /// </summary>
    public double MuKAlphaPerMm { get; init; } = KBetaFilters.MuKAlphaNiPerMm;
    public double MuKBetaPerMm { get; init; } = KBetaFilters.MuKBetaNiPerMm;
    public double? DistanceToAxisMm { get; init; }
}

/// <summary>Diffracted-beam monochromator. <see cref="DSpacingA"/> defaults to the crystal table's
/// graphite (002) spacing.</summary>
public sealed record Monochromator
{
    public string Crystal { get; init; } = "Graphite (002)";
    /// <summary>
    /// The default spacing is read from the crystal table rather than held as a literal, so it
    /// follows the table. It must match the default Crystal name above.
    /// </summary>
    public double? DSpacingA { get; init; } = TableSpacing(MonochromatorList.Crystal.Graphite002);
    public double? TwoThetaDeg { get; init; }
    public double? DistanceToAxisMm { get; init; }

    /// <summary>
    /// Returns a new instance on each access; because records compare by value, instances with the
    /// same settings are equal.
    /// </summary>
    public static Monochromator Graphite002 => new();

    /// <summary>
    /// Overrides both the name and the spacing together. Setting only one of them with a
    /// with-expression would leave a name and a spacing from different crystals.
    /// </summary>
    public static Monochromator Germanium111 => new()
    {
        Crystal = "Ge (111)",
        DSpacingA = TableSpacing(MonochromatorList.Crystal.Germanium111),
    };

    /// <summary>
    /// Looks up the spacing in MonochromatorList.Monochromators with First, which throws if the
    /// crystal is not in the table. Because the property initializer calls this, constructing any
    /// Monochromator does the lookup.
    /// </summary>
    private static double TableSpacing(MonochromatorList.Crystal crystal) =>
        MonochromatorList.Monochromators.First(m => m.Crystal == crystal).D;
}

/// <summary>Parallel-beam (collimating) mirror.</summary>
public sealed record ParallelBeamMirror
{
    public double ExitWidthMm { get; init; } = 1;
    public double ResidualDivergenceDeg { get; init; } = 0.03;
    public double? DistanceToAxisMm { get; init; }
}

/// <summary>Single-crystal collimator tube.</summary>
public sealed record Collimator
{
    public double DiameterMm { get; init; } = 0.5;
    public double LengthMm { get; init; } = 100;
    public double? DistanceToAxisMm { get; init; }
}

/// <summary>Focusing (condenser) optic.</summary>
public sealed record FocusingOptic
{
    public double BeamWidthAtSampleMm { get; init; } = 0.5;
    public double FocalSpotSizeMm { get; init; } = 0.1;
    public double? FocusDistanceMm { get; init; }
}
