namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>
/// An arm's own axes in <see cref="DiffractometerScene"/> millimetres: <c>+X</c>
/// lies along the arm from the sample, <c>+Y</c> across it, pointing up when the
/// arm lies flat.
/// </summary>
internal readonly record struct ArmFrame(
    double DirectionX,
    double DirectionY,
    double NormalX,
    double NormalY)
{
    /// <summary>The incident arm at <paramref name="omegaDeg"/> above the horizontal, on the source side.</summary>
    /// <remarks>
    /// The arm runs along <c>(-cos omega, sin omega)</c>, the mirror of the detector arm
    /// across the vertical.
    /// </remarks>
    public static ArmFrame Source(double omegaDeg)
    {
        // Angles are taken in degrees; SinCos gives both values from one call.
        var (sin, cos) = Math.SinCos(omegaDeg * Math.PI / 180d);
        // The normal (sin, cos) is the direction turned clockwise, so at omega 0 the direction is
        // (-1, 0) and the normal still points up, (0, 1).
        return new ArmFrame(DirectionX: -cos, DirectionY: sin, NormalX: sin, NormalY: cos);
    }

    /// <summary>The detector arm at <paramref name="exitAngleDeg"/> above the horizontal.</summary>
    public static ArmFrame Detector(double exitAngleDeg)
    {
        var (sin, cos) = Math.SinCos(exitAngleDeg * Math.PI / 180d);
        // The normal (-sin, cos) is the direction turned anticlockwise; at 0 it is (0, 1), the
        // same up as the source arm.
        return new ArmFrame(DirectionX: cos, DirectionY: sin, NormalX: -sin, NormalY: cos);
    }

    /// <summary>A point <paramref name="distanceMm"/> along the arm, <paramref name="transverseMm"/> over.</summary>
    public ScenePoint At(double distanceMm, double transverseMm = 0d)
        => new(
            distanceMm * DirectionX + transverseMm * NormalX,
            distanceMm * DirectionY + transverseMm * NormalY);

    /// <summary>How far along the arm <paramref name="point"/> stands, from the sample.</summary>
    public double Along(ScenePoint point)
        => point.X * DirectionX + point.Y * DirectionY;

    /// <summary>How far across the arm <paramref name="point"/> swings.</summary>
    public double Across(ScenePoint point)
        => point.X * NormalX + point.Y * NormalY;
}
