/*
 * Describes a flat sample as an immutable record with default dimensions. A circular sample takes
 * both its equatorial and axial extent from the diameter, and any other shape takes them from
 * length and axial width. Unset thickness and attenuation values stay null.
 */
namespace Pelrenia.Diffractometer;

public sealed record FlatSample : SampleBase
{
    public FlatSampleShape Shape { get; init; }

    public double LengthMm { get; init; } = 20;

    public double AxialWidthMm { get; init; } = 15;

    public double DiameterMm { get; init; } = 25;

    public double? ThicknessMm { get; init; }

    public double? MuPerMm { get; init; }

    public double? MassAttenuationCm2PerG { get; init; }

    public double? DensityGPerCm3 { get; init; }

    public double HeightDisplacementMm { get; init; }

    public double TiltDeg { get; init; }

    public double HolderCavityDepthMm { get; init; }

    public double EquatorialExtentMm
    {
        get
        {
            switch( Shape )
            {
                // With the defaults, a circular sample reports 25 mm here even though LengthMm is
                // 20.
                case FlatSampleShape.Circular:
                    return DiameterMm;
                // Every non-circular shape, including undefined enum values, falls through to
                // LengthMm.
                default:
                    return LengthMm;
            }
        }
    }

    public double AxialExtentMm
    {
        get
        {
            switch( Shape )
            {
                case FlatSampleShape.Circular:
                    return DiameterMm;
                default:
                    return AxialWidthMm;
            }
        }
    }
}
