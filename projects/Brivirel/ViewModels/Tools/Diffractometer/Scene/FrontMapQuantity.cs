/*
 * Quantity drawn on the detector-front map: two-theta or chi.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

public enum FrontMapQuantity
{
    TwoTheta,
    Chi,
}
