namespace Pelrenia.Diffractometer;

/// <summary>
///     A flat plate specimen in transmission: angles, path lengths and absorption.
/// </summary>
public sealed record PlateTransmission
{
    /// <summary><c>φ₁</c>, incidence angle from the normal, degrees.</summary>
    public double IncidenceFromNormalDeg { get; init; }

    /// <summary><c>φ₂</c>, exit angle from the normal, degrees.</summary>
    public double ExitFromNormalDeg { get; init; }

    /// <summary><c>t₁</c>.</summary>
    public double IncidentPathMm { get; init; }

    /// <summary><c>t₂</c>.</summary>
    public double DiffractedPathMm { get; init; }

    /// <summary><c>μT</c>. <c>null</c> when either coefficient or thickness is unknown.</summary>
    public double? MuT { get; init; }

    /// <summary>Optimal <c>μT</c>.</summary>
    public double OptimalMuT { get; init; }

    /// <summary>Optimal thickness, mm.</summary>
    public double? OptimalThicknessMm { get; init; }

    /// <summary>Deviation relative to the optimum.</summary>
    public double? RelativeToOptimum { get; init; }

    /// <summary>Fraction of the direct beam transmitted.</summary>
    public double? DirectBeamTransmission { get; init; }
}
