/*
 * Enumerations naming the background-subtraction methods and the function shapes selectable for a
 * custom background.
 */
namespace Brivirel.Models.DiffractogramProcessing;

public enum BackgroundMethod
{
    Arpls,
    Snip,
    Polynomial,
    Pdf,
    Custom
}

public enum CustomBackgroundFunction
{
    Chebyshev,
    Polynomial,
    CosineFourier,
    FreeForm
}
