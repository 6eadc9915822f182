using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Solid Kβ filter parameters: the filter's K-edge absorbs K-beta while K-alpha passes.
/// </summary>
public sealed record FilterOptions
{
    // Library default as a knowledgebase — Pelrenia holds the records.
    private static readonly global::Pelrenia.Diffractometer.KBetaFilter Library = new();

    /// <summary>
    /// Off by default; material, thickness and both attenuation coefficients start from the
    /// library's filter record.
    /// </summary>
    public bool IsOn { get; init; }
    /// <summary>Material name.</summary>
    public string Material { get; init; } = Library.Material;
    /// <summary>
    /// Attenuation scales with thickness times μ, so ThicknessMm must share the millimetre unit of
    /// the per-mm coefficients.
    /// </summary>
    public double ThicknessMm { get; init; } = Library.ThicknessMm;
    /// <summary>Linear attenuation coefficient μ of the selected material at Cu Kα (mm⁻¹).</summary>
    public double MuKAlphaPerMm { get; init; } = Library.MuKAlphaPerMm;
    /// <summary>Linear attenuation coefficient μ at Cu Kβ (mm⁻¹).</summary>
    public double MuKBetaPerMm { get; init; } = Library.MuKBetaPerMm;
    /// <summary>Distância do filtro Kβ ao eixo de difração de Bragg — read only under <see cref="HasDistance"/>.</summary>
    public bool HasDistance { get; init; } = false;
    /// <summary>
    /// Holds the library value even while HasDistance is false, so turning the distance on starts
    /// from that default.
    /// </summary>
    public double DistanceToAxisMm { get; init; } = Library.DistanceToAxisMm ?? DiffractometerOptionSeeds.FilterDistanceMm;
}
