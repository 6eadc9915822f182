using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// An immutable snapshot of the instrument properties the search/match reads: the two wavelengths and tau,
/// the monochromator settings, the incident slit mode, the diffraction geometry, the incident angle, the
/// sample form, the capillary radius, the film thickness and whether the source is a synchrotron.
/// </summary>
public readonly record struct InstrumentSnapshot(
    double Lambda1,
    double Lambda2,
    double Tau,
    bool IsMonochromatic,
    double? MonochromatorTwoTheta,
    string MonochromatorLabel,
    bool VariableIncidentSlit,
    DiffractionGeometry? Geometry,
    double IncidentAngle,
    DiffractionSample? Sample,
    double CapillaryRadius,
    double FilmThickness,
    bool Synchrotron = false);
