/*
 * Detector choice in the diffractometer options: point or linear.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

public enum DetectorKind
{
    Point,
    Linear,
}
