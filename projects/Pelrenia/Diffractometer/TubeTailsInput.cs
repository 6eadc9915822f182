namespace Pelrenia.Diffractometer;

/// <param name="LeftTailMm">Length of the left tail in mm.</param>
/// <param name="RightTailMm">Length of the right tail in mm.</param>
/// <param name="RelativeHeight">Tail height relative to the main profile.</param>
public sealed record TubeTailsInput(double LeftTailMm, double RightTailMm, double RelativeHeight);
