using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Soller slit parameters (Incident- and DiffractedBeamOptics): on/off, the blade pitch and the length of
/// the tube between the blades — Pelrenia derives the fraction the beam sees (ADR-005) — and the distance
/// from the diffraction axis. <see cref="ByBlades"/> is the §5.3 exclusive choice: off → Pelrenia's band
/// (<see cref="ApertureDeg"/>), on → the blade partition.
/// </summary>
public sealed record SollerOptions
{
    // Library defaults as a knowledgebase — Pelrenia holds the records.
    private static readonly global::Pelrenia.Diffractometer.SollerSlit Library = new();

    /// <summary>
    /// ApertureDeg and SpacingMm are both always stored; ByBlades alone decides which one is used.
    /// </summary>
    public bool IsOn { get; init; }
    /// <summary>§5.3 exclusive choice: false → "Aperture" (the band's full angle), true → "Blades".</summary>
    public bool ByBlades { get; init; }

    /// <summary>The band's total angle — visible only under <see cref="ByBlades"/> false.</summary>
    public double ApertureDeg { get; init; } = Library.ApertureDeg ?? DiffractometerOptionSeeds.SollerApertureDeg;

    /// <summary>Outer-edge to outer-edge blade pitch — visible only under <see cref="ByBlades"/> true.</summary>
    public double SpacingMm { get; init; } = Library.SpacingMm ?? DiffractometerOptionSeeds.SollerSpacingMm;

    /// <summary>Length of the tube between each pair of blades.</summary>
    public double LengthMm { get; init; } = Library.LengthMm ?? DiffractometerOptionSeeds.SollerLengthMm;

    /// <summary>The stage distance choice: false → "At sample" (the slit lives ON
    /// the sample, 0 SD); true → Pelrenia's required <c>DistanceToAxisMm</c> below.</summary>
    public bool HasDistance { get; init; }
    /// <summary>Distância do solar slit ao eixo de difração de Bragg — read only under <see cref="HasDistance"/>.</summary>
    public double DistanceToAxisMm { get; init; } = Library.DistanceToAxisMm ?? DiffractometerOptionSeeds.IncidentSollerDistanceMm;
}
