using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using Pelrenia.SearchMatch;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator.Acquisition;

/// <summary>
/// Everything the acquisition animation needs, built on a worker thread and handed to the
/// render on the UI thread. Immutable: a rebuild replaces it wholesale.
/// </summary>
public sealed record AcquisitionSequence(
    IReadOnlyList<AcquisitionFrame> Frames,
    double[] BuiltIntensity,
    IReadOnlyList<SimulatedReflection> Cones,
    IReadOnlyList<SimulatedReflection> ReflectionsInRange,
    string ConesNote,
    string IntensityNote,
    string KAlpha2Note,
    string ScaleNote,
    string UnsupportedNote,
    IReadOnlyList<string> Errors,
    SceneBounds BoundsMm,
    int PointsPerFrame,
    string RangeNote = null)
{
    /// <summary>
    /// No frames or cones and zero points per frame; only the intensity, scale and unsupported
    /// notes and errors survive, and the bounds are the default value.
    /// </summary>
    internal static AcquisitionSequence Empty(double[] built, string scaleNote, string unsupported, IReadOnlyList<string> errors) => new([], built, [], [], null, null, null, scaleNote, unsupported, errors, default, 0);
}
