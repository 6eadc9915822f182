/*
 * Models a detector whose pixels lie on a cylindrical arc of the given radius across an angular
 * range, and derives the arc length and pixel grid from its dimensions.
 */
using System;

namespace Pelrenia.Diffractometer;
using Math = System.Math;

public sealed record CurvedAreaDetector : DetectorBase
{
    public double RadiusMm { get; init; } = 150.0;
    public double HeightMm { get; init; } = 100.0;

    public double PixelArcMm { get; init; } = 0.1;
    public double PixelHeightMm { get; init; } = 0.1;

    public double AngularStartDeg { get; init; } = -45.0;
    public double AngularEndDeg { get; init; } = 135.0;

    public DiffractionPlane ArcPlane { get; init; }

    public double SensorThicknessMm { get; init; } = 0.45;
    public double SensorMuPerMm { get; init; }

    /// <summary>
    /// With the defaults, 150 mm × 180° × π/180 gives about 471.24 mm.
    /// </summary>
    public double ArcLengthMm => RadiusMm * (AngularEndDeg - AngularStartDeg) * Math.PI / 180.0;

    public int RowCount => FlatAreaDetector.PixelCount(HeightMm, PixelHeightMm);
    /// <summary>
    /// Uses the flat detector's counting rule, so 471.24 mm / 0.1 mm gives 4712 columns.
    /// </summary>
    public int ColumnCount => FlatAreaDetector.PixelCount(ArcLengthMm, PixelArcMm);
}
