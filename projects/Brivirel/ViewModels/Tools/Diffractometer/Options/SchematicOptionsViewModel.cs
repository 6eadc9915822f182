using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Base.Forms;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using ReactiveUI;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>Bindable state of the scene options panel, including how it is laid out.</summary>
public sealed class SchematicOptionsViewModel : ViewModelBase
{
    /// <summary>The angular magnification the scale entry cannot go below.</summary>
    public const double MinimumAngleFactor = 1.0;

    /// <summary>The angular magnification the scale entry cannot go above.</summary>
    public const double MaximumAngleFactor = 50.0;

    private bool _isTrueScale;
    private double _angleFactor;
    private bool _isExaggerated;
    private string _scaleNote = string.Empty;
    private bool _showR1;
    private bool _showR2;
    private bool _showAlpha;
    private bool _showIlluminatedLength;
    private bool _showApparentFocus;
    private bool _showSollerAperture;
    private bool _showThetaAngle;
    private bool _showOmegaAngle;
    private FrontMapQuantity _frontMapQuantity;
    private SchematicLayout _layout;
    private bool _isHeaderExpanded;

    public SchematicOptionsViewModel()
    {
        // Apply runs before the subscriptions below exist, so its property changes trigger no
        // scale update or IsChiMap notification of their own.
        Apply(new SchematicOptions());
        // WhenAnyValue emits the current values on subscribe, so IsExaggerated and ScaleNote are
        // set once here from the values Apply just stored, and again whenever either source
        // changes.
        this.WhenAnyValue(x => x.IsTrueScale, x => x.AngleFactor)
            .Subscribe(_ => UpdateScale());
        // Skip(1) drops the emission made on subscribe, so IsChiMap is raised only on a real
        // change of FrontMapQuantity and not during construction.
        this.WhenAnyValue(x => x.FrontMapQuantity)
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(IsChiMap)));
    }

    /// <summary>
    /// The key "AngleFactor" names the form entry bound to AngleFactor, whose limits are the
    /// Minimum and Maximum constants above.
    /// </summary>
    public FormFieldSet Fields { get; } = new()
    {
        { "AngleFactor", DiffractometerFieldCatalog.AngleFactor() }
    };

    /// <summary>Show angular factor correctly; when off, magnify angular distances.</summary>
    public bool IsTrueScale { get => _isTrueScale; set => this.RaiseAndSetIfChanged(ref _isTrueScale, value); }

    /// <summary>Angular magnification applied when exaggeration is on, 1 - 50.</summary>
    public double AngleFactor { get => _angleFactor; set => this.RaiseAndSetIfChanged(ref _angleFactor, value); }

    /// <summary>Whether <see cref="AngleFactor"/> currently applies, as opposed to 1.</summary>
    public bool IsExaggerated { get => _isExaggerated; private set => this.RaiseAndSetIfChanged(ref _isExaggerated, value); }

    /// <summary>Textual note shown next to the scale entries.</summary>
    public string ScaleNote { get => _scaleNote; private set => this.RaiseAndSetIfChanged(ref _scaleNote, value); }

    /// <summary>Show the source-side radius.</summary>
    public bool ShowR1 { get => _showR1; set => this.RaiseAndSetIfChanged(ref _showR1, value); }

    /// <summary>Show the detector-side radius.</summary>
    public bool ShowR2 { get => _showR2; set => this.RaiseAndSetIfChanged(ref _showR2, value); }

    /// <summary>Show the Soller angular aperture.</summary>
    public bool ShowAlpha { get => _showAlpha; set => this.RaiseAndSetIfChanged(ref _showAlpha, value); }

    /// <summary>Show the illuminated length.</summary>
    public bool ShowIlluminatedLength { get => _showIlluminatedLength; set => this.RaiseAndSetIfChanged(ref _showIlluminatedLength, value); }

    /// <summary>Show the apparent (line) focus as seen by the beam.</summary>
    public bool ShowApparentFocus { get => _showApparentFocus; set => this.RaiseAndSetIfChanged(ref _showApparentFocus, value); }

    /// <summary>Show the Soller slit aperture.</summary>
    public bool ShowSollerAperture { get => _showSollerAperture; set => this.RaiseAndSetIfChanged(ref _showSollerAperture, value); }

    /// <summary>Show the goniometer's theta angle.</summary>
    public bool ShowThetaAngle { get => _showThetaAngle; set => this.RaiseAndSetIfChanged(ref _showThetaAngle, value); }

    /// <summary>Show the goniometer's omega angle.</summary>
    public bool ShowOmegaAngle { get => _showOmegaAngle; set => this.RaiseAndSetIfChanged(ref _showOmegaAngle, value); }

    /// <summary>Which quantity is mapped onto the faces of the crystals.</summary>
    public FrontMapQuantity FrontMapQuantity { get => _frontMapQuantity; set => this.RaiseAndSetIfChanged(ref _frontMapQuantity, value); }

    /// <summary>Which layout the schematic panel uses.</summary>
    public SchematicLayout Layout { get => _layout; set => this.RaiseAndSetIfChanged(ref _layout, value); }

    /// <summary>Whether the option-header strip is expanded.</summary>
    public bool IsHeaderExpanded { get => _isHeaderExpanded; set => this.RaiseAndSetIfChanged(ref _isHeaderExpanded, value); }

    /// <summary>The layout actually drawn: the detector face needs the area detector.</summary>
    public static SchematicLayout Shown(SchematicLayout layout, bool hasAreaDetector)
        => layout == SchematicLayout.DetectorFace && !hasAreaDetector ? SchematicLayout.Both : layout;

    /// <summary>Whether the omega angle is drawn for the selected goniometer mode.</summary>
    public static bool DrawsOmega(global::Pelrenia.Diffractometer.GoniometerMode mode)
        => mode != global::Pelrenia.Diffractometer.GoniometerMode.TransmissionCapillary;

    /// <summary>
    /// Whether the Chi orientation angle, rather than Theta/2Theta, is mapped onto the faces.
    /// </summary>
    public bool IsChiMap
    {
        // True only for Chi. Every other FrontMapQuantity reads as false.
        get => FrontMapQuantity == FrontMapQuantity.Chi;
        // Clearing the flag always selects TwoTheta, so any other quantity is replaced rather
        // than kept.
        set => FrontMapQuantity = value ? FrontMapQuantity.Chi : FrontMapQuantity.TwoTheta;
    }

    /// <summary>
    /// Fires when an option that changes the drawing changes; derived values and the
    /// header state do not count.
    /// </summary>
    public IObservable<Unit> DrawingChanged
        => Changed
            .Where(change => change.PropertyName is not (nameof(IsExaggerated) or nameof(ScaleNote) or nameof(IsChiMap) or nameof(IsHeaderExpanded)))
            .Select(_ => Unit.Default);

    /// <summary>The current options, as the state object the model keeps.</summary>
    public SchematicOptions ToState()
        => new()
        {
            IsTrueScale = IsTrueScale,
            AngleFactor = AngleFactor,
            ShowR1 = ShowR1,
            ShowR2 = ShowR2,
            ShowAlpha = ShowAlpha,
            ShowIlluminatedLength = ShowIlluminatedLength,
            ShowApparentFocus = ShowApparentFocus,
            ShowSollerAperture = ShowSollerAperture,
            ShowThetaAngle = ShowThetaAngle,
            ShowOmegaAngle = ShowOmegaAngle,
            FrontMapQuantity = FrontMapQuantity,
            Layout = Layout,
            IsHeaderExpanded = IsHeaderExpanded
        };

    /// <summary>Binds the state object the model keeps.</summary>
    public void Apply(SchematicOptions options)
    {
        // A null state throws before any property is touched, so a failed Apply leaves the
        // previous options intact.
        ArgumentNullException.ThrowIfNull(options);
        IsTrueScale = options.IsTrueScale;
        AngleFactor = options.AngleFactor;
        ShowR1 = options.ShowR1;
        ShowR2 = options.ShowR2;
        ShowAlpha = options.ShowAlpha;
        ShowIlluminatedLength = options.ShowIlluminatedLength;
        ShowApparentFocus = options.ShowApparentFocus;
        ShowSollerAperture = options.ShowSollerAperture;
        ShowThetaAngle = options.ShowThetaAngle;
        ShowOmegaAngle = options.ShowOmegaAngle;
        FrontMapQuantity = options.FrontMapQuantity;
        // An out-of-range stored Layout falls back to the enum's default member. The other enum
        // here, FrontMapQuantity, is copied unchecked.
        Layout = Enum.IsDefined(options.Layout) ? options.Layout : default;
        IsHeaderExpanded = options.IsHeaderExpanded;
    }

    /// <summary>The drawing these options describe.</summary>
    public SceneOptions ToSceneOptions()
        => new()
        {
            AngleFactor = IsTrueScale ? 1.0 : AngleFactor,
            ShowR1 = ShowR1,
            ShowR2 = ShowR2,
            ShowAlpha = ShowAlpha,
            ShowIlluminatedLength = ShowIlluminatedLength,
            ShowApparentFocus = ShowApparentFocus,
            ShowSollerAperture = ShowSollerAperture,
            ShowThetaAngle = ShowThetaAngle,
            ShowOmegaAngle = ShowOmegaAngle,
            FrontMapQuantity = FrontMapQuantity
        };

    /// <summary>
    /// Recomputes the derived values the view shows. DrawingChanged filters them out because
    /// IsTrueScale and AngleFactor have already reported the change.
    /// </summary>
    private void UpdateScale()
    {
        // The factor comes from ToSceneOptions, so true scale yields 1.0 here whatever AngleFactor
        // holds. For example, IsTrueScale on with AngleFactor 20 gives 1.0.
        var factor = ToSceneOptions().EffectiveAngleFactor;
        // This follows IsTrueScale alone. With exaggeration on and AngleFactor at 1.0,
        // IsExaggerated is still true while the factor drawn is 1.0.
        IsExaggerated = !IsTrueScale;
        ScaleNote = SceneOptions.ScaleNoteFor(factor);
    }
}
