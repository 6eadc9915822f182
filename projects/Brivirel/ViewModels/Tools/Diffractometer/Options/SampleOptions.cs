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
    /// No constructor is declared, so every property starts at the library's flat-sample default
    /// (or its seed where that default is not given) unless an object initializer or a
    /// with-expression sets it.
    /// </summary>
    private static readonly FlatSample Flat = new();

    public FlatSampleShape Shape { get; init; } = Flat.Shape;
    public double LengthMm { get; init; } = Flat.LengthMm;
    public double AxialWidthMm { get; init; } = Flat.AxialWidthMm;
    public double DiameterMm { get; init; } = Flat.DiameterMm;
    public bool HasThickness { get; init; } = Flat.ThicknessMm is not null;
    public double ThicknessMm { get; init; } = Flat.ThicknessMm ?? DiffractometerOptionSeeds.SampleThicknessMm;
    public SampleAttenuationKind Attenuation { get; init; } = Flat.MuPerMm is not null ? SampleAttenuationKind.Linear
        : Flat.MassAttenuationCm2PerG is not null ? SampleAttenuationKind.MassAndDensity : SampleAttenuationKind.None;
    public double MuPerMm { get; init; } = Flat.MuPerMm ?? DiffractometerOptionSeeds.SampleMuPerMm;
    public double MassAttenuationCm2PerG { get; init; } = Flat.MassAttenuationCm2PerG ?? DiffractometerOptionSeeds.SampleMassAttenuationCm2PerG;
    public double DensityGPerCm3 { get; init; } = Flat.DensityGPerCm3 ?? DiffractometerOptionSeeds.SampleDensityGPerCm3;
    public double HeightDisplacementMm { get; init; } = Flat.HeightDisplacementMm;
    public double TiltDeg { get; init; } = Flat.TiltDeg;
    public double HolderCavityDepthMm { get; init; } = Flat.HolderCavityDepthMm;
    public double PenetrationFraction { get; init; } = new DiffractometerSetup().PenetrationFraction;
}
