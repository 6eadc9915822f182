namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>A millimetre-space XY coordinate. Each renderer converts it to its
/// own units.
///
/// <para>A plain value, not a UI framework point: the ViewModel gains no UI
/// dependency just to describe a picture.</para></summary>
public readonly record struct ScenePoint(double X, double Y);
