/*
 * Mirrors a MonochromatorOptions record as reactive properties for the incident or diffracted arm.
 * Apply loads a record inside ApplyCore, and ToState copies the properties back into a new record.
 * Picking a crystal afterwards replaces DSpacingA with the catalogue preset's spacing.
 */
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Editable monochromator options group.
/// </summary>
public sealed partial class MonochromatorOptionsViewModel : OptionsGroupViewModelBase
{
    [Reactive] private bool isOn;
    [Reactive] private string crystal = string.Empty;
    [Reactive] private double dSpacingA;
    [Reactive] private bool byTwoTheta;
    [Reactive] private double twoThetaDeg;
    [Reactive] private bool hasDistance;
    [Reactive] private double distanceToAxisMm;

    public MonochromatorOptionsViewModel(MonochromatorOptions initial, bool diffractedArm = false)
    {
        Fields = DiffractometerFieldCatalog.Create(diffractedArm
            ? DiffractometerFieldScope.DiffractedMonochromator
            : DiffractometerFieldScope.IncidentMonochromator);
        // Apply runs before the subscription exists, and Skip(1) drops the value WhenAnyValue
        // emits on subscribing, so construction keeps the record's own DSpacingA.
        Apply(initial);

        // Choosing a crystal snaps d to its library tabulated value (still editable after).
        this.WhenAnyValue(x => x.Crystal)
            .Skip(1)
            .Subscribe(_ => UsePresetSpacing());
    }

    /// <summary>Combo items — Pelrenia's catalogue, never a free-typed list.</summary>
    public IReadOnlyList<string> Crystals => DiffractometerOptionLists.MonochromatorCrystals;

    /// <summary>
    /// A null Crystal is stored as an empty string.
    /// </summary>
    public MonochromatorOptions ToState() => new()
    {
        IsOn = IsOn, Crystal = Crystal ?? string.Empty, DSpacingA = DSpacingA,
        ByTwoTheta = ByTwoTheta, TwoThetaDeg = TwoThetaDeg,
        HasDistance = HasDistance, DistanceToAxisMm = DistanceToAxisMm
    };

    public void Apply(MonochromatorOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        ApplyCore(() =>
        {
            IsOn = options.IsOn;
            Crystal = options.Crystal;
            DSpacingA = options.DSpacingA;
            ByTwoTheta = options.ByTwoTheta;
            TwoThetaDeg = options.TwoThetaDeg;
            HasDistance = options.HasDistance;
            DistanceToAxisMm = options.DistanceToAxisMm;
        });
    }
    private void UsePresetSpacing()
    {
        // While Apply is loading a record, the record's spacing wins over the preset.
        if (IsApplying) return;
        // An unknown crystal, or a preset with no spacing, leaves DSpacingA unchanged.
        if (DiffractometerOptionLists.MonochromatorPresets
                .FirstOrDefault(p => p.Crystal == Crystal) is { } preset)
            DSpacingA = preset.DSpacingA ?? DSpacingA;
    }
}
