using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

/// <summary>
/// The presets the library lists before any saved file: the engine's default instrument (Bragg-Brentano,
/// Cu tube, fixed slit, flat sample, point detector), as every option record starts.
/// </summary>
internal static class DiffractometerFactoryPresets
{
    public static IReadOnlyList<SavedDiffractometer> All { get; } =
        [SavedDiffractometer.Of("Generic", "Bragg-Brentano", "default", new DiffractometerOptionsState())];
}
