
namespace Pelrenia.Diffractometer;

/// <summary>The angular aperture and axial support the source actually passes while the sample-side support stays the divergence slit.</summary>
public static class EffectiveIncidentAperture
{
    public static IncidentAperture Resolve(double divergenceApertureDeg, double divergenceDistanceMm, IncidentAntiScatterSlit? antiScatter)
    {
        // The anti-scatter slit limits the beam only when it is strictly narrower than the
        // divergence slit. Without its own distance it is placed at the divergence slit's
        // distance. The sample-side aperture stays the divergence slit in both cases.
        if (antiScatter is { } slit && slit.ApertureDeg < divergenceApertureDeg)
            return new IncidentAperture(slit.ApertureDeg, slit.DistanceToAxisMm ?? divergenceDistanceMm, divergenceApertureDeg, LimitedByAntiScatter: true);

        return new IncidentAperture(divergenceApertureDeg, divergenceDistanceMm, divergenceApertureDeg, LimitedByAntiScatter: false);
    }
}
