/*
 * Holds detector settings as an immutable record. There is no constructor and no property
 * initializer, so each property starts at its type's default (zero, false, or the enum's zero
 * value) until an object initializer or with-expression sets it.
 */
using System.ComponentModel;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Immutable snapshot of the detector settings.
/// Read-only: never mutated by simulation.
/// </summary>
[ImmutableObject(true)]
public sealed record DetectorOptions
{
    private static readonly LinearDetector Linear = new();

    public DetectorKind Kind { get; init; }
    public double ActiveLengthMm { get; init; }
    public bool ByChannelPitch { get; init; }
    public int ChannelCount { get; init; }
    public double ChannelPitchMm { get; init; }
    public bool IsCurved { get; init; }
    public double SensorThicknessMm { get; init; }
    public double SensorMuPerMm { get; init; }
    /// <summary>
    /// Nothing ties UsedWindowMm to this flag, so a width can be held while the flag is false.
    /// </summary>
    public bool HasUsedWindow { get; init; }
    public double UsedWindowMm { get; init; }
    public double MaskedInnerAngleDeg { get; init; }
    public double AxialHeightMm { get; init; }
    public LinearDetectorScanMode ScanMode { get; init; }
}
