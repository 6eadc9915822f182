using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// The persisted state of the diffractometer options.
/// </summary>
public sealed record DiffractometerOptionsState
{
    /// <summary>Initializes a state with its defaults.</summary>
    public DiffractometerOptionsState()
    {
        // Every section is built here so that serializing a new state yields a complete default
        // tree; the options reader overlays stored values on it.
        Goniometer = new GoniometerOptions();
        Source = new SourceOptions();
        IncidentOptics = new IncidentOpticsOptions();
        Sample = new SampleOptions();
        DiffractedOptics = new DiffractedOpticsOptions();
        Detector = new DetectorOptions();
        Scan = new ScanOptions();
        Schematic = new SchematicOptions();
    }

    /// <summary>Goniometer options.</summary>
    public GoniometerOptions Goniometer { get; init; }

    /// <summary>Source options.</summary>
    public SourceOptions Source { get; init; }

    /// <summary>Incident beam optics options.</summary>
    public IncidentOpticsOptions IncidentOptics { get; init; }

    /// <summary>Sample options.</summary>
    public SampleOptions Sample { get; init; }

    /// <summary>Diffracted beam optics options.</summary>
    public DiffractedOpticsOptions DiffractedOptics { get; init; }

    /// <summary>Detector options.</summary>
    public DetectorOptions Detector { get; init; }

    /// <summary>Scan options.</summary>
    public ScanOptions Scan { get; init; }

    /// <summary>Schematic options.</summary>
    public SchematicOptions Schematic { get; init; }
}
