/*
 * Holds the fitted baseline and the intensity minus that baseline, taken point by point.
 */
namespace Pelrenia.Services;

public sealed record BackgroundResult(double[] Background, double[] Corrected);
