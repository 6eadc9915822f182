using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// View model dos campos editáveis da fonte de raios-X do difratômetro — tubo com
/// foco e anodo, ou síncrotron com energia, comprimento de onda e feixe.
/// </summary>
public sealed partial class SourceOptionsViewModel : OptionsGroupViewModelBase
{
    private readonly IDiffractometerCalculator calculator;
    private readonly IWavelengthTable wavelengthTable;

    public SourceOptionsViewModel(
        IDiffractometerCalculator calculator,
        IWavelengthTable wavelengthTable)
    {
        // Both dependencies are checked before the subscriptions that use them are created. The
        // calculator is used on every energy or wavelength edit, and the table is used on every
        // anode change.
        ArgumentNullException.ThrowIfNull(calculator);
        ArgumentNullException.ThrowIfNull(wavelengthTable);

        this.calculator = calculator;
        this.wavelengthTable = wavelengthTable;

        // Fields must be built before the anode subscription below, because UseAnodeDefaults
        // indexes it by property name on its first emission.
        Fields = DiffractometerFieldCatalog.Create(DiffractometerFieldScope.Source);

        // This runs before any subscription exists, so loading the initial options triggers
        // neither the anode handlers nor the energy and wavelength handlers. Each WhenAnyValue
        // below then emits the current value once when it subscribes. That first emission sets
        // IsTube and IsSynchrotron and fills the anode defaults, and the Skip(1) calls discard it
        // for the other handlers.
        Apply(new SourceOptions());

        // O seletor Kind (Tube/Synchrotron) define qual das duas metades da fonte
        // se aplica.
        this.WhenAnyValue(x => x.Kind)
            .Subscribe(_ => UpdateKindFlags());

        // Trocar o anodo aplica as linhas do anodo escolhido. O Skip(1) ignora a
        // carga disparada pelo Apply do construtor.
        this.WhenAnyValue(x => x.Anode)
            .Skip(1)
            .Subscribe(_ => UseAnodeLines());

        // Trocar o anodo também refaz os padrões dos campos das linhas características
        // com a tabela do anodo, inclusive na carga inicial.
        this.WhenAnyValue(x => x.Anode)
            .Subscribe(_ => UseAnodeDefaults());

        // A energia e o comprimento de onda acompanham um ao outro — ao editar um,
        // o outro é recalculado. Com SynchrotronByEnergy, a energia comanda; caso
        // contrário, o comprimento de onda comanda. O Skip(1) ignora o valor inicial.
        this.WhenAnyValue(x => x.EnergyKeV)
            .Skip(1)
            .Subscribe(_ => FollowEnergy());

        // This loop does not feed back on itself. FollowEnergy only writes WavelengthA when
        // SynchrotronByEnergy is true, and FollowWavelength only writes EnergyKeV when it is
        // false. So a change made by one handler is always ignored by the other.
        this.WhenAnyValue(x => x.WavelengthA)
            .Skip(1)
            .Subscribe(_ => FollowWavelength());
    }

    /// <summary>
    /// Modos de fonte selecionáveis: tubo de raios-X ou síncrotron.
    /// </summary>
    public IReadOnlyList<SourceKind> Kinds => DiffractometerOptionLists.SourceKinds;

    /// <summary>
    /// Tipos de tubo selecionáveis: micro/ponta ou convencional.
    /// </summary>
    public IReadOnlyList<TubeKind> TubeKinds => DiffractometerOptionLists.TubeKinds;

    /// <summary>
    /// Anodos selecionáveis.
    /// </summary>
    public IReadOnlyList<AnodeMaterial> Anodes => DiffractometerOptionLists.Anodes;

    /// <summary>
    /// Formatos de foco selecionáveis.
    /// </summary>
    public IReadOnlyList<FocusShape> FocusShapes => DiffractometerOptionLists.FocusShapes;

    /// <summary>
    /// Planos de difração selecionáveis.
    /// </summary>
    public IReadOnlyList<DiffractionPlane> DiffractionPlanes => DiffractometerOptionLists.DiffractionPlanes;

    /// <summary>
    /// Modo da fonte de raios-X (tubo ou síncrotron).
    /// </summary>
    [Reactive] public partial SourceKind Kind { get; set; }

    /// <summary>
    /// Se a fonte escolhida é um tubo de raios-X (derivado de <see cref="Kind"/>).
    /// </summary>
    [Reactive] public partial bool IsTube { get; private set; }

    /// <summary>
    /// Se a fonte escolhida é um síncrotron (derivado de <see cref="Kind"/>).
    /// </summary>
    [Reactive] public partial bool IsSynchrotron { get; private set; }

    private void UpdateKindFlags()
    {
        // When Kind has any value other than Tube or Synchrotron, both flags are false.
        IsTube = Kind == SourceKind.Tube;
        IsSynchrotron = Kind == SourceKind.Synchrotron;
    }

    /// <summary>
    /// Tipo de tubo — microfoco/ponta ou convencional — do qual derivam foco e divergência.
    /// </summary>
    [Reactive] public partial TubeKind TubeKind { get; set; }

    /// <summary>
    /// Anodo do tubo.
    /// </summary>
    [Reactive] public partial AnodeMaterial Anode { get; set; }

    /// <summary>
    /// Formato do foco no alvo.
    /// </summary>
    [Reactive] public partial FocusShape Focus { get; set; }

    /// <summary>
    /// Largura do foco no alvo (mm). Só efetiva com foco retangular.
    /// </summary>
    [Reactive] public partial double FocusWidthMm { get; set; }

    /// <summary>
    /// Comprimento (altura) do foco no alvo (mm). Só efetiva com foco retangular.
    /// </summary>
    [Reactive] public partial double FocusLengthMm { get; set; }

    /// <summary>
    /// Ângulo de emergência do feixe em relação à superfície do alvo (graus).
    /// </summary>
    [Reactive] public partial double TakeOffAngleDeg { get; set; }

    /// <summary>
    /// Se os comprimentos de onda do tubo são editados à mão.
    /// </summary>
    [Reactive] public partial bool HasManualWavelengths { get; set; }

    /// <summary>
    /// Comprimento de onda da linha Kα₁, em ångström.
    /// </summary>
    [Reactive] public partial double KAlpha1A { get; set; }

    /// <summary>
    /// Se há uma segunda linha Kα₂.
    /// </summary>
    [Reactive] public partial bool HasKAlpha2 { get; set; }

    /// <summary>
    /// Comprimento de onda da linha Kα₂, em ångström.
    /// </summary>
    [Reactive] public partial double KAlpha2A { get; set; }

    /// <summary>
    /// Intensidade da linha Kα₂ relativa à Kα₁ (50/50 → 1).
    /// </summary>
    [Reactive] public partial double KAlpha2Ratio { get; set; }

    /// <summary>
    /// Se há a linha Kβ.
    /// </summary>
    [Reactive] public partial bool HasKBeta { get; set; }

    /// <summary>
    /// Comprimento de onda da linha Kβ, em ångström.
    /// </summary>
    [Reactive] public partial double KBetaA { get; set; }

    /// <summary>
    /// Intensidade da linha Kβ relativa à Kα₁.
    /// </summary>
    [Reactive] public partial double KBetaRatio { get; set; }

    /// <summary>
    /// Se o tubo tem banda larga (Bremsstrahlung) ou é monocromático.
    /// </summary>
    [Reactive] public partial bool HasTubeBandwidth { get; set; }

    /// <summary>
    /// Banda larga relativa do tubo (5% → 0,05).
    /// </summary>
    [Reactive] public partial double TubeRelativeBandwidth { get; set; }

    /// <summary>
    /// Se o espectro do tubo tem caudas nas bordas do foco.
    /// </summary>
    [Reactive] public partial bool HasTails { get; set; }

    /// <summary>
    /// Cauda da borda esquerda do foco (mm).
    /// </summary>
    [Reactive] public partial double LeftTailMm { get; set; }

    /// <summary>
    /// Cauda da borda direita do foco (mm).
    /// </summary>
    [Reactive] public partial double RightTailMm { get; set; }

    /// <summary>
    /// Altura da maior cauda em relação à intensidade do foco.
    /// </summary>
    [Reactive] public partial double TailRelativeHeight { get; set; }

    /// <summary>
    /// Se o síncrotron é comandado pela energia (caso contrário, pelo comprimento de onda).
    /// </summary>
    [Reactive] public partial bool SynchrotronByEnergy { get; set; }

    /// <summary>
    /// Energia do síncrotron, em keV.
    /// </summary>
    [Reactive] public partial double EnergyKeV { get; set; }

    /// <summary>
    /// Comprimento de onda do síncrotron, em ångström.
    /// </summary>
    [Reactive] public partial double WavelengthA { get; set; }

    /// <summary>
    /// Largura do feixe incidente (mm).
    /// </summary>
    [Reactive] public partial double BeamHorizontalMm { get; set; }

    /// <summary>
    /// Altura do feixe incidente (mm).
    /// </summary>
    [Reactive] public partial double BeamVerticalMm { get; set; }

    /// <summary>
    /// Divergência horizontal do feixe (graus).
    /// </summary>
    [Reactive] public partial double DivergenceHorizontalDeg { get; set; }

    /// <summary>
    /// Divergência vertical do feixe (graus).
    /// </summary>
    [Reactive] public partial double DivergenceVerticalDeg { get; set; }

    /// <summary>
    /// Banda relativa do síncrotron (0,0001% → 1·10⁻⁶).
    /// </summary>
    [Reactive] public partial double SynchrotronRelativeBandwidth { get; set; }

    /// <summary>
    /// Fração de polarização linear do síncrotron (0–1).
    /// </summary>
    [Reactive] public partial double LinearPolarizationFraction { get; set; }

    /// <summary>
    /// Plano de difração do monocromador (polarização do síncrotron).
    /// </summary>
    [Reactive] public partial DiffractionPlane DiffractionPlane { get; set; }

    /// <summary>
    /// Fonte de raios-X atual.
    /// </summary>
    public SourceOptions ToState() => new()
    {
        Kind = Kind,
        TubeKind = TubeKind,
        Anode = Anode,
        Focus = Focus,
        FocusWidthMm = FocusWidthMm,
        FocusLengthMm = FocusLengthMm,
        TakeOffAngleDeg = TakeOffAngleDeg,
        HasManualWavelengths = HasManualWavelengths,
        KAlpha1A = KAlpha1A,
        HasKAlpha2 = HasKAlpha2,
        KAlpha2A = KAlpha2A,
        KAlpha2Ratio = KAlpha2Ratio,
        HasKBeta = HasKBeta,
        KBetaA = KBetaA,
        KBetaRatio = KBetaRatio,
        HasTubeBandwidth = HasTubeBandwidth,
        TubeRelativeBandwidth = TubeRelativeBandwidth,
        HasTails = HasTails,
        LeftTailMm = LeftTailMm,
        RightTailMm = RightTailMm,
        TailRelativeHeight = TailRelativeHeight,
        SynchrotronByEnergy = SynchrotronByEnergy,
        EnergyKeV = EnergyKeV,
        WavelengthA = WavelengthA,
        BeamHorizontalMm = BeamHorizontalMm,
        BeamVerticalMm = BeamVerticalMm,
        DivergenceHorizontalDeg = DivergenceHorizontalDeg,
        DivergenceVerticalDeg = DivergenceVerticalDeg,
        SynchrotronRelativeBandwidth = SynchrotronRelativeBandwidth,
        LinearPolarizationFraction = LinearPolarizationFraction,
        DiffractionPlane = DiffractionPlane
    };

    /// <summary>
    /// Aplica uma espécie de fonte de raios-X.
    /// </summary>
    /// <param name="options">Fonte de raios-X.</param>
    public void Apply(SourceOptions options)
    {
        // A null options object throws before any property changes, so a failed call leaves the
        // current state intact.
        ArgumentNullException.ThrowIfNull(options);

        // All assignments run inside ApplyCore. FollowEnergy and FollowWavelength consult
        // IsApplying, so they skip their conversions for changes made here.
        ApplyCore(() =>
        {
            Kind = options.Kind;
            TubeKind = options.TubeKind;
            // The anode is set before the line fields on lines 318–324. The anode change reruns
            // the anode handlers, and the stored line values written afterwards then override
            // whatever those handlers set.
            Anode = options.Anode;
            Focus = options.Focus;
            FocusWidthMm = options.FocusWidthMm;
            FocusLengthMm = options.FocusLengthMm;
            TakeOffAngleDeg = options.TakeOffAngleDeg;
            HasManualWavelengths = options.HasManualWavelengths;
            KAlpha1A = options.KAlpha1A;
            HasKAlpha2 = options.HasKAlpha2;
            KAlpha2A = options.KAlpha2A;
            KAlpha2Ratio = options.KAlpha2Ratio;
            HasKBeta = options.HasKBeta;
            KBetaA = options.KBetaA;
            KBetaRatio = options.KBetaRatio;
            HasTubeBandwidth = options.HasTubeBandwidth;
            TubeRelativeBandwidth = options.TubeRelativeBandwidth;
            HasTails = options.HasTails;
            LeftTailMm = options.LeftTailMm;
            RightTailMm = options.RightTailMm;
            TailRelativeHeight = options.TailRelativeHeight;
            // The commanding mode is set before the energy and the wavelength, so it is already in
            // place if either value is written.
            SynchrotronByEnergy = options.SynchrotronByEnergy;
            EnergyKeV = options.EnergyKeV;
            WavelengthA = options.WavelengthA;
            BeamHorizontalMm = options.BeamHorizontalMm;
            BeamVerticalMm = options.BeamVerticalMm;
            DivergenceHorizontalDeg = options.DivergenceHorizontalDeg;
            DivergenceVerticalDeg = options.DivergenceVerticalDeg;
            SynchrotronRelativeBandwidth = options.SynchrotronRelativeBandwidth;
            LinearPolarizationFraction = options.LinearPolarizationFraction;
            DiffractionPlane = options.DiffractionPlane;
        });
    }

    // Trocar a forma da fonte troca quais campos fazem sentido, não a forma da janela.
    protected override bool AffectsSetup(string propertyName) =>
        propertyName is not (nameof(IsTube) or nameof(IsSynchrotron));

    /// <summary>
    /// This only changes the field defaults and never the current property values. An anode missing
    /// from the table keeps the defaults left by the previous anode.
    /// </summary>
    private void UseAnodeDefaults()
    {
        // Os padrões dos campos das linhas características vêm da tabela do anodo
        // escolhido; anodos fora da tabela mantêm os padrões atuais.
        global::Pelrenia.Diffractometer.Wavelengths linha = wavelengthTable.Find(Anode);
        if (linha is null)
        {
            return;
        }

        Fields[nameof(KAlpha1A)].SetDefault(linha.KAlpha1A);
        // An anode with no Kα₂ entry gets Kα₁ as its Kα₂ default, with a ratio default of 0. For
        // example, a table row with only Kα₁ = 1.5 Å gives defaults of Kα₂ = 1.5 Å at ratio 0, so
        // the second line adds no intensity.
        Fields[nameof(KAlpha2A)].SetDefault(linha.KAlpha2A ?? linha.KAlpha1A);
        Fields[nameof(KAlpha2Ratio)].SetDefault(linha.KAlpha2Ratio ?? 0);
        // Kβ follows the same rule. A missing wavelength falls back to Kα₁, and a missing ratio
        // falls back to 0.
        Fields[nameof(KBetaA)].SetDefault(linha.KBetaA ?? linha.KAlpha1A);
        Fields[nameof(KBetaRatio)].SetDefault(linha.KBetaRatio ?? 0);
    }

    /// <summary>
    /// The characteristic lines take the chosen anode's table values (with the same fallbacks as
    /// <see cref="UseAnodeDefaults"/>); an anode missing from the table keeps the current values.
    /// </summary>
    private void UseAnodeLines()
    {
        global::Pelrenia.Diffractometer.Wavelengths lines = wavelengthTable.Find(Anode);
        if (lines is null)
        {
            return;
        }

        KAlpha1A = lines.KAlpha1A;
        HasKAlpha2 = lines.KAlpha2A is not null;
        KAlpha2A = lines.KAlpha2A ?? lines.KAlpha1A;
        KAlpha2Ratio = lines.KAlpha2Ratio ?? 0;
        HasKBeta = lines.KBetaA is not null;
        KBetaA = lines.KBetaA ?? lines.KAlpha1A;
        KBetaRatio = lines.KBetaRatio ?? 0;
    }

    /// <summary>
    /// The wavelength follows the energy only in energy-driven synchrotron mode.
    /// </summary>
    private void FollowEnergy()
    {
        // The IsApplying check keeps a loaded energy and wavelength pair exactly as stored, even
        // if the two values disagree. Without it, setting EnergyKeV on line 332 would recompute
        // WavelengthA before line 333 writes the stored value. Zero or negative energies are not
        // converted, which leaves the wavelength unchanged.
        if (!IsApplying && SynchrotronByEnergy && EnergyKeV > 0)
        {
            WavelengthA = calculator.EnergyKeVToWavelengthA(EnergyKeV);
        }
    }

    /// <summary>
    /// The energy follows the wavelength only when SynchrotronByEnergy is false.
    /// </summary>
    private void FollowWavelength()
    {
        // This mirrors FollowEnergy. It only recomputes the energy when the wavelength is in
        // command and positive, and never while options are being applied.
        if (!IsApplying && !SynchrotronByEnergy && WavelengthA > 0)
        {
            EnergyKeV = calculator.WavelengthAToEnergyKeV(WavelengthA);
        }
    }
}
