/*
 * How sample attenuation is given: none, linear, or by mass and density.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

public enum SampleAttenuationKind
{
    None,
    Linear,
    MassAndDensity,
}
