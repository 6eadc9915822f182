using System;
using System.Reactive.Linq;
using Brivirel.ViewModels.Base.Forms;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// View-model behind the Soller slit settings box, one per Soller slit.
/// </summary>
public sealed partial class SollerOptionsViewModel : OptionsGroupViewModelBase
{
    private readonly IDiffractometerCalculator calculator;

    public SollerOptionsViewModel(IDiffractometerCalculator calculator, SollerOptions initial, bool diffractedArm = false)
    {
        // Checked here because the aperture update calls the calculator on every change of the
        // watched settings.
        ArgumentNullException.ThrowIfNull(calculator);
        this.calculator = calculator;

        // The field set, and so its labels and limits, depends on which arm this slit sits on. It
        // is chosen before Apply so the fields exist when values arrive.
        Fields = DiffractometerFieldCatalog.Create(diffractedArm
            ? DiffractometerFieldScope.DiffractedSoller
            : DiffractometerFieldScope.IncidentSoller);
        Apply(initial);

        // Subscribed after Apply, so the first emission on subscribe computes
        // EquivalentApertureDeg from the initial settings. IsOn, HasDistance and DistanceToAxisMm
        // do not affect it.
        this.WhenAnyValue(
                x => x.ByBlades, x => x.ApertureDeg, x => x.SpacingMm, x => x.LengthMm)
            .Subscribe(_ => UpdateEquivalentAperture());
    }

    [Reactive] public partial bool IsOn { get; set; }
    [Reactive] public partial bool ByBlades { get; set; }
    [Reactive] public partial double ApertureDeg { get; set; }
    [Reactive] public partial double SpacingMm { get; set; }
    [Reactive] public partial double LengthMm { get; set; }
    [Reactive] public partial bool HasDistance { get; set; }
    [Reactive] public partial double DistanceToAxisMm { get; set; }

    /// <summary>The aperture of the selected settings, reduced to an angle.</summary>
    /// <remarks>
    /// When the settings are blades, the angle is computed from the blade spacing and length.
    /// </remarks>
    [Reactive] public partial double EquivalentApertureDeg { get; private set; }

    public SollerOptions ToState() => new()
    {
        IsOn = IsOn,
        ByBlades = ByBlades,
        ApertureDeg = ApertureDeg,
        SpacingMm = SpacingMm,
        LengthMm = LengthMm,
        HasDistance = HasDistance,
        DistanceToAxisMm = DistanceToAxisMm
    };

    public void Apply(SollerOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // All seven settings are copied together, and EquivalentApertureDeg is not copied because
        // it is always recomputed from them.
        ApplyCore(() =>
        {
            IsOn = options.IsOn;
            ByBlades = options.ByBlades;
            ApertureDeg = options.ApertureDeg;
            SpacingMm = options.SpacingMm;
            LengthMm = options.LengthMm;
            HasDistance = options.HasDistance;
            DistanceToAxisMm = options.DistanceToAxisMm;
        });
    }

    /// <summary>
    /// The equivalent aperture is an output of the settings, not one of them, so changing
    /// it does not count as changing what the instrument does.
    /// </summary>
    protected override bool AffectsSetup(string propertyName)
        => propertyName != nameof(EquivalentApertureDeg);

    /// <summary>
    /// Blade mode ignores ApertureDeg and asks the calculator for the angle from spacing and
    /// length. Otherwise ApertureDeg is passed through unchanged.
    /// </summary>
    private void UpdateEquivalentAperture()
        => EquivalentApertureDeg = ByBlades
            ? calculator.SollerApertureDeg(SpacingMm, LengthMm)
            : ApertureDeg;
}
