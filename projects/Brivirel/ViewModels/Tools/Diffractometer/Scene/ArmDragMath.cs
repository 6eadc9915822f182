namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>
/// The angular result of dragging an arm, before any of it is written.
/// </summary>
/// <remarks>
/// <para>
/// Theta-2Theta moves both arms together and gives <c>2theta = 2 * elevation</c>.
/// </para>
/// <para>
/// Fixed-omega keeps the incident arm put: <c>2theta = omega + detector arm
/// elevation</c>. Dragging the incident arm sets omega to its elevation, kept
/// below the two-theta.
/// </para>
/// </remarks>
public static class ArmDragMath
{
    /// <summary>
    /// One angular step, and the precision a typed angle is held to.
    /// </summary>
    public const double StepDeg = 0.01;

    /// <summary>
    /// The steepest omega a fixed-omega export accepts.
    /// </summary>
    internal const double MaxOmegaDeg = 90;

    /// <summary>
    /// Two decimals matches StepDeg = 0.01; change both together or snapped angles stop landing on
    /// steps.
    /// </summary>
    private const int StepDecimals = 2;

    /// <summary>
    /// The elevation of a point on the detector side, seen from the sample.
    /// </summary>
    /// <remarks>
    /// The detector sits at <c>2theta = elevation</c>. NaN at the origin, which has
    /// no direction, or for a point that is not finite.
    /// </remarks>
    public static double DetectorElevationDeg(ScenePoint pointMm)
        => Elevation(pointMm.X, pointMm.Y);

    /// <summary>
    /// The elevation of a point on the source side, seen from the sample.
    /// </summary>
    /// <remarks>
    /// The source sits at <c>omega = elevation</c>. Its geometry is the horizontal
    /// mirror of the detector's, hence the flipped abscissa.
    /// </remarks>
    public static double SourceElevationDeg(ScenePoint pointMm)
        => Elevation(-pointMm.X, pointMm.Y);

    /// <summary>
    /// The two-theta a drag through the arm gives once both arms carry it:
    /// <c>2theta = 2 * elevation</c>, snapped and clamped to the range.
    /// </summary>
    internal static double? SymmetricTwoTheta(double elevationDeg, double startDeg, double endDeg)
    {
        if (!IsArmElevation(elevationDeg))
            return null;

        // E.g. an elevation of 22.345 gives 44.69, then is clamped to the scan range; null when
        // the range has no room.
        return Limit(2 * elevationDeg, startDeg, endDeg);
    }

    /// <summary>
    /// The two-theta a fixed-omega drag gives while the incident arm stays put:
    /// <c>2theta = omega + detector arm elevation</c>.
    /// </summary>
    internal static double? FixedOmegaTwoTheta(double elevationDeg, double omegaDeg, double startDeg, double endDeg)
    {
        // A non-finite omega would spread NaN into the two-theta, so it is refused here rather
        // than clamped.
        if (!IsArmElevation(elevationDeg) || !double.IsFinite(omegaDeg))
            return null;

        // E.g. omega 10 and a detector elevation of 35.004 give 45.004, which snaps to 45.00.
        return Limit(omegaDeg + elevationDeg, startDeg, endDeg);
    }

    /// <summary>
    /// The omega a fixed-omega drag of the incident arm gives, between one step and
    /// <paramref name="ceilingDeg"/>.
    /// </summary>
    internal static double? FixedOmega(double elevationDeg, double ceilingDeg)
    {
        if (!IsArmElevation(elevationDeg))
            return null;

        // The floor is one step, never zero, so omega stays strictly positive.
        return Limit(elevationDeg, StepDeg, ceilingDeg);
    }

    /// <summary>Where a fixed-omega drag may carry the incident arm without clamping.</summary>
    internal static double OmegaCeilingDeg(double twoThetaDeg)
        => Math.Min(MaxOmegaDeg, Snap(twoThetaDeg - StepDeg));

    /// <summary>True when the range leaves room to carry an arm across it.</summary>
    internal static bool IsRange(double minimum, double maximum)
        => double.IsFinite(minimum) && double.IsFinite(maximum) && minimum < maximum;

    /// <summary>
    /// Rounds an angle to the drag step.
    /// </summary>
    /// <remarks>
    /// Banker's rounding, as <c>Math.Round</c> rounds ties to even.
    /// </remarks>
    internal static double Snap(double angleDeg)
        => Math.Round(angleDeg, StepDecimals, MidpointRounding.ToEven);

    /// <summary>
    /// Snaps an angle and clamps it to a range.
    /// </summary>
    /// <remarks>
    /// Clamping means the shown angle and the drawn arm can never disagree. Null for an
    /// angle that is not finite or a range with no room.
    /// </remarks>
    internal static double? Limit(double angleDeg, double minimum, double maximum)
    {
        // A range with minimum equal to or above maximum returns null, because Math.Clamp would
        // throw when minimum exceeds maximum.
        if (!double.IsFinite(angleDeg) || !IsRange(minimum, maximum))
            return null;

        // Snapping happens before clamping, so a range end that is off the step grid can still be
        // returned unsnapped.
        return Math.Clamp(Snap(angleDeg), minimum, maximum);
    }

    /// <summary>
    /// Elevations outside 0..180 lie below the horizontal, where no arm can be; Atan2 gives them as
    /// negatives.
    /// </summary>
    private static bool IsArmElevation(double elevationDeg)
        => elevationDeg is >= 0 and <= 180;

    private static double Elevation(double towardsArm, double up)
    {
        if (!double.IsFinite(towardsArm) || !double.IsFinite(up) || (towardsArm == 0 && up == 0))
            return double.NaN;

        // Atan2 takes (y, x); a point straight up gives 90, and one along the arm gives 0.
        return Math.Atan2(up, towardsArm) * 180d / Math.PI;
    }
}
