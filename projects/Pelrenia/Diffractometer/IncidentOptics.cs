/*
 * Describes the incident-beam path as an immutable record. Only the divergence slit is required
 * and defaults to a fixed slit; every other optic defaults to null.
 */
using Pelrenia.Basic;

namespace Pelrenia.Diffractometer;

public sealed record IncidentOptics
{
    /// <summary>
    /// Typed as the abstract base so either the fixed or the automatic slit variant can be
    /// assigned.
    /// </summary>
    public DivergenceSlitBase DivergenceSlit { get; init; } = new FixedDivergenceSlit();
    public IncidentAntiScatterSlit? AntiScatterSlit { get; init; } = null;
    public BeamMask? Mask { get; init; } = null;
    public SollerSlit? Soller { get; init; } = null;
    public KBetaFilter? Filter { get; init; } = null;
    public Monochromator? Monochromator { get; init; } = null;
    public ParallelBeamMirror? Mirror { get; init; } = null;
    public Collimator? Collimator { get; init; } = null;
    public FocusingOptic? Focusing { get; init; } = null;
}
