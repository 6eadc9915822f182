/*
 * Models a flat pixel-array detector from its distance, active area, pixel size, reference
 * offsets, rotations, arm position, sensor absorption and module layout. Its row and column counts
 * come from PixelCount, which the curved detector also uses.
 */
using System;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

public sealed record FlatAreaDetector : DetectorBase
{
    public double DistanceMm { get; init; } = 150.0;

    public double ActiveWidthMm { get; init; } = 100.0;
    public double ActiveHeightMm { get; init; } = 100.0;

    public double PixelWidthMm { get; init; } = 0.1;
    public double PixelHeightMm { get; init; } = 0.1;

    public double? Poni1Mm { get; init; }
    public double? Poni2Mm { get; init; }

    public double Rot1Deg { get; init; }
    public double Rot2Deg { get; init; }
    public double Rot3Deg { get; init; }

    public double ArmTwoThetaDeg { get; init; }
    public DiffractionPlane ArmPlane { get; init; }

    public double SensorThicknessMm { get; init; } = 0.45;
    public double SensorMuPerMm { get; init; }

    public int? ModuleColumns { get; init; }
    public int GapColumns { get; init; }
    public int? ModuleRows { get; init; }
    public int GapRows { get; init; }

    /// <summary>
    /// An unset offset falls back to the middle of the active area, so a 100 mm height gives 50 mm.
    /// </summary>
    public double EffectivePoni1Mm => Poni1Mm ?? ActiveHeightMm / 2.0;
    public double EffectivePoni2Mm => Poni2Mm ?? ActiveWidthMm / 2.0;

    public int RowCount => PixelCount(ActiveHeightMm, PixelHeightMm);
    public int ColumnCount => PixelCount(ActiveWidthMm, PixelWidthMm);

    internal static int PixelCount(double lengthMm, double pixelMm)
    {
        // A non-positive, NaN or infinite ratio yields 0 pixels instead of an exception or a
        // garbage cast.
        if (!(lengthMm > 0.0 && pixelMm > 0.0) || double.IsFinite(lengthMm / pixelMm) is false)
            return 0;
        // The 1e-9 slack lets a ratio that falls just short of a whole number through rounding,
        // such as 999.9999999999, floor to 1000. The clamp keeps huge ratios within int range.
        return (int)Math.Min(int.MaxValue, Math.Floor(lengthMm / pixelMm + 1e-9));
    }
}
