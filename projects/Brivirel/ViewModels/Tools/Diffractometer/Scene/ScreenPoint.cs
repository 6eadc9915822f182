/*
 * Pixel coordinates, as produced by WorldToScreen, with Y growing downward.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;
public readonly record struct ScreenPoint(double X, double Y);
