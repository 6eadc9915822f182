using System.Globalization;
using Brivirel.Business.DiffractogramProcessing;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/**
* <summary>
* The SVG rendering knobs of one scene. Total — every field has a sane default;
* <see cref="EffectiveAngleFactor" /> is what the thesis exhibits read, so they can write
* "angles ×5" / pass <see cref="TrueScale" /> without going through <c>VisualScene</c> at all.
* A record so "did the options change" is a plain <c>with</c> compare.
* </summary>
*/
public sealed record SceneOptions
{
	/** <summary>
	* Default angle exaggeration: the two angles are ~10° etc., all drawn from the φ centre,
	* and their covered sectors / degrees cues overlap at true scale; ×5 separates them visibly.
	* </summary>
	*/
	public const double DefaultAngleFactor = 5.0;

	/** <summary>The init-only property backing field for <see cref="AngleFactor" />. Defaults: 5; 1 = true scale, no faking.</summary> */
	private readonly double angleFactor = DefaultAngleFactor;

	/** <summary>The init-only property backing field for <see cref="ShowR1" />. Defaults to: true.</summary> */
	private readonly bool showR1 = true;

	/** <summary>The init-only property backing field for <see cref="ShowR2" />. Defaults to: true.</summary> */
	private readonly bool showR2 = true;

	/** <summary>The init-only property backing field for <see cref="ShowAlpha" />. Defaults to: true.</summary> */
	private readonly bool showAlpha = true;

	/** <summary>The init-only property backing field for <see cref="ShowIlluminatedLength" />. Defaults to: true.</summary> */
	private readonly bool showIlluminatedLength = true;

	/** <summary>The init-only property backing field for <see cref="ShowApparentFocus" />. Defaults to: true.</summary> */
	private readonly bool showApparentFocus = true;

	/** <summary>The init-only property backing field for <see cref="ShowSollerAperture" />. Defaults to: true.</summary> */
	private readonly bool showSollerAperture = true;

	/** <summary>The init-only property backing field for <see cref="ShowThetaAngle" />. Defaults to: true.</summary> */
	private readonly bool showThetaAngle = true;

	/** <summary>The init-only property backing field for <see cref="ShowOmegaAngle" />. Defaults to: true.</summary> */
	private readonly bool showOmegaAngle = true;

	/** <summary>The init-only property backing field for <see cref="FrontMapQuantity" />. Defaults to the enum's zero value.</summary> */
	private readonly FrontMapQuantity frontMapQuantity;

	/** <summary>True scale, no faking.</summary> */
	public static SceneOptions TrueScale { get; } = new SceneOptions { AngleFactor = 1.0 };

	/** <summary>The requested angle exaggeration; see <see cref="EffectiveAngleFactor" /> for the value a render applies.</summary> */
	public double AngleFactor { get => angleFactor; init => angleFactor = value; }

	/**
	* <summary>
	* What the scene colours the front-mirror bundle by — on the rays (<see cref="TraceBundle.StatusColoured" />)
	* and on the mirror's lenses (<see cref="TraceMap.StatusColoured" />). Session-only, like
	* <see cref="AngleFactor" />.
	* </summary>
	*/
	public FrontMapQuantity FrontMapQuantity { get => frontMapQuantity; init => frontMapQuantity = value; }

	/**
	* <summary>
	* The soft measurement radius, R1 - the specimen size the full-divergence beam just
	* illuminates, drawn as a dashed circle about φ. Defaults to: shown.
	* </summary>
	*/
	public bool ShowR1 { get => showR1; init => showR1 = value; }

	/**
	* <summary>
	* The hard measurement radius, R2 - the detector axis, drawn dotted about φ on top of the
	* <see cref="ShowAlpha" /> sector. Defaults to: shown.
	* </summary>
	*/
	public bool ShowR2 { get => showR2; init => showR2 = value; }

	/**
	* <summary>
	* The equatorial full-divergence angle α·K2·K3, drawn as a filled sector between R1 and R2.
	* Defaults to: shown.
	* </summary>
	*/
	public bool ShowAlpha { get => showAlpha; init => showAlpha = value; }

	/**
	* <summary>
	* The sampling ray - the dashed from-φ segment of length FullCurrentDiameter·K2·K3/DistD from
	* φ towards the detector meeting R1. Defaults to: shown.
	* </summary>
	*/
	public bool ShowIlluminatedLength { get => showIlluminatedLength; init => showIlluminatedLength = value; }

	/**
	* <summary>
	* The ray from the source through the divergence-limiting right boundary - the apparent focus.
	* Defaults to: shown.
	* </summary>
	*/
	public bool ShowApparentFocus { get => showApparentFocus; init => showApparentFocus = value; }

	/**
	* <summary>
	* The Soller aperture as padded finite Soller collimators - short grey stubs at the exit-axis
	* ends of the tube and the detector axes (a finite collimator is a short, heavily padded slit,
	* never the full axis length). Defaults to: shown.
	* </summary>
	*/
	public bool ShowSollerAperture { get => showSollerAperture; init => showSollerAperture = value; }

	/**
	* <summary>
	* The θ arc - the 2·θ filled sector (a doubled copy by default so the coverage reads regardless
	* of θ) from the centred 2·θ body to the right detector axis, with its "θ 19.674°" cue. Defaults
	* to: shown.
	* </summary>
	*/
	public bool ShowThetaAngle { get => showThetaAngle; init => showThetaAngle = value; }

	/**
	* <summary>
	* The ω arc - the ω filled sector between the two tube axes, named "ω" (never "the incidence angle"),
	* with its "ω −0.347°" cue and the arm-height legend. Defaults to: shown.
	* </summary>
	*/
	public bool ShowOmegaAngle { get => showOmegaAngle; init => showOmegaAngle = value; }

	/** <summary>The scene angle exaggeration, resolved: anything but a finite value > 1 (here the default 5) becomes true scale.</summary> */
	public double EffectiveAngleFactor => double.IsFinite(AngleFactor) && AngleFactor > 1.0 ? AngleFactor : 1.0;

	/** <summary>The "Angles ×5" / "True scale" note an exhibit prints, from the factor a render actually applied.</summary> */
	public static string ScaleNoteFor(double applied)
	{
		// The exact comparison holds because EffectiveAngleFactor returns the literal 1.0 for
		// every true-scale case, so passing its result always gives "True scale" there. Any other
		// value is printed as given and is not re-resolved, so 0.5 reads "Angles ×0.5". The
		// invariant culture keeps the decimal point in every locale, so 2.5 prints as "×2.5" and
		// never "×2,5". The "0.##" format drops trailing zeros and rounds to two places, so 5
		// gives "Angles ×5, not to scale" and 3.14159 gives "Angles ×3.14, not to scale".
		return applied != 1.0 ? string.Create(CultureInfo.InvariantCulture, $"Angles ×{applied:0.##}, not to scale") : "True scale";
	}
}
