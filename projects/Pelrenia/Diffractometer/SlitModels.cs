/*
 * Models the incident divergence slit as an abstract record holding its distance to the axis. One
 * variant holds a fixed aperture; the other holds a target illuminated length and an aperture cap.
 */
namespace Pelrenia.Diffractometer;

public abstract record DivergenceSlitBase
{
    public double DistanceToAxisMm { get; init; } = 140.0;
}

public sealed record FixedDivergenceSlit : DivergenceSlitBase
{
    public double ApertureDeg { get; init; } = 0.5;
}

public sealed record AutomaticDivergenceSlit : DivergenceSlitBase
{
    public double IlluminatedLengthMm { get; init; } = 10.0;
    public double MaxApertureDeg { get; init; } = 4.0;
    public double ReferenceFixedApertureDeg { get; init; } = 1.0;
}
