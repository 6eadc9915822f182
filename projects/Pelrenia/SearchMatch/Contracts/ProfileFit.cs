/*
 * Declares the options a profile fit is set up with: peak model, shared or per-reflection profile
 * shape, asymmetry model, diffraction geometry, sample type and fit mode. Only the geometry and
 * sample enums carry a converter, so JSON holds them as the snake_case strings named on each
 * member.
 */
using System.Text.Json.Serialization;

namespace Pelrenia.SearchMatch.Contracts;

public enum ProfileFitProfileModel
{
    PseudoVoigt
}

public enum ProfileFitProfileShape
{
    SharedCaglioti,
    PerReflection
}

public enum ProfileFitAsymmetryModel
{
    None,
    Split,
    Circle
}

[JsonConverter(typeof(JsonStringEnumConverter<DiffractionGeometry>))]
public enum DiffractionGeometry
{
    [JsonStringEnumMemberName("bragg_brentano")]
    BraggBrentano,
    [JsonStringEnumMemberName("gixd")]
    Gixd,
    [JsonStringEnumMemberName("transmission")]
    Transmission
}

[JsonConverter(typeof(JsonStringEnumConverter<DiffractionSample>))]
public enum DiffractionSample
{
    [JsonStringEnumMemberName("flat_specimen")]
    FlatSpecimen,
    [JsonStringEnumMemberName("capillary")]
    Capillary,
    [JsonStringEnumMemberName("thin_film")]
    ThinFilm
}

public enum ProfileFitMode
{
    AutoRefinement,
    CustomScript
}
