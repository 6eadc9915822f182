using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Beam mask (incident array) parameters: on/off, a single limiting dimension — no crossed pair (ADR-005) —
/// plus the distance from the diffraction axis.
/// </summary>
public sealed record MaskOptions
{
    // Library default as knowledgebase — Pelrenia holds the records.
    private static readonly global::Pelrenia.Diffractometer.BeamMask Library = new();

    /// <summary>
    /// Off by default, while the width and distance still carry the library values ready for when
    /// it is switched on.
    /// </summary>
    public bool IsOn { get; init; }
    /// <summary>Axial (Soller-direction) width.</summary>
    public double AxialWidthMm { get; init; } = Library.AxialWidthMm;
    /// <summary>
    /// Taken from the library default rather than zero, so an untouched record matches the
    /// library's beam mask placement.
    /// </summary>
    public double DistanceToAxisMm { get; init; } = Library.DistanceToAxisMm;
}
