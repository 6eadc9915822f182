/*
 * Validates a pattern sampled on twoTheta and calls one of four baseline estimators, chosen by
 * options.Method. It returns that baseline with the residual of intensity minus baseline. A null
 * options uses the record's defaults. The polynomial and Pdf estimators also receive the twoTheta
 * axis, while Arpls and Snip see only the intensities.
 */
using BaseLibrary.Math;
using Pelrenia.Math;

namespace Pelrenia.Services;

public static class BackgroundServices
{
	public static BackgroundResult RemoveBackground(double[] twoTheta,
													double[] intensity,
													BackgroundOptions? options = null)
	{
		ArgumentNullException.ThrowIfNull(twoTheta);
		ArgumentNullException.ThrowIfNull(intensity);
		options ??= new BackgroundOptions();
		// The length mismatch is checked before the minimum length, so mismatched arrays always
		// report that error first.
		if (twoTheta.Length != intensity.Length)
			throw new ArgumentException("twoTheta e intensity devem ter o mesmo tamanho.");
		if (twoTheta.Length < 4)
			throw new ArgumentException("Padrão muito curto.", nameof(twoTheta));
		int n = twoTheta.Length;
		double[] baseline, corrected;
		switch (options.Method)
		{
			case BackgroundMethod.Arpls:
				baseline = BaselineMethods.Arpls(intensity,
												 options.ArplsLambda,
												 options.ArplsRatio,
												 options.ArplsMaxIterations,
												 options.DifferenceOrder);
				break;
			case BackgroundMethod.Snip:
				baseline = BaselineMethods.Snip(intensity,
												options.SnipMaxHalfWindow);
				break;
			case BackgroundMethod.Polynomial:
				baseline = BaselineMethods.PolynomialIterative(twoTheta,
															   intensity,
															   options.PolynomialDegree,
															   options.PolynomialMaxIterations);
				break;
			case BackgroundMethod.Pdf:
				baseline = BaselineMethods.Pdf(twoTheta,
											   intensity,
											   options.Wavelength,
											   options.RCut,
											   options.RPoints,
											   options.UniformQPoints,
											   options.UseLorchWindow,
											   options.PdfIterations);
				break;
			// An enum value outside the four handled cases, such as a cast integer, throws here
			// rather than leaving baseline unassigned.
			default:
				throw new ArgumentOutOfRangeException(
					nameof(options),
					$"Modelo de background desconhecido: {options.Method}.");
		}
		corrected = new double[n];
		// The subtraction runs over the n input points, and negative residuals are kept where the
		// baseline exceeds the data.
		for (int k = 0; k < n; k++)
			corrected[k] = intensity[k] - baseline[k];
		return new BackgroundResult(baseline, corrected);
	}
}
