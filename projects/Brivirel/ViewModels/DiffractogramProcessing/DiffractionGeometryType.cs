namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>Geometry of the diffraction measurement.</summary>
public enum DiffractionGeometryType
{
    /// <summary>Bragg–Brentano reflection geometry (default).</summary>
    BraggBrentano = 0,

    /// <summary>Grazing-incidence diffraction.</summary>
    Gixd = 1,

    /// <summary>Transmission geometry.</summary>
    Transmission = 2,
}

/// <summary>Sample holder classification — the holder the specimen sits on
/// (flat plate, capillary, thin film).</summary>
public enum DiffractionSampleType
{
    /// <summary>Flat, planar specimen on a standard plate (default).</summary>
    FlatSpecimen = 0,

    /// <summary>Specimen in a glass capillary.</summary>
    Capillary = 1,

    /// <summary>Thin-film deposition on a substrate.</summary>
    ThinFilm = 2,
}
