using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>Immutable finished point: the setup and its result.</summary>
public sealed record PointSnapshot(DiffractometerSetup Setup, DiffractometerPointResult Point);

/// <summary>
/// Immutable finished-scan products: the setup, the scan result, its export and the optional detector front data.
/// </summary>
public sealed record ScanSnapshot(
    DiffractometerSetup Setup,
    DiffractometerScanResult Scan,
    FpaExport Fpa,
    DetectorFrontData? Front = null);
