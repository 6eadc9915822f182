using System.Collections.Immutable;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Selectable lists for the diffractometer options panel.
/// </summary>
public static class DiffractometerOptionLists
{
    /// <summary>Selectable scan geometries.</summary>
    public static IReadOnlyList<GoniometerMode> ReflectionModes { get; } = Enum.GetValues<GoniometerMode>();

    /// <summary>Selectable source kinds.</summary>
    public static IReadOnlyList<SourceKind> SourceKinds { get; } = Enum.GetValues<SourceKind>();

    /// <summary>Selectable detector kinds.</summary>
    public static IReadOnlyList<DetectorKind> DetectorKinds { get; } = Enum.GetValues<DetectorKind>();

    /// <summary>Selectable divergence slit kinds.</summary>
    public static IReadOnlyList<DivergenceSlitKind> DivergenceSlitKinds { get; } = Enum.GetValues<DivergenceSlitKind>();

    /// <summary>Selectable sample attenuation modes.</summary>
    public static IReadOnlyList<SampleAttenuationKind> SampleAttenuationKinds { get; } = Enum.GetValues<SampleAttenuationKind>();

    /// <summary>Selectable flat-sample shapes.</summary>
    public static IReadOnlyList<FlatSampleShape> SampleShapes { get; } = Enum.GetValues<FlatSampleShape>();

    /// <summary>Selectable tube kinds.</summary>
    public static IReadOnlyList<TubeKind> TubeKinds { get; } = Enum.GetValues<TubeKind>();

    /// <summary>Selectable anode materials.</summary>
    public static IReadOnlyList<AnodeMaterial> Anodes { get; } = Enum.GetValues<AnodeMaterial>();

    /// <summary>Selectable focus shapes.</summary>
    public static IReadOnlyList<FocusShape> FocusShapes { get; } = Enum.GetValues<FocusShape>();

    /// <summary>Selectable diffraction planes of the detector crystal.</summary>
    public static IReadOnlyList<DiffractionPlane> DiffractionPlanes { get; } = Enum.GetValues<DiffractionPlane>();

    /// <summary>Selectable modes of a linear detector.</summary>
    public static IReadOnlyList<LinearDetectorScanMode> LinearScanModes { get; } = Enum.GetValues<LinearDetectorScanMode>();

    /// <summary>Selectable monochromator presets.</summary>
    public static IReadOnlyList<Monochromator> MonochromatorPresets { get; } = CuratedMonochromators.List;

    /// <summary>Selectable monochromator crystals (curated names, case-editable).</summary>
    public static IReadOnlyList<string> MonochromatorCrystals { get; } = CuratedMonochromators.List
        .Select(preset => preset.Crystal)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
        .ToImmutableArray();

    /// <summary>Whether a scan geometry is one of the selectable reflection modes.</summary> <param name="mode">Scan geometry.</param>
    public static bool IsReflectionMode(GoniometerMode mode)
    {
        // ReflectionModes holds every defined GoniometerMode, so this is true for any named value
        // and false only for a numeric value with no name, such as one read from stored settings.
        // The options reader uses this check to decide whether a stored geometry is replaced by
        // the default. Narrowing ReflectionModes would narrow both the choices in the panel and
        // the geometries kept on restore.
        return ReflectionModes.Contains(mode);
    }
}
