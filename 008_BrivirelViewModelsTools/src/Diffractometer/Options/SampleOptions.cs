using System.ComponentModel;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Immutable snapshot of a sample's absorption parameters.
/// Read-only: never mutated by simulation, that is, simulation cannot change your sample.
/// </summary>
[ImmutableObject(true)]
public sealed record SampleOptions
{
    /// <summary>
    /// No constructor is declared, so every property starts at its type default (0, false or the
    /// enum's zero value) unless an object initializer or a with-expression sets it.
    /// </summary>
    private static readonly FlatSample Flat = new();

    public FlatSampleShape Shape { get; init; }
    public double LengthMm { get; init; }
    public double AxialWidthMm { get; init; }
    public double DiameterMm { get; init; }
    public bool HasThickness { get; init; }
    public double ThicknessMm { get; init; }
    public SampleAttenuationKind Attenuation { get; init; }
    public double MuPerMm { get; init; }
    public double MassAttenuationCm2PerG { get; init; }
    public double DensityGPerCm3 { get; init; }
    public double HeightDisplacementMm { get; init; }
    public double TiltDeg { get; init; }
    public double HolderCavityDepthMm { get; init; }
    public double PenetrationFraction { get; init; }
}
