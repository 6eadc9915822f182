/*
 * Presents the diffracted-beam optics settings as an editable form. The anti-scatter slit, filter,
 * receiving slit and analyzer values are reactive properties here, while the Soller and
 * monochromator parts live in child view models. ToState reads all of them into one
 * DiffractedOpticsOptions, and Apply writes such an object back, passing the Soller and
 * monochromator parts on to the children. Field errors, field lookups and change notifications
 * also go to the base group and both children, so callers can treat the three as one group.
 */
using Brivirel.ViewModels.Base.Forms;
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;
using System.Reactive;
using System.Reactive.Linq;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

public sealed partial class DiffractedOpticsOptionsViewModel : OptionsGroupViewModelBase
{
    /// <summary>
    /// Starts from a freshly constructed DiffractedOpticsOptions, so the first form values are
    /// whatever that type's initializers give; the calculator is only passed on to the Soller
    /// child.
    /// </summary>
    public DiffractedOpticsOptionsViewModel(IDiffractometerCalculator calculator)
    {
        DiffractedOpticsOptions defaults = new();
        Fields = DiffractometerFieldCatalog.Create(DiffractometerFieldScope.DiffractedOptics);
        Soller = new SollerOptionsViewModel(calculator, defaults.Soller, true);
        Monochromator = new MonochromatorOptionsViewModel(defaults.Monochromator, true);
        // Must run after Soller and Monochromator are assigned, because Apply calls into both
        // children and would otherwise dereference null properties.
        Apply(defaults);
    }

    public SollerOptionsViewModel Soller { get; }
    public MonochromatorOptionsViewModel Monochromator { get; }

    /// <summary>
    /// The same issue list is handed unchanged to the base group and to both children.
    /// </summary>
    internal override void SetFieldErrors(IReadOnlyList<GroupIssue> issues)
    {
        base.SetFieldErrors(issues);
        Soller.SetFieldErrors(issues);
        Monochromator.SetFieldErrors(issues);
    }

    /// <summary>
    /// True when the base group or either child reports the field; the checks stop at the first one
    /// that does.
    /// </summary>
    internal override bool ShowsOnAField(string field)
        => base.ShowsOnAField(field)
        || Soller.ShowsOnAField(field)
        || Monochromator.ShowsOnAField(field);

    [Reactive]
    public partial bool AntiScatterSlitIsOn { get; set; }

    [Reactive]
    public partial double AntiScatterSlitWidthMm { get; set; }

    [Reactive]
    public partial double AntiScatterSlitDistanceToAxisMm { get; set; }

    [Reactive]
    public partial bool FilterIsOn { get; set; }

    [Reactive]
    public partial string FilterMaterial { get; set; } = string.Empty;

    [Reactive]
    public partial double FilterThicknessMm { get; set; }

    [Reactive]
    public partial double FilterMuKAlphaPerMm { get; set; }

    [Reactive]
    public partial double FilterMuKBetaPerMm { get; set; }

    [Reactive]
    public partial bool FilterHasDistance { get; set; }

    [Reactive]
    public partial double FilterDistanceToAxisMm { get; set; }

    [Reactive]
    public partial bool ReceivingSlitIsOn { get; set; }

    [Reactive]
    public partial double ReceivingSlitWidthMm { get; set; }

    [Reactive]
    public partial double ReceivingSlitAxialLengthMm { get; set; }

    [Reactive]
    public partial bool AnalyzerIsOn { get; set; }

    [Reactive]
    public partial string AnalyzerCrystal { get; set; } = string.Empty;

    [Reactive]
    public partial double AnalyzerAcceptanceDeg { get; set; }

    /// <summary>
    /// A change in any of the three groups produces a notification on this merged stream; each read
    /// of the property builds a new merge.
    /// </summary>
    public override IObservable<Unit> SetupChanged
        => Observable.Merge(base.SetupChanged, Soller.SetupChanged, Monochromator.SetupChanged);

    /// <summary>
    /// Null material or crystal strings are stored as empty strings, so the snapshot never carries
    /// null in those two fields.
    /// </summary>
    public DiffractedOpticsOptions ToState() => new()
    {
        AntiScatterSlit = new AntiScatterSlitOptions
        {
            IsOn = AntiScatterSlitIsOn,
            WidthMm = AntiScatterSlitWidthMm,
            DistanceToAxisMm = AntiScatterSlitDistanceToAxisMm
        },
        Soller = Soller.ToState(),
        Filter = new FilterOptions
        {
            IsOn = FilterIsOn,
            Material = FilterMaterial ?? string.Empty,
            ThicknessMm = FilterThicknessMm,
            MuKAlphaPerMm = FilterMuKAlphaPerMm,
            MuKBetaPerMm = FilterMuKBetaPerMm,
            HasDistance = FilterHasDistance,
            DistanceToAxisMm = FilterDistanceToAxisMm
        },
        ReceivingSlit = new ReceivingSlitOptions
        {
            IsOn = ReceivingSlitIsOn,
            WidthMm = ReceivingSlitWidthMm,
            AxialLengthMm = ReceivingSlitAxialLengthMm
        },
        Monochromator = Monochromator.ToState(),
        Analyzer = new AnalyzerOptions
        {
            IsOn = AnalyzerIsOn,
            Crystal = AnalyzerCrystal ?? string.Empty,
            AcceptanceDeg = AnalyzerAcceptanceDeg
        }
    };

    public void Apply(DiffractedOpticsOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // All property writes, including the children's Apply calls, run inside the delegate
        // passed to ApplyCore; the assignments follow the same section order as ToState.
        ApplyCore(() =>
        {
            AntiScatterSlitIsOn = options.AntiScatterSlit.IsOn;
            AntiScatterSlitWidthMm = options.AntiScatterSlit.WidthMm;
            AntiScatterSlitDistanceToAxisMm = options.AntiScatterSlit.DistanceToAxisMm;
            Soller.Apply(options.Soller);
            FilterIsOn = options.Filter.IsOn;
            FilterMaterial = options.Filter.Material;
            FilterThicknessMm = options.Filter.ThicknessMm;
            FilterMuKAlphaPerMm = options.Filter.MuKAlphaPerMm;
            FilterMuKBetaPerMm = options.Filter.MuKBetaPerMm;
            FilterHasDistance = options.Filter.HasDistance;
            FilterDistanceToAxisMm = options.Filter.DistanceToAxisMm;
            ReceivingSlitIsOn = options.ReceivingSlit.IsOn;
            ReceivingSlitWidthMm = options.ReceivingSlit.WidthMm;
            ReceivingSlitAxialLengthMm = options.ReceivingSlit.AxialLengthMm;
            Monochromator.Apply(options.Monochromator);
            AnalyzerIsOn = options.Analyzer.IsOn;
            AnalyzerCrystal = options.Analyzer.Crystal;
            AnalyzerAcceptanceDeg = options.Analyzer.AcceptanceDeg;
        });
    }
}
