/*
 * Two value kinds: a two-theta angle in degrees, or its cosine.
 */
namespace Brivirel.Views.Pelrenia;

internal enum MonochromatorCompletionValueKind
{
    TwoThetaDegrees,
    CosineTwoTheta
}
