/*
 * Immutable receiving slit settings; width and axial length default to the values of one shared
 * ReceivingSlit instance.
 */
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;


/// <summary>Receiver's slit Options</summary>
public sealed record ReceivingSlitOptions
{
    private static readonly ReceivingSlit Library = new ();

    /// <summary>
    /// Required, with no default.
    /// </summary>
    public required bool IsOn { get; init; }

    public double WidthMm { get; init; } = Library.WidthMm;

    public double AxialLengthMm { get; init; } = Library.AxialLengthMm;
}
