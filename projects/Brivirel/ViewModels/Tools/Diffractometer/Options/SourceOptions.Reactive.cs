/*
 * Holds the X-ray source settings for the diffractometer simulator as one immutable snapshot
 * exposed through ISourceOptions. Tube settings (anode, focus, characteristic lines, bandwidth,
 * tails), synchrotron settings (energy or wavelength, beam size, divergence, bandwidth,
 * polarization) and the diffraction plane all live in the same object. Every property is init-only
 * and routes through ReactiveUI's RaiseAndSetIfChanged, so change notifications can only fire
 * while an object initializer runs. Any property an initializer leaves out keeps its field
 * default.
 */
using System;
using Brivirel.Business.Crystals;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results;
using ReactiveUI;
using Pelrenia.Diffractometer;
using Pelrenia.Results;
using Pelrenia.Results.Data;
namespace Brivirel.ViewModels.Tools.Diffractometer.Options
{
    /// <summary>
    /// The SourceOptions class defines the configuration options for the X-ray source in the simulator.
    /// </summary>
    [Serializable]
    public class SourceOptions : ReactiveObject, ISourceOptions
    {
        /// <summary>
        /// Field initializers are the defaults a caller gets for any property omitted from the
        /// object initializer. They are also the baseline that RaiseAndSetIfChanged compares
        /// against.
        /// </summary>
        private SourceKind _Kind = SourceKind.Tube;
        private TubeKind _TubeKind = TubeKind.SealedTube;
        private AnodeMaterial _Anode = AnodeMaterial.Copper;
        private FocusShape _Focus = FocusShape.Point;
        /// <summary>
        /// Sizes, angles and heights are plain doubles with no range checks. Zero, negative or NaN
        /// values are stored exactly as given.
        /// </summary>
        private double _FocusWidthMm = 0.1;
        private double _FocusLengthMm = 1.0;
        private double _TakeOffAngleDeg = 6.0;
        /// <summary>
        /// Each Has or By flag is stored beside the values it names, and those values are kept even
        /// when the flag is false. With the defaults, the three line wavelengths are still held
        /// while HasManualWavelengths is false.
        /// </summary>
        private bool _HasManualWavelengths = false;
        private double _KAlpha1A = 1.54056;
        private bool _HasKAlpha2 = true;
        private double _KAlpha2A = 1.54434;
        /// <summary>
        /// The intensity ratios are stored independently and never normalised against each other.
        /// The defaults are 0.5 and 0.1.
        /// </summary>
        private double _KAlpha2Ratio = 0.5;
        private bool _HasKBeta = true;
        private double _KBetaA = 1.39222;
        private double _KBetaRatio = 0.1;
        private bool _HasTubeBandwidth = true;
        /// <summary>
        /// This is a relative, unitless width. The tube default of 1e-3 is ten times the
        /// synchrotron default of 1e-4.
        /// </summary>
        private double _TubeRelativeBandwidth = 1e-3;
        private bool _HasTails = false;
        private double _LeftTailMm = 0.6;
        private double _RightTailMm = 0.6;
        private double _TailRelativeHeight = 0.05;
        /// <summary>
        /// EnergyKeV and WavelengthA are both stored whatever this flag says. Nothing here converts
        /// one into the other or keeps the two consistent.
        /// </summary>
        private bool _SynchrotronByEnergy = true;
        private double _EnergyKeV = 10.0;
        /// <summary>
        /// The default equals the _KAlpha1A default, 1.54056.
        /// </summary>
        private double _WavelengthA = 1.54056;
        private double _BeamHorizontalMm = 0.1;
        private double _BeamVerticalMm = 0.05;
        /// <summary>
        /// Both divergences default to zero.
        /// </summary>
        private double _DivergenceHorizontalDeg = 0.0;
        private double _DivergenceVerticalDeg = 0.0;
        private double _SynchrotronRelativeBandwidth = 1e-4;
        /// <summary>
        /// The value is not clamped, so anything outside 0 to 1 is kept as given.
        /// </summary>
        private double _LinearPolarizationFraction = 0.98;
        private DiffractionPlane _DiffractionPlane = DiffractionPlane.Horizontal;

        /// <inheritdoc/>
        public SourceKind Kind
        {
            get => _Kind;
            // Init accessors run only during construction or an object initializer.
            // RaiseAndSetIfChanged writes the field and raises notifications only when the value
            // differs from the current one. For example, initializing Kind to SourceKind.Tube
            // raises nothing, because the field already holds Tube, while SourceKind values other
            // than Tube do raise.
            init => this.RaiseAndSetIfChanged(ref _Kind, value);
        }
        /// <inheritdoc/>
        public TubeKind TubeKind
        {
            get => _TubeKind;
            init => this.RaiseAndSetIfChanged(ref _TubeKind, value);
        }
        /// <inheritdoc/>
        public AnodeMaterial Anode
        {
            get => _Anode;
            init => this.RaiseAndSetIfChanged(ref _Anode, value);
        }
        /// <inheritdoc/>
        public FocusShape Focus
        {
            get => _Focus;
            init => this.RaiseAndSetIfChanged(ref _Focus, value);
        }
        /// <inheritdoc/>
        public double FocusWidthMm
        {
            get => _FocusWidthMm;
            init => this.RaiseAndSetIfChanged(ref _FocusWidthMm, value);
        }
        /// <inheritdoc/>
        public double FocusLengthMm
        {
            get => _FocusLengthMm;
            init => this.RaiseAndSetIfChanged(ref _FocusLengthMm, value);
        }
        /// <inheritdoc/>
        public double TakeOffAngleDeg
        {
            get => _TakeOffAngleDeg;
            init => this.RaiseAndSetIfChanged(ref _TakeOffAngleDeg, value);
        }
        /// <inheritdoc/>
        public bool HasManualWavelengths
        {
            get => _HasManualWavelengths;
            init => this.RaiseAndSetIfChanged(ref _HasManualWavelengths, value);
        }
        /// <inheritdoc/>
        public double KAlpha1A
        {
            get => _KAlpha1A;
            init => this.RaiseAndSetIfChanged(ref _KAlpha1A, value);
        }
        /// <inheritdoc/>
        public bool HasKAlpha2
        {
            get => _HasKAlpha2;
            init => this.RaiseAndSetIfChanged(ref _HasKAlpha2, value);
        }
        /// <inheritdoc/>
        public double KAlpha2A
        {
            get => _KAlpha2A;
            init => this.RaiseAndSetIfChanged(ref _KAlpha2A, value);
        }
        /// <inheritdoc/>
        public double KAlpha2Ratio
        {
            get => _KAlpha2Ratio;
            init => this.RaiseAndSetIfChanged(ref _KAlpha2Ratio, value);
        }
        /// <inheritdoc/>
        public bool HasKBeta
        {
            get => _HasKBeta;
            init => this.RaiseAndSetIfChanged(ref _HasKBeta, value);
        }
        /// <inheritdoc/>
        public double KBetaA
        {
            get => _KBetaA;
            init => this.RaiseAndSetIfChanged(ref _KBetaA, value);
        }
        /// <inheritdoc/>
        public double KBetaRatio
        {
            get => _KBetaRatio;
            init => this.RaiseAndSetIfChanged(ref _KBetaRatio, value);
        }
        /// <inheritdoc/>
        public bool HasTubeBandwidth
        {
            get => _HasTubeBandwidth;
            init => this.RaiseAndSetIfChanged(ref _HasTubeBandwidth, value);
        }
        /// <inheritdoc/>
        public double TubeRelativeBandwidth
        {
            get => _TubeRelativeBandwidth;
            init => this.RaiseAndSetIfChanged(ref _TubeRelativeBandwidth, value);
        }
        /// <inheritdoc/>   
        public bool HasTails
        {
            get => _HasTails;
            init => this.RaiseAndSetIfChanged(ref _HasTails, value);
        }
        /// <inheritdoc/>
        public double LeftTailMm
        {
            get => _LeftTailMm;
            init => this.RaiseAndSetIfChanged(ref _LeftTailMm, value);
        }
        /// <inheritdoc/>
        public double RightTailMm
        {
            get => _RightTailMm;
            init => this.RaiseAndSetIfChanged(ref _RightTailMm, value);
        }
        /// <inheritdoc/>
        public double TailRelativeHeight
        {
            get => _TailRelativeHeight;
            init => this.RaiseAndSetIfChanged(ref _TailRelativeHeight, value);
        }       
        /// <inheritdoc/>
        public bool SynchrotronByEnergy
        {
            // This flag is exposed alongside both EnergyKeV and WavelengthA, and neither is
            // cleared when it changes.
            get => _SynchrotronByEnergy;
            init => this.RaiseAndSetIfChanged(ref _SynchrotronByEnergy, value);
        }
        /// <inheritdoc/>
        public double EnergyKeV
        {
            get => _EnergyKeV;
            init => this.RaiseAndSetIfChanged(ref _EnergyKeV, value);
        }
        /// <inheritdoc/>
        public double WavelengthA
        {
            get => _WavelengthA;
            init => this.RaiseAndSetIfChanged(ref _WavelengthA, value);
        }
        /// <inheritdoc/>
        public double BeamHorizontalMm
        {
            get => _BeamHorizontalMm;
            init => this.RaiseAndSetIfChanged(ref _BeamHorizontalMm, value);
        }
        /// <inheritdoc/>
        public double BeamVerticalMm
        {
            get => _BeamVerticalMm;
            init => this.RaiseAndSetIfChanged(ref _BeamVerticalMm, value);
        }
        /// <inheritdoc/>
        public double DivergenceHorizontalDeg
        {
            get => _DivergenceHorizontalDeg;
            init => this.RaiseAndSetIfChanged(ref _DivergenceHorizontalDeg, value);
        }
        /// <inheritdoc/>
        public double DivergenceVerticalDeg
        {
            get => _DivergenceVerticalDeg;
            init => this.RaiseAndSetIfChanged(ref _DivergenceVerticalDeg, value);
        }
        /// <inheritdoc/>
        public double SynchrotronRelativeBandwidth
        {
            get => _SynchrotronRelativeBandwidth;
            init => this.RaiseAndSetIfChanged(ref _SynchrotronRelativeBandwidth, value);
        }
        /// <inheritdoc/>
        public double LinearPolarizationFraction
        {
            get => _LinearPolarizationFraction;
            init => this.RaiseAndSetIfChanged(ref _LinearPolarizationFraction, value);
        }
        /// <inheritdoc/>
        public DiffractionPlane DiffractionPlane
        {
            get => _DiffractionPlane;
            // The last property follows the same init pattern as all the others. Its default of
            // Horizontal comes from the field initializer when the property is not set.
            init => this.RaiseAndSetIfChanged(ref _DiffractionPlane, value);
        }

    }
}
