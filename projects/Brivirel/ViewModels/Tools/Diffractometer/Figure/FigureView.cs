/*
 * View used for a diffractometer figure: equatorial, axial or detector front.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Figure;

public enum FigureView
{
    Equatorial,
    Axial,
    DetectorFront,
}
