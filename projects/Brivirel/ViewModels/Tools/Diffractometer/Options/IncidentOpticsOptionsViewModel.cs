/*
 * Holds the incident-beam optics settings as bindable reactive properties and converts between
 * them and an IncidentOpticsOptions snapshot. Divergence slit, anti-scatter slit, mask, filter,
 * mirror and collimator values live directly on this class, while the Soller and monochromator
 * sections are owned by child view models. ToState reads everything into a new snapshot, and Apply
 * writes a snapshot back, passing each child its own section. Change notifications, field errors
 * and field lookups are all fanned out to or merged from both children, so callers treat the group
 * as one unit.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

public sealed partial class IncidentOpticsOptionsViewModel :
    OptionsGroupViewModelBase
{
    /// <summary>
    /// Order matters: both children must exist before Apply(defaults), because Apply calls into
    /// Soller and Monochromator. The subscription comes last, and WhenAnyValue emits the current
    /// value on subscribe, so IsDivergenceSlitAutomatic starts out matching the kind just applied.
    /// </summary>
    public IncidentOpticsOptionsViewModel(global::Pelrenia.Diffractometer.IDiffractometerCalculator calculator)
    {
        IncidentOpticsOptions defaults = new();
        // Assigns the field set for this group from the catalog's incident-optics scope.
        Fields = DiffractometerFieldCatalog
            .Create(DiffractometerFieldScope.IncidentOptics);

        // Both children get diffractedArm: false to mark them as the incident side; only the
        // Soller view model also receives the calculator.
        Soller = new SollerOptionsViewModel(
            calculator,
            defaults.Soller,
            diffractedArm: false);
        Monochromator = new MonochromatorOptionsViewModel(
            defaults.Monochromator,
            diffractedArm: false);

        Apply(defaults);
        // This subscription is the only code shown that writes IsDivergenceSlitAutomatic. For
        // example, setting DivergenceSlitKind to Automatic makes it true, and any other kind makes
        // it false.
        this.WhenAnyValue(x => x.DivergenceSlitKind)
            .Subscribe(_ => IsDivergenceSlitAutomatic =
                DivergenceSlitKind == DivergenceSlitKind.Automatic);
    }

    /// <summary>
    /// Choices for the slit-kind picker, taken from the shared option lists rather than built here.
    /// </summary>
    public IReadOnlyList<DivergenceSlitKind> DivergenceSlitKinds
        => DiffractometerOptionLists.DivergenceSlitKinds;

    public SollerOptionsViewModel Soller
    {
        get;
    }

    public MonochromatorOptionsViewModel Monochromator
    {
        get;
    }

    /// <summary>
    /// The full issue list goes to the base and to both children, so each one can mark errors on
    /// the fields it owns.
    /// </summary>
    internal override void SetFieldErrors(IReadOnlyList<GroupIssue> issues)
    {
        base.SetFieldErrors(issues);
        Soller.SetFieldErrors(issues);
        Monochromator.SetFieldErrors(issues);
    }

    /// <summary>
    /// A field counts as shown if the base or either child claims it, checked in that order with
    /// short-circuiting.
    /// </summary>
    internal override bool ShowsOnAField(string field)
        => base.ShowsOnAField(field)
            || Soller.ShowsOnAField(field)
            || Monochromator.ShowsOnAField(field);

    /// <summary>
    /// The source generator implements each partial property marked Reactive with change
    /// notification. Each component has an on switch that is stored separately from its values, so
    /// the values are kept while the component is switched off.
    /// </summary>
    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool DivergenceSlitIsOn
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial DivergenceSlitKind DivergenceSlitKind
    {
        get;
        set;
    }

    /// <summary>
    /// Derived from DivergenceSlitKind and only settable from inside the class; AffectsSetup leaves
    /// it out of setup changes.
    /// </summary>
    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool IsDivergenceSlitAutomatic
    {
        get;
        private set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double DivergenceSlitApertureDeg
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double DivergenceSlitIlluminatedLengthMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double DivergenceSlitMaxApertureDeg
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double DivergenceSlitReferenceFixedApertureDeg
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double DivergenceSlitDistanceToAxisMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool AntiScatterSlitIsOn
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double AntiScatterSlitApertureDeg
    {
        get;
        set;
    }

    /// <summary>
    /// The HasDistance flags here and on the filter, mirror and collimator are copied into and out
    /// of the snapshot independently of their distance values.
    /// </summary>
    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool AntiScatterSlitHasDistance
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double AntiScatterSlitDistanceToAxisMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool MaskIsOn
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double MaskAxialWidthMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double MaskDistanceToAxisMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool FilterIsOn
    {
        get;
        set;
    }

    /// <summary>
    /// May hold null after binding or Apply; ToState turns null into an empty string.
    /// </summary>
    [ReactiveUI.SourceGenerators.Reactive]
    public partial string FilterMaterial
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double FilterThicknessMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double FilterMuKAlphaPerMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double FilterMuKBetaPerMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool FilterHasDistance
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double FilterDistanceToAxisMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool MirrorIsOn
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double MirrorExitWidthMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double MirrorResidualDivergenceDeg
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool MirrorHasDistance
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double MirrorDistanceToAxisMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool CollimatorIsOn
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double CollimatorDiameterMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double CollimatorLengthMm
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool CollimatorHasDistance
    {
        get;
        set;
    }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double CollimatorDistanceToAxisMm
    {
        get;
        set;
    }

    /// <summary>
    /// A change in either child also appears here, so one subscription covers the whole group. Each
    /// read builds a new merged sequence.
    /// </summary>
    public override IObservable<Unit> SetupChanged
        => Observable.Merge(
            base.SetupChanged,
            Soller.SetupChanged,
            Monochromator.SetupChanged);

    /// <summary>
    /// Builds a new snapshot on every call and copies every value even when its component is off.
    /// The Soller and monochromator sections come from the children's own ToState.
    /// </summary>
    public IncidentOpticsOptions ToState()
        => new()
        {
            DivergenceSlit = new DivergenceSlitOptions
            {
                IsOn = DivergenceSlitIsOn,
                Kind = DivergenceSlitKind,
                ApertureDeg = DivergenceSlitApertureDeg,
                IlluminatedLengthMm = DivergenceSlitIlluminatedLengthMm,
                MaxApertureDeg = DivergenceSlitMaxApertureDeg,
                ReferenceFixedApertureDeg =
                    DivergenceSlitReferenceFixedApertureDeg,
                DistanceToAxisMm = DivergenceSlitDistanceToAxisMm
            },
            AntiScatterSlit = new IncidentAntiScatterSlitOptions
            {
                IsOn = AntiScatterSlitIsOn,
                ApertureDeg = AntiScatterSlitApertureDeg,
                HasDistance = AntiScatterSlitHasDistance,
                DistanceToAxisMm = AntiScatterSlitDistanceToAxisMm
            },
            Mask = new MaskOptions
            {
                IsOn = MaskIsOn,
                AxialWidthMm = MaskAxialWidthMm,
                DistanceToAxisMm = MaskDistanceToAxisMm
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
            Monochromator = Monochromator.ToState(),
            Mirror = new MirrorOptions
            {
                IsOn = MirrorIsOn,
                ExitWidthMm = MirrorExitWidthMm,
                ResidualDivergenceDeg = MirrorResidualDivergenceDeg,
                HasDistance = MirrorHasDistance,
                DistanceToAxisMm = MirrorDistanceToAxisMm
            },
            Collimator = new CollimatorOptions
            {
                IsOn = CollimatorIsOn,
                DiameterMm = CollimatorDiameterMm,
                LengthMm = CollimatorLengthMm,
                HasDistance = CollimatorHasDistance,
                DistanceToAxisMm = CollimatorDistanceToAxisMm
            }
        };

    /// <summary>
    /// Only the top-level argument is null-checked. The nested sections, such as
    /// options.DivergenceSlit, are dereferenced directly, so a null section throws a
    /// NullReferenceException partway through.
    /// </summary>
    public void Apply(IncidentOpticsOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // Every assignment, including the children's Apply calls, runs inside the single delegate
        // handed to ApplyCore.
        ApplyCore(() =>
        {
            DivergenceSlitIsOn = options.DivergenceSlit.IsOn;
            // Once the constructor's subscription is active, this assignment also updates
            // IsDivergenceSlitAutomatic. During the constructor's own Apply, the initial
            // WhenAnyValue emission covers it instead.
            DivergenceSlitKind = options.DivergenceSlit.Kind;
            DivergenceSlitApertureDeg = options.DivergenceSlit.ApertureDeg;
            DivergenceSlitIlluminatedLengthMm =
                options.DivergenceSlit.IlluminatedLengthMm;
            DivergenceSlitMaxApertureDeg =
                options.DivergenceSlit.MaxApertureDeg;
            DivergenceSlitReferenceFixedApertureDeg =
                options.DivergenceSlit.ReferenceFixedApertureDeg;
            DivergenceSlitDistanceToAxisMm =
                options.DivergenceSlit.DistanceToAxisMm;
            AntiScatterSlitIsOn = options.AntiScatterSlit.IsOn;
            AntiScatterSlitApertureDeg =
                options.AntiScatterSlit.ApertureDeg;
            AntiScatterSlitHasDistance =
                options.AntiScatterSlit.HasDistance;
            AntiScatterSlitDistanceToAxisMm =
                options.AntiScatterSlit.DistanceToAxisMm;
            MaskIsOn = options.Mask.IsOn;
            MaskAxialWidthMm = options.Mask.AxialWidthMm;
            MaskDistanceToAxisMm = options.Mask.DistanceToAxisMm;
            // The child takes its section inside the same delegate, in sequence with the
            // surrounding slit and mask values.
            Soller.Apply(options.Soller);
            FilterIsOn = options.Filter.IsOn;
            FilterMaterial = options.Filter.Material;
            FilterThicknessMm = options.Filter.ThicknessMm;
            FilterMuKAlphaPerMm = options.Filter.MuKAlphaPerMm;
            FilterMuKBetaPerMm = options.Filter.MuKBetaPerMm;
            FilterHasDistance = options.Filter.HasDistance;
            FilterDistanceToAxisMm = options.Filter.DistanceToAxisMm;
            // As with Soller, the monochromator section is handed to the child rather than copied
            // field by field.
            Monochromator.Apply(options.Monochromator);
            MirrorIsOn = options.Mirror.IsOn;
            MirrorExitWidthMm = options.Mirror.ExitWidthMm;
            MirrorResidualDivergenceDeg =
                options.Mirror.ResidualDivergenceDeg;
            MirrorHasDistance = options.Mirror.HasDistance;
            MirrorDistanceToAxisMm = options.Mirror.DistanceToAxisMm;
            CollimatorIsOn = options.Collimator.IsOn;
            CollimatorDiameterMm = options.Collimator.DiameterMm;
            CollimatorLengthMm = options.Collimator.LengthMm;
            CollimatorHasDistance = options.Collimator.HasDistance;
            CollimatorDistanceToAxisMm =
                options.Collimator.DistanceToAxisMm;
        });
    }

    /// <summary>
    /// Every property counts as a setup change except the derived automatic flag. Its source,
    /// DivergenceSlitKind, already reports the change, so "DivergenceSlitKind" returns true and
    /// "IsDivergenceSlitAutomatic" returns false.
    /// </summary>
    protected override bool AffectsSetup(string propertyName)
        => propertyName != nameof(IsDivergenceSlitAutomatic);
}
