/*
 * Picks the sample-to-detector distance from the detector kind: a flat area detector's distance, a
 * curved one's radius, or otherwise the goniometer's effective secondary radius.
 */
namespace Pelrenia.Diffractometer;

internal static class DetectionDistance
{
    public static double Of(DiffractometerSetup setup) => setup.Detector switch
    {
        FlatAreaDetector flat => flat.DistanceMm,
        CurvedAreaDetector cyl => cyl.RadiusMm,
        _ => setup.Goniometer.EffectiveSecondaryRadiusMm
    };

    /// <summary>
    /// Flat and curved area detectors both count as area detectors. Any other DetectorBase does
    /// not.
    /// </summary>
    public static bool IsArea(this DetectorBase detector) => detector is FlatAreaDetector or CurvedAreaDetector;
}
