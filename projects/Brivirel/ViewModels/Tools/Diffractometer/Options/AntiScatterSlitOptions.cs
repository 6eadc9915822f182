/*
 * Immutable anti-scatter slit settings; width and axis distance default to the values of one
 * shared AntiScatterSlit instance.
 */
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>Anti-scatter slit's Options</summary>
public sealed record AntiScatterSlitOptions
{
    private static readonly AntiScatterSlit Library = new ();

    /// <summary>
    /// Has no default, so object initializers must set it.
    /// </summary>
    public required bool IsOn { get; init; }
    
    public double WidthMm { get; init; } = Library.WidthMm;

    public double DistanceToAxisMm { get; init; } = Library.DistanceToAxisMm;
}
