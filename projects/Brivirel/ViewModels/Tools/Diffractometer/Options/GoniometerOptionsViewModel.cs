/*
 * Holds goniometer settings as reactive properties and converts them to and from a
 * GoniometerOptions state object. The constructor loads the goniometer field catalog, applies
 * default options, then watches Mode and HasFixedOmega to keep three derived omega flags current.
 * Apply writes every setting through the base ApplyCore, and ToState snapshots them back.
 * AffectsSetup tells the base class which property changes count as setup changes.
 */
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

public sealed partial class GoniometerOptionsViewModel : OptionsGroupViewModelBase
{
    public GoniometerOptionsViewModel()
    {
        Fields = DiffractometerFieldCatalog.Create(DiffractometerFieldScope.Goniometer);
        // Defaults are applied before the subscription exists; WhenAnyValue emits the current
        // values on subscribe, so the omega flags are still computed once for them.
        Apply(new GoniometerOptions());

        // Both Mode and HasFixedOmega feed the flags, so a change to either recomputes all three.
        this.WhenAnyValue(x => x.Mode, x => x.HasFixedOmega).Subscribe(_ => UpdateOmegaRules());
    }

    public IReadOnlyList<GoniometerMode> Modes => DiffractometerOptionLists.ReflectionModes;

    [Reactive] public partial GoniometerMode Mode { get; set; }
    [Reactive] public partial double PrimaryRadiusMm { get; set; }
    [Reactive] public partial bool HasSecondaryRadius { get; set; }
    [Reactive] public partial double SecondaryRadiusMm { get; set; }
    [Reactive] public partial bool HasFixedOmega { get; set; }
    [Reactive] public partial double FixedOmegaDeg { get; set; }
    [Reactive] public partial double TwoThetaDeg { get; set; }

    /// <summary>
    /// These three flags are set only by UpdateOmegaRules and are never copied by ToState or Apply.
    /// </summary>
    [Reactive] public partial bool IsFixedOmegaRequired { get; private set; }
    [Reactive] public partial bool IsFixedOmegaOptional { get; private set; }
    [Reactive] public partial bool UsesFixedOmega { get; private set; }

    public GoniometerOptions ToState() => new()
    {
        Mode = Mode,
        PrimaryRadiusMm = PrimaryRadiusMm,
        HasSecondaryRadius = HasSecondaryRadius,
        SecondaryRadiusMm = SecondaryRadiusMm,
        HasFixedOmega = HasFixedOmega,
        FixedOmegaDeg = FixedOmegaDeg,
        TwoThetaDeg = TwoThetaDeg
    };

    public void Apply(GoniometerOptions options)
    {
        // A null argument throws before any property is changed.
        ArgumentNullException.ThrowIfNull(options);
        ApplyCore(() =>
        {
            Mode = options.Mode;
            PrimaryRadiusMm = options.PrimaryRadiusMm;
            HasSecondaryRadius = options.HasSecondaryRadius;
            SecondaryRadiusMm = options.SecondaryRadiusMm;
            HasFixedOmega = options.HasFixedOmega;
            FixedOmegaDeg = options.FixedOmegaDeg;
            TwoThetaDeg = options.TwoThetaDeg;
        });
    }

    /// <summary>
    /// Every other property, such as Mode or PrimaryRadiusMm, returns true; TwoThetaDeg and the
    /// three derived flags return false.
    /// </summary>
    protected override bool AffectsSetup(string propertyName) =>
        propertyName is not (nameof(TwoThetaDeg) or nameof(IsFixedOmegaRequired)
            or nameof(IsFixedOmegaOptional) or nameof(UsesFixedOmega));

    private void UpdateOmegaRules()
    {
        // Asymmetric and Seemann-Bohlin always need a fixed omega; parallel beam and the transmission
        // plate let the user choose (the engine otherwise takes theta, or the symmetric transmission omega).
        // The remaining modes leave both flags false.
        IsFixedOmegaRequired = Mode is GoniometerMode.Asymmetric or GoniometerMode.SeemannBohlin;
        IsFixedOmegaOptional = Mode is GoniometerMode.ParallelBeam or GoniometerMode.TransmissionFlatPlate;
        // Computed by DiffractometerSetupBuilder from Mode and HasFixedOmega, not from the two
        // flags above.
        UsesFixedOmega = DiffractometerSetupBuilder.UsesFixedOmega(Mode, HasFixedOmega);
    }
}
