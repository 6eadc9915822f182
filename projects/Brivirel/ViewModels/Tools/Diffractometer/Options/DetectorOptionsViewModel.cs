/*
 * Holds the detector settings as reactive properties, and converts them to and from a
 * DetectorOptions snapshot. Apply loads a snapshot through the base class's ApplyCore, and ToState
 * builds a new one from the current values. IsLinear is not stored in the snapshot: a subscription
 * on Kind recomputes it after every change. AffectsSetup keeps IsLinear changes out of whatever
 * the base class counts as setup changes.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;
using System.Reactive.Linq;
namespace Brivirel.ViewModels.Tools.Diffractometer.Options;
public sealed partial class DetectorOptionsViewModel : OptionsGroupViewModelBase
{
public DetectorOptionsViewModel()
{
// The field list comes from the shared catalog, filtered to the detector scope.
Fields = DiffractometerFieldCatalog.Create(
DiffractometerFieldScope.Detector);
// Defaults are loaded before the subscription exists. WhenAnyValue emits the current Kind as soon
// as it is subscribed, so IsLinear still matches those defaults.
Apply(new DetectorOptions());
this.WhenAnyValue(x => x.Kind).Subscribe(_ =>
{
IsLinear = Kind == DetectorKind.Linear;
});
}
public IReadOnlyList<DetectorKind> Kinds
=> DiffractometerOptionLists.DetectorKinds;
public IReadOnlyList<LinearDetectorScanMode> ScanModes
=> DiffractometerOptionLists.LinearScanModes;
[Reactive]
public partial DetectorKind Kind { get; set; }
[Reactive]
public partial bool IsLinear { get; private set; }
[Reactive]
public partial double ActiveLengthMm { get; set; }
[Reactive]
public partial bool ByChannelPitch { get; set; }
[Reactive]
public partial int ChannelCount { get; set; }
[Reactive]
public partial double ChannelPitchMm { get; set; }
[Reactive]
public partial bool IsCurved { get; set; }
[Reactive]
public partial double SensorThicknessMm { get; set; }
[Reactive]
public partial double SensorMuPerMm { get; set; }
[Reactive]
public partial bool HasUsedWindow { get; set; }
[Reactive]
public partial double UsedWindowMm { get; set; }
[Reactive]
public partial double MaskedInnerAngleDeg { get; set; }
[Reactive]
public partial double AxialHeightMm { get; set; }
[Reactive]
public partial LinearDetectorScanMode ScanMode { get; set; }
/// <summary>
/// Copies every stored property except IsLinear, which a reader can rebuild from Kind.
/// </summary>
public DetectorOptions ToState()
=> new()
{
Kind = Kind,
ActiveLengthMm = ActiveLengthMm,
ByChannelPitch = ByChannelPitch,
ChannelCount = ChannelCount,
ChannelPitchMm = ChannelPitchMm,
IsCurved = IsCurved,
SensorThicknessMm = SensorThicknessMm,
SensorMuPerMm = SensorMuPerMm,
HasUsedWindow = HasUsedWindow,
UsedWindowMm = UsedWindowMm,
MaskedInnerAngleDeg = MaskedInnerAngleDeg,
AxialHeightMm = AxialHeightMm,
ScanMode = ScanMode
};
public void Apply(DetectorOptions options)
{
ArgumentNullException.ThrowIfNull(options);
// All assignments are passed to the base class as a single delegate. Setting Kind here also fires
// the Kind subscription, so IsLinear follows the applied snapshot.
ApplyCore(() =>
{
Kind = options.Kind;
ActiveLengthMm = options.ActiveLengthMm;
ByChannelPitch = options.ByChannelPitch;
ChannelCount = options.ChannelCount;
ChannelPitchMm = options.ChannelPitchMm;
IsCurved = options.IsCurved;
SensorThicknessMm = options.SensorThicknessMm;
SensorMuPerMm = options.SensorMuPerMm;
HasUsedWindow = options.HasUsedWindow;
UsedWindowMm = options.UsedWindowMm;
MaskedInnerAngleDeg = options.MaskedInnerAngleDeg;
AxialHeightMm = options.AxialHeightMm;
ScanMode = options.ScanMode;
});
}
// IsLinear is a view convenience derived from Kind (which is
// already part of the snapshot); letting it come and go with
// every kind change would dirty a freshly saved layout.
protected override bool AffectsSetup(string propertyName)
=> propertyName != nameof(IsLinear);
}
