
/*
 * Three immutable result records with init-only properties and no logic: a per-pixel result, a
 * per-point result that nests one pixel result, and a frame-wide summary with counts, angle ranges
 * and beam position.
 */
namespace Pelrenia.Diffractometer;

/// <summary>
/// As a record, equality compares every property, so two results differ if any angle or nullable
/// factor differs.
/// </summary>
public sealed record AreaPixelResult
{
    public double TwoThetaDeg { get; init; }
    public double ChiDeg { get; init; }
    public bool IsOnDetector { get; init; }
    public int Row { get; init; }
    public int Column { get; init; }
    public double DistanceMm { get; init; }
    public double ObliquityDeg { get; init; }
    public double PixelWidthDeg { get; init; }
    public double SolidAngleSr { get; init; }
    public double SolidAngleFactor { get; init; }
    /// <summary>
    /// These four nullable values can stay null, which is distinct from zero and means no value was
    /// set.
    /// </summary>
    public double? SensorEfficiency { get; init; }
    public double? SensorObliquityFactor { get; init; }
    public double? ParallaxShiftDeg { get; init; }
    public double? ParallaxWidthDeg { get; init; }
    public double PolarizationFactor { get; init; }
}

public sealed record AreaDetectorPointResult
{
    public double ReferenceChiDeg { get; init; }
    public bool IsOnDetector { get; init; }
    /// <summary>
    /// Marked required, so an object initializer that omits Pixel does not compile.
    /// </summary>
    public required AreaPixelResult Pixel { get; init; }
    public double ChiCoverage { get; init; }
    public double GammaMinDeg { get; init; }
    public double GammaMaxDeg { get; init; }
    public Quantity EquivalentAxialLength { get; init; }
    /// <summary>
    /// Both values below are nullable and may be absent.
    /// </summary>
    public double? DefocusFactor { get; init; }
    public double? FootprintBroadeningDeg { get; init; }
}

public sealed record AreaDetectorFrameResult
{
    public int RowCount { get; init; }
    public int ColumnCount { get; init; }
    public double TwoThetaMinDeg { get; init; }
    public double TwoThetaMaxDeg { get; init; }
    public double ReferenceChiDeg { get; init; }
    public bool CrossesDiffractionPlane { get; init; }
    public double EquatorialMinDeg { get; init; }
    public double EquatorialMaxDeg { get; init; }
    public double EquatorialCoverageDeg { get; init; }
    public bool DirectBeamOnDetector { get; init; }
    /// <summary>
    /// Stored as double rather than int like Row and Column, so it can hold fractional pixel
    /// positions.
    /// </summary>
    public double DirectBeamRowPx { get; init; }
    public double DirectBeamColumnPx { get; init; }
}
