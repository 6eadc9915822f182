using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using BaseLibrary.Numbers;
using Brivirel.ViewModels.Base;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Basic;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// User-entered size distribution: a name in the size distributions list and diameter statistics keyed in the keyboard.
/// </summary>
public sealed partial class SizeManualCurveViewModel: ViewModelBase
{
  /// <summary>
  /// Options of the distribution shape.
  /// </summary>
  public static IReadOnlyList<string> TypeOptions { get; } =
  [
    "Lognormal",
    "Gamma",
  ];

  /// <summary>
  /// Options of the unit the mean and standard deviation are given in.
  /// </summary>
  public static IReadOnlyList<SizeManualChoice> UnitOptions { get; } =
  [
    new SizeManualChoice("A", "Å"),
    new SizeManualChoice("nm", "nm"),
  ];

  /// <summary>
  /// Options of the weighting behind the statistics.
  /// </summary>
  public static IReadOnlyList<string> WeightingOptions { get; } =
  [
    "Number",
    "Area",
    "Volume",
  ];

  /// <summary>
  /// Options of the weighted quantity the mean and standard deviation are given against.
  /// </summary>
  public static IReadOnlyList<SizeManualChoice> GivenAsOptions { get; } =
  [
    new SizeManualChoice("Diameter", "Diameter D"),
    new SizeManualChoice("CubeRootVolume", "Cube root of volume V^(1/3)"),
    new SizeManualChoice("EquivalentSphereDiameter", "Equivalent sphere diameter"),
  ];

  /// <summary>
  /// Pushes one signal per user edit; Validate runs before each push so subscribers can read
  /// IsValid right away.
  /// </summary>
  readonly Subject<Unit> edited = new();

  /// <summary>
  /// Initialises the view model.
  /// </summary>
  public SizeManualCurveViewModel()
  {
    // Skip(1) drops the value WhenAnyValue emits on subscription, so building the view model never
    // counts as an edit.
    this
      .WhenAnyValue(
        x => x.Label,
        x => x.Type,
        x => x.Mean,
        x => x.Sd)
      .Skip(1)
      .Subscribe(_ => OnEdited());

    // Split from the first subscription only to keep each WhenAnyValue overload small; both feed
    // the same OnEdited.
    this
      .WhenAnyValue(
        x => x.UnitChoice,
        x => x.Weighting,
        x => x.GivenAsChoice)
      .Skip(1)
      .Subscribe(_ => OnEdited());

    // Sets Error for the defaults before any edit, since the subscriptions above skip their first
    // value.
    Validate();
  }

  /// <summary>
  /// Fires whenever a statistic, its type, names or keys change.
  /// </summary>
  internal IObservable<Unit> Edited => edited;

  /// <summary>
  /// The name shown in the size distributions list.
  /// </summary>
  [Reactive]
  public partial string Label { get; set; } = string.Empty;

  /// <summary>
  /// The distribution shape; one of <see cref="TypeOptions"/>.
  /// </summary>
  [Reactive]
  public partial string Type { get; set; } = "Lognormal";

  /// <summary>
  /// The mean size.
  /// </summary>
  [Reactive]
  public partial double Mean { get; set; } = 100;

  /// <summary>
  /// The standard deviation of the size.
  /// </summary>
  [Reactive]
  public partial double Sd { get; set; } = 30;

  /// <summary>
  /// The unit the mean and standard deviation are given in.
  /// </summary>
  [Reactive]
  public partial SizeManualChoice UnitChoice { get; set; } = UnitOptions[0];

  /// <summary>
  /// The unit key: <c>A</c> or <c>nm</c>.
  /// </summary>
  public string SizeUnit => UnitChoice.Value;

  /// <summary>
  /// The weighting behind the statistics; one of <see cref="WeightingOptions"/>.
  /// </summary>
  [Reactive]
  public partial string Weighting { get; set; } = "Number";

  /// <summary>
  /// The weighted quantity the mean and standard deviation are given against.
  /// </summary>
  [Reactive]
  public partial SizeManualChoice GivenAsChoice { get; set; } = GivenAsOptions[0];

  /// <summary>
  /// The key of the given-as quantity.
  /// </summary>
  public string GivenAs => GivenAsChoice.Value;

  /// <summary>
  /// Why the distribution cannot be used, when it cannot; null when it can.
  /// </summary>
  [Reactive]
  public partial string? Error { get; private set; }

  /// <summary>
  /// Whether the distribution is usable.
  /// </summary>
  public bool IsValid => Error == null;

  /// <summary>
  /// Rebuilds a view model from saved state; unknown or differently cased keys fall back to the
  /// first option instead of failing.
  /// </summary>
  internal static SizeManualCurveViewModel FromState(SizeOverlayManualCurve state)
  {
    // Edits made by this initializer and the lines below also run OnEdited, but no one can
    // subscribe to Edited yet.
    var vm = new SizeManualCurveViewModel
    {
      Label = state.Label ?? string.Empty,
      Type = Pick(TypeOptions, state.Type, "Lognormal"),
      Mean = state.Mean,
      Sd = state.Sd,
    };

    // Only "nm" or "nanometer", trimmed and in any case, select nanometres; anything else, null
    // included, reads as Angstrom.
    var unit = state.Unit?.Trim().ToLowerInvariant() is "nm" or "nanometer";
    vm.UnitChoice = unit ? UnitOptions[1] : UnitOptions[0];

    vm.Weighting = Pick(WeightingOptions, state.Weighting, "Number");

    vm.GivenAsChoice = GivenAsOptions.FirstOrDefault(o =>
      string.Equals(o.Value, state.GivenAs?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? GivenAsOptions[0];

    return vm;
  }

  /// <summary>
  /// An empty label gets a one-based default, so index 0 becomes "Manual 1"; with no index the
  /// label stays null.
  /// </summary>
  internal SizeOverlayManualCurve ToState(int? index) => new(
    Label: !string.IsNullOrWhiteSpace(Label) ? Label.Trim() : index is { } i ? $"Manual {i + 1}" : null,
    Type: Type,
    Mean: Mean,
    Sd: Sd,
    Unit: SizeUnit,
    Weighting: Weighting,
    GivenAs: GivenAs);

  void OnEdited()
  {
    Validate();
    edited.OnNext(Unit.Default);
  }

  void Validate()
  {
    // NaN and infinities fail as well as zero and negatives; the mean is checked first, so only
    // one message shows at a time.
    Error = !double.IsFinite(Mean) || Mean <= 0
      ? "The mean is not valid. A size distribution needs a positive mean size. Enter a mean above 0."
      : !double.IsFinite(Sd) || Sd <= 0
        ? "The standard deviation is not valid. A size distribution needs a positive spread. Enter a standard deviation above 0."
        : null;
    // IsValid is computed from Error, so it needs its own change notice for bindings.
    this.RaisePropertyChanged(nameof(IsValid));
  }

  static string Pick(IReadOnlyList<string> options, string? value, string fallback) =>
    options.FirstOrDefault(o => string.Equals(o, value?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? fallback;
}
