/*
 * Holds one complete instrument configuration as an immutable record. Every part defaults to a
 * concrete instance, so a bare new setup is fully populated.
 */
namespace Pelrenia.Diffractometer;

public sealed record DiffractometerSetup {
    public Goniometer Goniometer { get; init; } = new();
    public SourceBase Source { get; init; } = new TubeSource();
    public IncidentOptics IncidentOptics { get; init; } = new();
    public SampleBase Sample { get; init; } = new FlatSample();
    public DiffractedOptics DiffractedOptics { get; init; } = new();
    public DetectorBase Detector { get; init; } = new PointDetector();
    public ScanRange Scan { get; init; } = new();

    /// <summary>
    /// Defaults to 0.99; no range is enforced here.
    /// </summary>
    public double PenetrationFraction { get; init; } = 0.99;
}
