/*
 * Holds the schematic view's display options as an immutable record, taking most of its default
 * flags from one shared SceneOptions instance.
 */
using Brivirel.ViewModels.Tools.Diffractometer.Scene;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>Optionen der Schematischen Ansicht.</summary>
public sealed record SchematicOptions
{
	/// <summary>
	/// Created once for the type and read only by the constructor to supply default values.
	/// </summary>
	private static readonly SceneOptions Scene = new();

	public SchematicOptions()
	{
		// True scale starts on only when the scene's effective angle factor is exactly 1, while
		// AngleFactor ignores the scene and always starts at 5.
		IsTrueScale = Scene.EffectiveAngleFactor == 1;
		AngleFactor = 5;
		ShowR1 = Scene.ShowR1;
		ShowR2 = Scene.ShowR2;
		ShowAlpha = Scene.ShowAlpha;
		ShowIlluminatedLength = Scene.ShowIlluminatedLength;
		ShowApparentFocus = Scene.ShowApparentFocus;
		ShowSollerAperture = Scene.ShowSollerAperture;
		ShowThetaAngle = Scene.ShowThetaAngle;
		ShowOmegaAngle = Scene.ShowOmegaAngle;
		FrontMapQuantity = Scene.FrontMapQuantity;
		// Values given in an object initializer are set after this constructor runs and replace
		// these defaults.
		IsHeaderExpanded = true;
	}

	public bool IsTrueScale { get; init; }
	public double AngleFactor { get; init; }
	public bool ShowR1 { get; init; }
	public bool ShowR2 { get; init; }
	public bool ShowAlpha { get; init; }
	public bool ShowIlluminatedLength { get; init; }
	public bool ShowApparentFocus { get; init; }
	public bool ShowSollerAperture { get; init; }
	public bool ShowThetaAngle { get; init; }
	public bool ShowOmegaAngle { get; init; }
	public FrontMapQuantity FrontMapQuantity { get; init; }
	/// <summary>
	/// The constructor never sets it, so it keeps its type's default value unless an initializer
	/// sets it.
	/// </summary>
	public SchematicLayout Layout { get; init; }
	public bool IsHeaderExpanded { get; init; }
}
