namespace Brivirel.ViewModels.Tools.CrystalDefects;

using global::Pelrenia.Objects.Crystallography.Defects;

/// <summary>
/// An immutable snapshot of the crystal defects tool's "Edit defect" group: the defect kind
/// and the values of its kind-specific fields.
/// </summary>
public sealed record CrystalDefectsEntryState
{
    /// <summary>
    /// Gets the defect kind, or <see langword="null"/> when none is selected.
    /// </summary>
    public DefectKind? Kind { get; init; }

    /// <summary>
    /// Gets the radius ratio, or <see langword="null"/> when not set.
    /// </summary>
    public double? RadiusRatio { get; init; }

    /// <summary>
    /// Gets the substitutional atom's element symbol.
    /// </summary>
    public string SubstitutionalElement { get; init; }

    /// <summary>
    /// Gets the interstitial atom's element symbol.
    /// </summary>
    public string InterstitialElement { get; init; }

    /// <summary>
    /// Gets the name of the void kind.
    /// </summary>
    public string VoidKind { get; init; }

    /// <summary>
    /// Gets the core radius factor, or <see langword="null"/> when not set.
    /// </summary>
    public double? CoreRadiusFactor { get; init; }

    /// <summary>
    /// Gets the selected site position.
    /// </summary>
    public double[] SitePosition { get; init; }

    /// <summary>
    /// Gets the selected void site position.
    /// </summary>
    public double[] VoidSitePosition { get; init; }

    /// <summary>
    /// Gets the core position.
    /// </summary>
    public double[] CorePosition { get; init; }
}
