using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Base.Forms;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using global::Pelrenia.Basic;
using global::Pelrenia.Results;
using global::Pelrenia.SearchMatch.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Auxiliary tool for the instrumental companion of the match dialog.
/// </summary>
public sealed partial class InstrumentalToolViewModel : ViewModelBase
{
    private bool _suppressAnodeReset;
    private RadiationAnodeItem? _selectedAnode;
    private bool choosingSetup;

    private readonly ObservableAsPropertyHelper<bool> isCapillary;
    private readonly ObservableAsPropertyHelper<bool> isThinFilm;
    private readonly ObservableAsPropertyHelper<bool> isGrazingIncidence;
    private readonly ObservableAsPropertyHelper<bool> isInscriptionReady;
    private readonly ObservableAsPropertyHelper<string?> inscriptionWarning;
    private readonly ObservableAsPropertyHelper<string?> selectedGeometryDescription;

    /// <summary>Initializes a new <see cref="InstrumentalToolViewModel"/> instance with default values.</summary>
    public InstrumentalToolViewModel()
    {
        // The defaults are an editor-side seed: the Cu Ka1/Ka2 wavelengths. Lambda2/Tau are irrelevant when
        // Lambda1 is monochromatic (IsMonochromatic).
        _lambda1 = 1.5405929;
        _lambda2 = 1.5444100;
        // Capillary and thin-film seeds (R 0.5 mm; t 0.01 mm).
        CapillaryRadius = 0.5;
        FilmThickness = 0.01;
        IncidentAngle = 1.0;

        // Form states of the numeric fields (decimal bounds filled per field). Selecting an anode makes its
        // λ1/λ2/τ the field defaults.
        Fields = new FormFieldSet
        {
            { nameof(Lambda1), new FormFieldState(nameof(Lambda1), "Kα1", "Å", 0.01m, 10m,
                "Kα1 wavelength of the source; the single wavelength when the radiation is monochromatic.",
                defaultValue: 0) },
            { nameof(Lambda2), new FormFieldState(nameof(Lambda2), "Kα2", "Å", 0.01m, 10m,
                "Kα2 wavelength of the source.", defaultValue: 0) },
            { nameof(Tau), new FormFieldState(nameof(Tau), "I₂/I₁ (τ)", string.Empty, 0m, 1m,
                "Intensity ratio Kα2/Kα1 (typically 0.5).", defaultValue: 0.5) },
            { nameof(CapillaryRadius), new FormFieldState(nameof(CapillaryRadius), "Capillary radius", "mm", 0.001m, 5m,
                "Capillary radius R, provided by the user.", defaultValue: 0.5) },
            { nameof(FilmThickness), new FormFieldState(nameof(FilmThickness), "Film thickness", "mm", 0.00001m, 10m,
                "Thin-film thickness, provided by the user. Sets SpecimenThickness in the model (the engine multiplies by the effective μ).",
                defaultValue: 0.01) },
            { nameof(IncidentAngle), new FormFieldState(nameof(IncidentAngle), "Incident angle", "°", 0m, 89.9m,
            "Fixed grazing-incidence angle (GIXD), from 0 to 89.9 degrees: the engine refuses 90. Sets IncidentAngle in the model.",
            defaultValue: 1) },
        };

        // Ratio seed τ = 0.5; selecting the Cu anode below replaces it with the anode's own ratio.
        Tau = 0.5;
        // Every anode tube is listed in enum order, followed by "Custom" with a null tube, which
        // SwitchToCustomOnManualEdit looks up.
        Anodes = new List<RadiationAnodeItem>(Enum.GetValues<RadiationList.AnodeTube>()
            .Select(a => new RadiationAnodeItem(a, a.ToString())))
        { new(null, "Custom") };
        // Selecting Cu runs the preset loader, so λ1, λ2, τ and their field defaults are replaced
        // by the Cu entries from RadiationList.
        SelectedAnode = Anodes.First(a => a.Anode == RadiationList.AnodeTube.Cu);

        // "None" is a real item with null Info, which is different from no selection (null).
        // GetMonochromatorTwoTheta returns null for both.
        Monochromators = new List<MonochromatorItem>(
            new[] { new MonochromatorItem(null, "None") })
            .Concat(MonochromatorList.Monochromators
                .Select(m => new MonochromatorItem(m, $"{m.Crystal} ({m.HKL[0]} {m.HKL[1]} {m.HKL[2]})")))
            .ToList();

        // Samples in the panel’s declaration order.
        Samples = new[]
        {
            new SampleTypeItem(DiffractionSampleType.FlatSpecimen, "Flat specimen"),
            new SampleTypeItem(DiffractionSampleType.Capillary, "Capillary"),
            new SampleTypeItem(DiffractionSampleType.ThinFilm, "Thin film"),
        };

        // Geometries in the panel’s declaration order; the descriptions are the panel’s own.
        Geometries = new[]
        {
            new GeometryTypeItem(DiffractionGeometryType.BraggBrentano, "Bragg-Brentano",
                "Incident and diffracted beam angles move symmetrically. [coupled scan]"),
            new GeometryTypeItem(DiffractionGeometryType.Gixd, "Grazing Incidence X-Ray Diffraction (GIXD)",
                "The incident angle is fixed; the diffracted angle performs the scan. [detector scan]"),
            new GeometryTypeItem(DiffractionGeometryType.Transmission, "Transmission",
                "The beam passes through a capillary; the detector scans 2θ. [Debye-Scherrer]"),
        };

        // Readiness needs all three selections and a compatible pair; the warning below explains
        // why it is false.
        isInscriptionReady = this.WhenAnyValue(
            x => x.SelectedMonochromator,
            x => x.SelectedSample,
            x => x.SelectedGeometry,
            (m, s, g) => m is not null && s is not null && g is not null && IsAllowedPair(g, s))
            .ToProperty(this, x => x.IsInscriptionReady);
        // Every change of the sample, including direct sets and RestoreDefaults, refreshes the
        // geometry dimming. It also raises SampleChoice because that property has no change
        // notification of its own.
        this.WhenAnyValue(x => x.SelectedSample).Subscribe(s =>
        {
            UpdateGeometryAvailability(s);
            this.RaisePropertyChanged(nameof(SampleChoice));
        });
        // Geometry changes refresh the sample hints and raise GeometryChoice for the same reason.
        this.WhenAnyValue(x => x.SelectedGeometry).Subscribe(g =>
        {
            UpdateSampleHints(g);
            this.RaisePropertyChanged(nameof(GeometryChoice));
        });

        inscriptionWarning = this.WhenAnyValue(
                x => x.SelectedMonochromator,
                x => x.SelectedSample,
                x => x.SelectedGeometry,
                (_, _, _) => BuildInscriptionWarning())
            .ToProperty(this, x => x.InscriptionWarning);

        selectedGeometryDescription = this.WhenAnyValue(x => x.SelectedGeometry, g => g?.Description)
            .ToProperty(this, x => x.SelectedGeometryDescription);

        // Selected GIXD exposes the IncidentAngle entry.
        isGrazingIncidence = this.WhenAnyValue(x => x.SelectedGeometry,
                g => g?.Type == DiffractionGeometryType.Gixd)
            .ToProperty(this, x => x.IsGrazingIncidence);
        // Selected capillary exposes the capillary radius entry.
        isCapillary = this.WhenAnyValue(x => x.SelectedSample, s => s?.Type == DiffractionSampleType.Capillary)
            .ToProperty(this, x => x.IsCapillary);
        // Selected thin film exposes the film-thickness entry.
        isThinFilm = this.WhenAnyValue(x => x.SelectedSample, s => s?.Type == DiffractionSampleType.ThinFilm)
            .ToProperty(this, x => x.IsThinFilm);
    }

    /// <summary>Gets the available monochromator list, with “None” first.</summary>
    public IReadOnlyList<MonochromatorItem> Monochromators { get; }

    [Reactive]
    public partial MonochromatorItem? SelectedMonochromator { get; set; }

    [Reactive]
    public partial bool VariableIncidentSlit { get; set; }

    [Reactive]
    public partial bool SynchrotronRadiation { get; set; }

    /// <summary>Gets the available samples, in the panel’s declaration order.</summary>
    public IReadOnlyList<SampleTypeItem> Samples { get; }

    /// <summary>Gets or sets the selected sample. Choosing it through <see cref="ChooseSample"/> realigns the geometry; setting the property directly leaves the geometry untouched.</summary>
    [Reactive]
    public partial SampleTypeItem? SelectedSample { get; set; }

    /// <summary>Gets or sets the capillary radius provided by the user.</summary>
    [Reactive]
    public partial double CapillaryRadius { get; set; }

    /// <summary>Gets a value indicating whether the selected sample is a capillary; gates the capillary radius entry.</summary>
    public bool IsCapillary => isCapillary.Value;

    /// <summary>Gets or sets the thin-film thickness provided by the user; the engine multiplies it by the film's effective μ.</summary>
    [Reactive]
    public partial double FilmThickness { get; set; }

    /// <summary>Gets a value indicating whether the selected sample is a thin film; gates the film-thickness entry.</summary>
    public bool IsThinFilm => isThinFilm.Value;

    /// <summary>Gets the available geometries, in the panel’s declaration order.</summary>
    public IReadOnlyList<GeometryTypeItem> Geometries { get; }

    /// <summary>Gets or sets the selected geometry. Choosing it through <see cref="ChooseGeometry"/> realigns the sample; setting the property directly leaves the sample untouched.</summary>
    [Reactive]
    public partial GeometryTypeItem? SelectedGeometry { get; set; }

    /// <summary>Gets or sets the sample selection as the dialog's switch bindings use it — the choice goes through <see cref="ChooseSample"/>, which realigns the geometry.</summary>
    public SampleTypeItem? SampleChoice
    {
        get => SelectedSample;
        set => ChooseSample(value);
    }

    /// <summary>Gets or sets the geometry selection as the dialog's geometry switch bindings use it — the choice goes through <see cref="ChooseGeometry"/>, which realigns the sample.</summary>
    public GeometryTypeItem? GeometryChoice
    {
        get => SelectedGeometry;
        set => ChooseGeometry(value);
    }

    /// <summary>
    /// Chooses the sample through the dialog's switch bindings. A sample the current geometry rejects, or a capillary while no geometry is selected, selects the geometry the sample implies.
    /// </summary>
    public void ChooseSample(SampleTypeItem? sample)
    {
        // The flag stops re-entry. Setting SelectedGeometry below raises GeometryChoice, and a
        // binding that writes it back would otherwise call ChooseGeometry, which could realign the
        // sample in turn. Reselecting the current sample is a no-op.
        if (choosingSetup || sample == SelectedSample)
        {
            return;
        }

        choosingSetup = true;
        try
        {
            SelectedSample = sample;

            if (sample is null)
            {
                return;
            }

            // The null-forgiving Value assumes every sample type on the list maps to an
            // experimental sample; a type without a mapping throws here.
            var capabilityExperimentalSample = InstrumentExperimentalLines.Map(sample.Type)!.Value;
            // With a geometry selected, only a rejected pair triggers realignment. With no
            // geometry, only a capillary forces one, because a capillary has a single geometry it
            // can be measured in; flat and thin-film samples leave the geometry unset.
            if (SelectedGeometry is { } current
                    ? !IsAllowedPair(current, sample)
                    : sample.Type == DiffractionSampleType.Capillary)
            {
                // GeometryItemFor uses First, so the implied geometry must be one of the
                // Geometries entries or this throws.
                SelectedGeometry = GeometryItemFor(DiffractionSetupCompatibility.ImpliedGeometry(capabilityExperimentalSample));
            }
        }
        finally
        {
            // Cleared in finally so the early return for a null sample and any exception still
            // re-enable later choices.
            choosingSetup = false;
        }
    }

    /// <summary>
    /// Chooses the geometry through the dialog's geometry switch bindings. A geometry the current sample cannot be measured in, or transmission while no sample is selected, selects the sample compatible with the geometry.
    /// </summary>
    public void ChooseGeometry(GeometryTypeItem? geometry)
    {
        if (choosingSetup || geometry == SelectedGeometry)
        {
            return;
        }

        choosingSetup = true;
        try
        {
            SelectedGeometry = geometry;

            if (geometry is null)
            {
                return;
            }

            var capabilityExperimentalGeometry = InstrumentExperimentalLines.Map(geometry.Type)!.Value;
            // This mirrors ChooseSample: a rejected pair, or transmission with no sample selected,
            // picks the sample compatible with the geometry.
            if (SelectedSample is { } current
                    ? !IsAllowedPair(geometry, current)
                    : geometry.Type == DiffractionGeometryType.Transmission)
            {
                SelectedSample = SampleItemFor(DiffractionSetupCompatibility.CompatibleSample(capabilityExperimentalGeometry));
            }
        }
        finally
        {
            choosingSetup = false;
        }
    }

    /// <summary>
    /// Realigns the geometry when the sample and geometry were set independently (bypassing <see cref="ChooseSample"/>/<see cref="ChooseGeometry"/>), so the possible conflict does not persist into the apply paths.
    /// </summary>
    public void EnsureAllowedSetup()
    {
        // Only the geometry is changed, so when both were set directly the sample wins and the
        // geometry follows it.
        if (SelectedSample is { } sample && SelectedGeometry is { } geometry && !IsAllowedPair(geometry, sample))
        {
            SelectedGeometry = GeometryItemFor(DiffractionSetupCompatibility.ImpliedGeometry(InstrumentExperimentalLines.Map(sample.Type)!.Value));
        }
    }

    private static bool IsAllowedPair(GeometryTypeItem geometry, SampleTypeItem sample) =>
        DiffractionSetupCompatibility.IsAllowed(InstrumentExperimentalLines.Map(geometry.Type)!.Value, InstrumentExperimentalLines.Map(sample.Type)!.Value);

    private GeometryTypeItem GeometryItemFor(DiffractionGeometry geometry) =>
        Geometries.First(i => InstrumentExperimentalLines.Map(i.Type) == geometry);

    private SampleTypeItem SampleItemFor(DiffractionSample sample) => Samples.First(i => InstrumentExperimentalLines.Map(i.Type) == sample);

    // Dims the geometry options the selected sample rejects and explains each, using the same reasons the validator gives.
    private void UpdateGeometryAvailability(SampleTypeItem? sample)
    {
        foreach (var geometry in Geometries)
        {
            // With no sample nothing is dimmed, since every geometry is still possible.
            string? reason = sample is null
                ? null
                : DiffractionSetupCompatibility.Reason(
                    InstrumentExperimentalLines.Map(geometry.Type)!.Value,
                    InstrumentExperimentalLines.Map(sample.Type)!.Value);
            geometry.SetAvailability(reason);
        }
    }

    /// <summary>
    /// Gets the reason the selected sample and geometry cannot be combined, or <see langword="null"/> while either is unselected or their combination is supported.
    /// </summary>
    internal string? SetupConflict() =>
        SelectedSample is { } sample && SelectedGeometry is { } geometry
            ? DiffractionSetupCompatibility.Reason(
                InstrumentExperimentalLines.Map(geometry.Type)!.Value,
                InstrumentExperimentalLines.Map(sample.Type)!.Value)
            : null;

    // Captions each sample switch position that would change the geometry with the geometry it selects.
    private void UpdateSampleHints(GeometryTypeItem? geometry)
    {
        foreach (var sample in Samples)
        {
            // The hint rule matches ChooseSample, so a captioned position is exactly one that
            // would change the geometry when chosen.
            var needsHint = geometry is not null
                ? !IsAllowedPair(geometry, sample)
                : sample.Type == DiffractionSampleType.Capillary;
            if (!needsHint)
            {
                sample.SetSwitchHint(null);
                continue;
            }

            var experimentalSample =
                InstrumentExperimentalLines.Map(sample.Type)!.Value;
            var implied = GeometryItemFor(DiffractionSetupCompatibility.ImpliedGeometry(experimentalSample));
            var sampleName = sample.Type switch
            {
                DiffractionSampleType.Capillary => "A capillary",
                DiffractionSampleType.ThinFilm => "A thin film",
                _ => "A flat specimen"
            };
            // Only transmission counts as transmission; both Bragg-Brentano and GIXD are described
            // as reflection.
            var measuredIn = implied.Type == DiffractionGeometryType.Transmission ? "transmission" : "reflection";
            sample.SetSwitchHint($"{sampleName} is measured in {measuredIn}: choosing it selects {implied.Label}.");
        }
    }

    /// <summary>Gets or sets the GIXD incident angle (degrees).</summary>
    [Reactive]
    public partial double IncidentAngle { get; set; }

    /// <summary>The numeric field states the view binds.</summary>
    public FormFieldSet Fields { get; }

    /// <summary>
    /// Gets a value indicating whether the selected geometry is Grazing Incidence X-Ray Diffraction (GIXD).
    /// </summary>
    public bool IsGrazingIncidence => isGrazingIncidence.Value;

    /// <summary>
    /// Gets a value indicating whether the inscription suggestion is ready (monochromator, sample and geometry all selected and compatible).
    /// </summary>
    public bool IsInscriptionReady => isInscriptionReady.Value;

    /// <summary>Gets the prompt for the missing selections or the setup conflict, if any.</summary>
    public string? InscriptionWarning => inscriptionWarning.Value;

    /// <summary>Gets the description of the selected geometry option.</summary>
    public string? SelectedGeometryDescription => selectedGeometryDescription.Value;

    private string BuildInscriptionWarning()
    {
        var missing = new List<string>();
        if (SelectedMonochromator is null)
        {
            missing.Add("monochromator");
        }

        if (SelectedSample is null)
        {
            missing.Add("sample");
        }

        if (SelectedGeometry is null)
        {
            missing.Add("geometry");
        }

        // With nothing missing, the warning is the conflict reason, and it is null for an allowed
        // pair, so no warning shows when the setup is ready.
        if (missing.Count == 0)
        {
            var conflict = DiffractionSetupCompatibility.Reason(
                InstrumentExperimentalLines.Map(SelectedGeometry!.Type)!.Value,
                InstrumentExperimentalLines.Map(SelectedSample!.Type)!.Value);
            return conflict!;
        }

        // Missing parts are listed in a fixed order, for example "Select the sample, geometry to
        // write the model."
        return $"Select the {string.Join(", ", missing)} to write the model.";
    }

    /// <summary>Gets the angle (2θ, degrees) at the Bragg maximum of the selected monochromator for <see cref="Lambda1"/>, or <see langword="null"/> while not determined.</summary>
    public double? GetMonochromatorTwoTheta()
    {
        var info = SelectedMonochromator?.Info;
        // A zero or negative d-spacing has no Bragg angle, so the method returns null instead of
        // dividing by it.
        if (info is null || info.D <= 0)
        {
            return null;
        }

        // Bragg's law gives sin θ = λ / 2d. For example, λ = 1.5406 Å and d = 3.35 Å give sin θ ≈
        // 0.2299, θ ≈ 13.29°, and 2θ ≈ 26.58°.
        var sinT = Lambda1 / (2 * info.D);
        // The negated comparison also rejects NaN. A value of 1 or more means the wavelength is
        // too long to be reflected by this plane.
        if (!(sinT > 0) || sinT >= 1)
        {
            return null;
        }

        return 2.0 * Math.Asin(sinT) * 180.0 / Math.PI;
    }

    #region Instrument entries

    /// <summary>Gets the available radiation source (anode) presets, each carrying the anode's K α1, K α2 and K α2/K α1 ratio (<c>Custom</c> keeps the current wavelengths).</summary>
    public IReadOnlyList<RadiationAnodeItem> Anodes { get; }

    /// <summary>Gets or sets the selected radiation source (anode) preset; selecting an anode loads its K α1, K α2 and K α2/K α1 ratio into the wavelength fields and the editor defaults.</summary>
    public RadiationAnodeItem SelectedAnode
    {
        get => _selectedAnode!;
        set
        {
            // The field is written before the preset is applied so the getter already returns the
            // new item while the wavelength setters run; a null or "Custom" item stops here and
            // leaves λ1, λ2 and τ as they were.
            this.RaiseAndSetIfChanged(ref _selectedAnode, value);
            if (value?.Anode is not { } tube)
            {
                return; // "Custom" keeps the current wavelengths.
            }
            var ka1 = RadiationList.Radiations.First(r => r.Anode == tube && r.K == RadiationList.Klist.Ka1);
            var ka2 = RadiationList.Radiations.First(r => r.Anode == tube && r.K == RadiationList.Klist.Ka2);
            // The flag keeps the Lambda1/Lambda2 setters from flipping the preset back to "Custom"
            // while the anode's own values are loaded. It is cleared straight after, so an
            // exception in a setter would leave it set and stop later manual edits from switching
            // to "Custom".
            _suppressAnodeReset = true;
            Lambda1 = ka1.Lambda;
            Lambda2 = ka2.Lambda;
            // τ is the Kα2/Kα1 intensity ratio, for example 50 / 100 = 0.5. A zero Kα1 intensity
            // falls back to 0.5 rather than dividing by zero.
            Tau = ka1.Intensity > 0 ? ka2.Intensity / ka1.Intensity : 0.5;
            _suppressAnodeReset = false;

            // The field defaults follow the loaded preset, so resetting a field returns the
            // anode's value and not the constructor seed.
            Fields[nameof(Lambda1)].SetDefault(Lambda1);
            Fields[nameof(Lambda2)].SetDefault(Lambda2);
            Fields[nameof(Tau)].SetDefault(Tau);
        }
    }

    private double _lambda1;
    /// <summary>Gets or sets the primary wavelength Kα1 (ångström); the single wavelength when <see cref="IsMonochromatic"/> is set. Setting it switches the anode preset to "Custom", so a later reselection pulls the anode's own λ back.</summary>
    public double Lambda1
    {
        get => _lambda1;
        set { this.RaiseAndSetIfChanged(ref _lambda1, value); SwitchToCustomOnManualEdit(); }
    }

    private double _lambda2;
    /// <summary>Gets or sets the secondary wavelength Kα2 (ångström). Setting it switches the anode preset to "Custom" (see <see cref="Lambda1"/>).</summary>
    public double Lambda2
    {
        get => _lambda2;
        set { this.RaiseAndSetIfChanged(ref _lambda2, value); SwitchToCustomOnManualEdit(); }
    }

    /// <summary>
    /// Gets or sets the Kα2/Kα1 intensity ratio τ (typically 0.5).
    /// </summary>
    [Reactive]
    public partial double Tau { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the source is monochromatic, so Lambda1 (K α1) is the single diffraction wavelength.
    /// </summary>
    [Reactive]
    public partial bool IsMonochromatic { get; set; }

    /// <summary>Setting a manual wavelength (the λ1/λ2 boxes, not the anode loader) switches the anode preset to "Custom", so a later reselection pulls the anode's own λ back instead of keeping the stale manual values. Guarded for the loader's own writes (<see cref="SelectedAnode"/>).</summary>
    private void SwitchToCustomOnManualEdit()
    {
        if (_suppressAnodeReset)
        {
            return;
        }
        // FirstOrDefault lets a list without a "Custom" entry pass quietly; the reference check
        // avoids raising a change when "Custom" is already selected.
        var custom = Anodes.FirstOrDefault(a => a.Anode is null);
        if (custom is not null && !ReferenceEquals(_selectedAnode, custom))
        {
            // The backing field is set directly instead of through the SelectedAnode setter,
            // because the "Custom" branch of that setter would do nothing more and this avoids
            // re-entering the preset logic.
            this.RaiseAndSetIfChanged(ref _selectedAnode, custom);
        }
    }

    /// <summary>Restores the instrumental panel to its startup state, with the Cu anode and nothing assigned.</summary>
    public void RestoreDefaults()
    {
        SelectedMonochromator = null;
        VariableIncidentSlit = false;
        SynchrotronRadiation = false;
        // Sample and geometry are set directly, not through ChooseSample or ChooseGeometry, so
        // clearing them does not trigger realignment.
        SelectedSample = null;
        CapillaryRadius = 0.5;
        FilmThickness = 0.01;
        SelectedGeometry = null;
        IncidentAngle = 1.0;
        IsMonochromatic = false;
        // This is set last, so the Cu wavelengths overwrite any manual λ values and the anode is
        // no longer "Custom".
        SelectedAnode = Anodes.First(a => a.Anode == RadiationList.AnodeTube.Cu);
    }
    #endregion
}
