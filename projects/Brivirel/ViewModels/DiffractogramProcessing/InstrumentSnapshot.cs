/*
 * Holds the active instrument's settings as plain values, so later changes to the tool view model
 * do not alter a run already started. InstrumentExperimentalLines.Convert maps it field by field
 * to the Pelrenia snapshot, and Synchrotron is false when omitted.
 */
namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Cópia imutável da configuração instrumental no momento da execução.</summary>
public readonly record struct InstrumentSnapshot(
    double Lambda1,
    double Lambda2,
    double Tau,
    bool IsMonochromatic,
    double? MonochromatorTwoTheta,
    string? MonochromatorLabel,
    bool VariableIncidentSlit,
    DiffractionGeometryType? Geometry,
    double IncidentAngle,
    DiffractionSampleType? Sample,
    double CapillaryRadius,
    double FilmThickness,
    bool Synchrotron = false)
{
    /// <summary>
    /// Reads each current value once. If no monochromator, geometry or sample is selected, the
    /// label, Geometry and Sample come out null instead of throwing.
    /// </summary>
    public static InstrumentSnapshot From(InstrumentalToolViewModel instrument) => new(
        instrument.Lambda1,
        instrument.Lambda2,
        instrument.Tau,
        instrument.IsMonochromatic,
        instrument.GetMonochromatorTwoTheta(),
        instrument.SelectedMonochromator?.Label,
        instrument.VariableIncidentSlit,
        instrument.SelectedGeometry?.Type,
        instrument.IncidentAngle,
        instrument.SelectedSample?.Type,
        instrument.CapillaryRadius,
        instrument.FilmThickness,
        instrument.SynchrotronRadiation);
}
