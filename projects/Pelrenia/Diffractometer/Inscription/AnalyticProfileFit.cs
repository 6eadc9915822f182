
namespace Pelrenia.Diffractometer.Inscription;

/// <summary>The values of an analytic profile fit.</summary>
/// <param name="PsVoigt">The six pseudo-Voigt values.</param>
/// <param name="Asymmetry">Which asymmetry correction, if any, the fit applied.</param>
/// <param name="AsymmetryValues">The values of the asymmetry correction.</param>
public sealed record AnalyticProfileValues(
	double[] PsVoigt,
	AsymmetryCorrection Asymmetry,
	double[] AsymmetryValues)
{
	/// <summary>The number of values the pseudo-Voigt carries.</summary>
    public const int PsVoigtParameterCount = 6;

	/// <summary>The number of asymmetry correction values.</summary>
    public const int AsymmetryParameterCount = 3;
}

/// <summary>The outcome of an analytic profile fit: the fitted values and how well they describe the evidence.</summary>
/// <param name="Values">The fitted values.</param>
/// <param name="Chi2">The chi-squared of the fit.</param>
/// <param name="Rwp">The weighted residual against the reference pattern.</param>
/// <param name="Converged">Whether the fit converged.</param>
/// <param name="Warning">Why the fit cannot be trusted to support a claim, or <see langword="null"/> when it can: the fit did not converge, its <see cref="Rwp"/> is above the bar for promotion, or the reference pattern it works against is itself carrying a warning.</param>
/// <param name="AsymmetryRecord">The record of the asymmetry correction.</param>
public sealed record AnalyticProfileFit(
	AnalyticProfileValues Values,
	double Chi2,
	double Rwp,
	bool Converged,
	string? Warning,
	IReadOnlyList<string> AsymmetryRecord);

/// <summary>Why an analytic profile fit cannot be trusted to support a claim.</summary>
public static class AnalyticProfileFitQuality
{
	/// <summary>The highest <see cref="AnalyticProfileFit.Rwp"/> at which a fit supports a claim.</summary>
    public const double MaxRwp = 0.15;

	/// <summary>The warning for a fit that did not converge.</summary>
    public const string DidNotConverge = "The fit did not converge.";

	/// <summary>The warning for a fit whose <see cref="AnalyticProfileFit.Rwp"/> is above the bar for promotion.</summary>
    public static string PoorFit(double rwp) =>
		FormattableString.Invariant($"Poor fit: Rwp {rwp:0.0000} against the reference pattern, above {MaxRwp:0.00}.");

	/// <summary>The warnings a fit carries, or <see langword="null"/> when none applies.</summary>
    public static string? Classify(bool converged, double rwp, IEnumerable<string> referenceWarnings)
	{
		ArgumentNullException.ThrowIfNull(referenceWarnings);

		var warnings = new List<string>();
		// A fit that did not converge gets only the convergence warning, because its Rwp says
		// nothing useful about quality.
		if (!converged)
		{
			warnings.Add(DidNotConverge);
		}
		else if (!(rwp <= MaxRwp))
		{
			warnings.Add(PoorFit(rwp));
		}

		// Reference warnings always follow the fit's own warning, in the order they are given, and
		// duplicates are kept.
		warnings.AddRange(referenceWarnings);
		// With no warnings the result is null, never an empty string. A converged fit with Rwp 0.2
		// and one reference warning "R" gives "Poor fit: Rwp 0.2000 against the reference pattern,
		// above 0.15.; R".
		return warnings.Count == 0 ? null : string.Join("; ", warnings);
	}
}
