namespace Pelrenia.Diffractometer;

/// <summary>
///     A cylindrical capillary specimen in transmission.
/// </summary>
public sealed record CapillaryTransmission
{
    /// <summary><c>μR</c>. <c>null</c> when either coefficient or radius is unknown.</summary>
    public double? MuR { get; init; }

    /// <summary>Optimal <c>μR</c>.</summary>
    public double OptimalMuR { get; init; }

    /// <summary>Deviation relative to the optimum.</summary>
    public double? RelativeToOptimum { get; init; }

    /// <summary>Absorption factor by numerical quadrature.</summary>
    public double? AbsorptionFactorByQuadrature { get; init; }
}
