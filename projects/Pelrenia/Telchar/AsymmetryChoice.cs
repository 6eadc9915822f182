using System.Globalization;

namespace Pelrenia.Telchar;

/// <summary>One candidate asymmetry function and its refinement.</summary>
/// <param name="Name">The candidate's name.</param>
/// <param name="ParameterCount">The number of parameters the candidate refines.</param>
/// <param name="Chi2">The χ² of the candidate's refinement.</param>
/// <param name="Ssr">The weighted residual sum of squares of the candidate's refinement.</param>
/// <param name="Veto">Why the candidate was vetoed, or <c>null</c>.</param>
/// <param name="Failed">Whether the refinement failed.</param>
internal sealed record AsymmetryCandidate(
	string Name,
	int ParameterCount,
	double Chi2,
	double Ssr,
	string? Veto,
	bool Failed);

/// <summary>One candidate asymmetry function, measured against the refinement that preceded it.</summary>
/// <param name="Candidate">The candidate and its measured refinement.</param>
/// <param name="DeltaChi2">How much <b>lower</b> the candidate's weighted residual sum of squares is than the baseline's.</param>
/// <param name="DeltaBic">The evidence for the extra parameters, from <see cref="TelcharCorrectionOrder.DeltaBic"/>.
/// Positive is what pays for the candidate.</param>
/// <param name="Gain">The relative χ² reduction, Δχ² / baseline-χ².</param>
/// <param name="Eligible">Whether the candidate may be chosen.</param>
/// <param name="Reason">Why it was not, or <c>"eligible"</c>.</param>
internal sealed record AsymmetryCandidateMeasure(
	AsymmetryCandidate Candidate,
	double DeltaChi2,
	double DeltaBic,
	double Gain,
	bool Eligible,
	string Reason);

/// <param name="ChosenIndex">The candidate that was chosen, or <c>-1</c>.</param>
internal sealed record AsymmetryChoiceDecision(int ChosenIndex, IReadOnlyList<AsymmetryCandidateMeasure> Measures)
{
	/// <summary>
	/// The index stays -1 when nothing is eligible, including when there are no candidates.
	/// </summary>
	public AsymmetryCandidateMeasure? Chosen => ChosenIndex < 0 ? null : Measures[ChosenIndex];
}

/// <summary>
/// The decision of which asymmetry function, if any, to carry into the report.
/// </summary>
internal static class TelcharAsymmetryChoice
{
	/// <param name="baselineSsr">The weighted residual sum of squares of the report's refinement.</param>
	/// <param name="baselineChi2">Its χ².</param>
	/// <param name="points">The number of points in the transient.</param>
	/// <param name="candidates">The measured candidates.</param>
	/// <param name="gainThreshold">The minimum χ² reduction, relative to the baseline.</param>
	public static AsymmetryChoiceDecision Decide(
		double baselineSsr, double baselineChi2, int points, IReadOnlyList<AsymmetryCandidate> candidates, double gainThreshold)
	{
		ArgumentNullException.ThrowIfNull(candidates);

		List<AsymmetryCandidateMeasure> measures = new(candidates.Count);
		int chosen = -1;

		foreach (AsymmetryCandidate candidate in candidates)
		{
			double dSsr = baselineSsr - candidate.Ssr;
			double dBic = TelcharCorrectionOrder.DeltaBic(dSsr, candidate.ParameterCount, points);
			// For example, a baseline χ² of 2.0 and a candidate χ² of 1.5 give a gain of 0.25,
			// which passes a threshold of 0.1.
			double gain = (baselineChi2 - candidate.Chi2) / baselineChi2;

			// Checks run in this order and only the first failing one is reported, so a failed or
			// vetoed candidate never reports its gain or ΔBIC. The negated comparisons also reject
			// a NaN gain or ΔBIC, such as a gain of 0/0 when both χ² values are zero.
			string reason = candidate.Failed ? "the refinement failed"
				: candidate.Veto is not null ? $"vetoed: {candidate.Veto}"
				: candidate.ParameterCount <= 0 ? "no refined parameter"
				: double.IsNaN(candidate.Chi2) || double.IsNaN(candidate.Ssr) ? "no valid χ²"
				: !(gain >= gainThreshold) ? $"gain below {gainThreshold:P0}"
				: !(dBic > 0) ? "does not pay for its parameters"
				: "eligible";

			// Eligibility is read back from the reason text, so the final branch above must yield
			// exactly this string.
			bool eligible = reason == "eligible";
			measures.Add(new AsymmetryCandidateMeasure(candidate, dSsr, dBic, gain, eligible, reason));

			// The comparison is strict, so on equal ΔBIC the earlier candidate stays chosen.
			if (eligible && (chosen < 0 || dBic > measures[chosen].DeltaBic))
			{
				// Every candidate adds exactly one measure, so this index is also the candidate's
				// index in the input list.
				chosen = measures.Count - 1;
			}
		}

		return new AsymmetryChoiceDecision(chosen, measures);
	}

	/// <summary>One candidate measured against the refinement it was measured against, spelled out.</summary>
	public static string Describe(AsymmetryCandidateMeasure m, double baselineChi2) =>
		string.Create(CultureInfo.InvariantCulture, $"{m.Candidate.Name}: χ² {baselineChi2:G6} → {m.Candidate.Chi2:G6} ({m.Gain:P1}), Δχ² {m.DeltaChi2:G4} with ") +
		string.Create(CultureInfo.InvariantCulture, $"{m.Candidate.ParameterCount} parameter(s), ΔBIC {m.DeltaBic:G4}: ") +
		(m.Eligible ? "eligible" : "not eligible (" + m.Reason + ")");
}
