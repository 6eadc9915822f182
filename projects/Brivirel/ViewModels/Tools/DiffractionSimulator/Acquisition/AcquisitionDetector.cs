/*
 * Detector geometries for acquisition in the diffraction simulator: point, linear or area.
 */
namespace Brivirel.ViewModels.Tools.DiffractionSimulator.Acquisition;

public enum AcquisitionDetector
{
    Point,
    Linear,
    Area,
}
