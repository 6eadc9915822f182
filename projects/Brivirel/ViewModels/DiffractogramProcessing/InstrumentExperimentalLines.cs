using System.Collections.Generic;
using global::Pelrenia.SearchMatch.Contracts;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Monta as linhas <c>EXPERIMENTAL</c> do modelo de busca/identificação
/// a partir da configuração do instrumento ativo.</summary>
internal static class InstrumentExperimentalLines
{
    /// <summary>
    /// Converts the local snapshot to the search/match library's own snapshot type and delegates
    /// line building to it; this class only bridges the two type systems.
    /// </summary>
    public static List<string> Build(InstrumentSnapshot s, string profileLine, string backgroundLine, double floor)
        => global::Pelrenia.SearchMatch.InstrumentExperimentalLines.Build(Convert(s), profileLine, backgroundLine, floor);

    /// <summary>
    /// Positional constructor call: the argument order must track the library record's parameter
    /// order, so a reordered field there compiles silently if types coincide.
    /// </summary>
    internal static global::Pelrenia.SearchMatch.InstrumentSnapshot Convert(InstrumentSnapshot s)
        => new(
            s.Lambda1, s.Lambda2, s.Tau, s.IsMonochromatic, s.MonochromatorTwoTheta,
            s.MonochromatorLabel, s.VariableIncidentSlit, Map(s.Geometry), s.IncidentAngle,
            Map(s.Sample), s.CapillaryRadius, s.FilmThickness, s.Synchrotron);

    // Explícitos: um valor novo do UI lança exceção aqui, em vez de casar
    // silenciosamente no padrão errado. Decisão local: este mapeamento não vive no DTO porque
    // Pelrenia é implementação deste ViewModel, não contrato de Models.
    internal static DiffractionGeometry? Map(DiffractionGeometryType? geometry) =>
        geometry switch
        {
            null => null,
            DiffractionGeometryType.BraggBrentano => DiffractionGeometry.BraggBrentano,
            DiffractionGeometryType.Gixd => DiffractionGeometry.Gixd,
            DiffractionGeometryType.Transmission => DiffractionGeometry.Transmission,
            _ => throw new System.ArgumentOutOfRangeException(nameof(geometry), geometry, "Geometria sem mapeamento."),
        };

    /// <summary>
    /// Same explicit mapping as for geometry: null passes through as null, and an enum value added
    /// without a case throws instead of mapping to a wrong sample.
    /// </summary>
    internal static DiffractionSample? Map(DiffractionSampleType? sample) =>
        sample switch
        {
            null => null,
            DiffractionSampleType.FlatSpecimen => DiffractionSample.FlatSpecimen,
            DiffractionSampleType.Capillary => DiffractionSample.Capillary,
            DiffractionSampleType.ThinFilm => DiffractionSample.ThinFilm,
            _ => throw new System.ArgumentOutOfRangeException(nameof(sample), sample, "Amostra sem mapeamento."),
        };
}
