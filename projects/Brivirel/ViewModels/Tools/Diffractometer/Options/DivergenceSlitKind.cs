/*
 * Whether the divergence slit is fixed or automatic.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

public enum DivergenceSlitKind
{
    Fixed,
    Automatic,
}
