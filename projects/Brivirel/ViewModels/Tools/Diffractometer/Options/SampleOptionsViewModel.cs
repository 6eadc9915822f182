using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Sample control: records the flat-sample geometry as typed state and owns its field catalogue. The
/// cross-control validation the geometry needs stays with the configuration editor that owns the setup.
/// </summary>
public sealed partial class SampleOptionsViewModel : OptionsGroupViewModelBase
{

    /// <summary>
    /// The geometry calculator, used to resolve an equivalent attenuation when the mass attenuation and
    /// density are entered instead.
    /// </summary>
    private readonly IDiffractometerCalculator calculator;

    /// <summary>
    /// Creates the control; the values start at the built-in defaults.
    /// </summary>
    /// <param name="calculator">The geometry calculator used for attenuation.</param>
    /// <exception cref="ArgumentNullException"><paramref name="calculator"/> is null.</exception>
    public SampleOptionsViewModel(IDiffractometerCalculator calculator)
    {
        // The calculator is checked first, because the subscriptions below use it for the first
        // time while the constructor is still running.
        ArgumentNullException.ThrowIfNull(calculator);
        this.calculator = calculator;
        // The catalogue is set before Apply, so the fields already exist when the default values
        // are written.
        Fields = DiffractometerFieldCatalog.Create(DiffractometerFieldScope.Sample);
        Apply(new());
        // WhenAnyValue emits the current value at once, so the visibility flags are set here from
        // the defaults and not only after the first edit.
        this.WhenAnyValue(x => x.Shape).Subscribe(_ => UpdateShape());
        // Attenuation and its three inputs are all watched, so the equivalent value stays current
        // when any input changes, including inputs whose rows are hidden at the time.
        this.WhenAnyValue(x => x.Attenuation, x => x.MuPerMm, x => x.MassAttenuationCm2PerG, x => x.DensityGPerCm3)
            .Subscribe(_ => UpdateAttenuation());
    }

    /// <summary>The sample shape option list.</summary>
    public IReadOnlyList<FlatSampleShape> Shapes => DiffractometerOptionLists.SampleShapes;
    /// <summary>The sample attenuation option list.</summary>
    public IReadOnlyList<SampleAttenuationKind> AttenuationKinds => DiffractometerOptionLists.SampleAttenuationKinds;
    /// <summary>The sample shape; the shape rows follow it.</summary>
    [Reactive]
    public partial FlatSampleShape Shape { get; set; }
    /// <summary>Whether the sample is a rectangular mount (any shape other than circular).</summary>
    [Reactive]
    public partial bool IsRectangular { get; private set; }
    /// <summary>Whether the sample is a circular disc.</summary>
    [Reactive]
    public partial bool IsCircular { get; private set; }
    /// <summary>The rectangular length along the beam, in millimetres.</summary>
    [Reactive]
    public partial double LengthMm { get; set; }
    /// <summary>The rectangular axial total width, in millimetres.</summary>
    [Reactive]
    public partial double AxialWidthMm { get; set; }
    /// <summary>The disc diameter, in millimetres.</summary>
    [Reactive]
    public partial double DiameterMm { get; set; }
    /// <summary>Whether a sample thickness applies.</summary>
    [Reactive]
    public partial bool HasThickness { get; set; }
    /// <summary>The sample thickness in millimetres, when applicable.</summary>
    [Reactive]
    public partial double ThicknessMm { get; set; }
    /// <summary>How the sample attenuation is given.</summary>
    [Reactive]
    public partial SampleAttenuationKind Attenuation { get; set; }
    /// <summary>Whether the sample attenuation is a linear coefficient.</summary>
    [Reactive]
    public partial bool IsAttenuationLinear { get; private set; }
    /// <summary>Whether the attenuation is given by mass attenuation and density.</summary>
    [Reactive]
    public partial bool IsAttenuationByMass { get; private set; }
    /// <summary>The sample linear attenuation, in inverse millimetres.</summary>
    [Reactive]
    public partial double MuPerMm { get; set; }
    /// <summary>The sample mass attenuation, in square centimetre per gram.</summary>
    [Reactive]
    public partial double MassAttenuationCm2PerG { get; set; }
    /// <summary>The sample density, in grams per cubic centimetre.</summary>
    [Reactive]
    public partial double DensityGPerCm3 { get; set; }
    /// <summary>The equivalent linear attenuation, computed from the entered form; read-only.</summary>
    [Reactive]
    public partial double EquivalentMuPerMm { get; private set; }
    /// <summary>The height displacement of the sample from the goniometer centre, in millimetres.</summary>
    [Reactive]
    public partial double HeightDisplacementMm { get; set; }
    /// <summary>The sample tilt correction, in degrees.</summary>
    [Reactive]
    public partial double TiltDeg { get; set; }
    /// <summary>The depth of the holder cavity, in millimetres.</summary>
    [Reactive]
    public partial double HolderCavityDepthMm { get; set; }
    /// <summary>The penetration of the diffraction, as a fraction between 0 and 1.</summary>
    [Reactive]
    public partial double PenetrationFraction { get; set; }

    /// <summary>
    /// Reads the control's values into its typed state.
    /// </summary>
    /// <returns>The sample options the control shows.</returns>
    public SampleOptions ToState() => new()
    {
        Shape = Shape,
        LengthMm = LengthMm,
        AxialWidthMm = AxialWidthMm,
        DiameterMm = DiameterMm,
        HasThickness = HasThickness,
        ThicknessMm = ThicknessMm,
        Attenuation = Attenuation,
        MuPerMm = MuPerMm,
        MassAttenuationCm2PerG = MassAttenuationCm2PerG,
        DensityGPerCm3 = DensityGPerCm3,
        HeightDisplacementMm = HeightDisplacementMm,
        TiltDeg = TiltDeg,
        HolderCavityDepthMm = HolderCavityDepthMm,
        PenetrationFraction = PenetrationFraction,
    };

    /// <summary>
    /// Writes a control's values back from its state, with the bindings silenced so it does not flag as edited.
    /// </summary>
    /// <param name="options">The values to show.</param>
    /// <exception cref="ArgumentNullException"><paramref name="options"/> is null.</exception>
    public void Apply(SampleOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        ApplyCore(() =>
        {
            // Each assignment here runs the subscriptions wired in the constructor, so the derived
            // values may be recomputed several times during one Apply, part way through, and end
            // up correct only after the last line.
            Shape = options.Shape;
            LengthMm = options.LengthMm;
            AxialWidthMm = options.AxialWidthMm;
            DiameterMm = options.DiameterMm;
            HasThickness = options.HasThickness;
            ThicknessMm = options.ThicknessMm;
            Attenuation = options.Attenuation;
            MuPerMm = options.MuPerMm;
            MassAttenuationCm2PerG = options.MassAttenuationCm2PerG;
            DensityGPerCm3 = options.DensityGPerCm3;
            HeightDisplacementMm = options.HeightDisplacementMm;
            TiltDeg = options.TiltDeg;
            HolderCavityDepthMm = options.HolderCavityDepthMm;
            PenetrationFraction = options.PenetrationFraction;
        });
    }
    /// <inheritdoc/>
    /// <remarks>Skips the derived state the builder does not read - the keys the geometry revalidates on.</remarks>
    protected override bool AffectsSetup(string propertyName) => propertyName is not (nameof(IsRectangular)
        or nameof(IsCircular) or nameof(IsAttenuationLinear) or nameof(IsAttenuationByMass)
        or nameof(EquivalentMuPerMm));

    /// <summary>
    /// Updates the shape rows' visibility, rectangular against circular.
    /// </summary>
    private void UpdateShape()
    {
        // IsRectangular is the negation of IsCircular, so every shape other than Circular shows
        // the rectangular rows.
        IsCircular = Shape == FlatSampleShape.Circular;
        IsRectangular = !IsCircular;
    }

    /// <summary>
    /// Updates the attenuation rows' visibility and the equivalent linear attenuation, computed from mass
    /// attenuation and density when the attenuation is given that way.
    /// </summary>
    private void UpdateAttenuation()
    {
        // Each flag tests one kind on its own, so a kind that is neither Linear nor MassAndDensity
        // leaves both attenuation rows hidden.
        IsAttenuationLinear = Attenuation == SampleAttenuationKind.Linear;
        IsAttenuationByMass = Attenuation == SampleAttenuationKind.MassAndDensity;
        // Only the mass form goes to the calculator. Every other kind copies MuPerMm, so the shown
        // equivalent value is the linear entry even when that row is hidden.
        EquivalentMuPerMm = IsAttenuationByMass
            ? calculator.LinearAttenuationPerMm(MassAttenuationCm2PerG, DensityGPerCm3)
            : MuPerMm;
    }
}
