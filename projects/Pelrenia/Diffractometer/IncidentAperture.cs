namespace Pelrenia.Diffractometer;

/// <summary>Which angular aperture and which slit axial support act on the incoming ray.</summary>
public readonly record struct IncidentAperture(
    double ApertureDeg,
    double DistanceToAxisMm,
    double DivergenceSlitApertureDeg,
    bool LimitedByAntiScatter);
