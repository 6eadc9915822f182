/*
 * Immutable records that carry a correction's parameter count and its fit statistics without it,
 * the deltas measured for it with a keep flag, and an overall decision with an optional fall-back
 * reason.
 */
namespace Pelrenia.Telchar;

internal sealed record CorrectionContribution(
	string Name,
	int ParameterCount,
	double Chi2Without,
	double SsrWithout,
	double Threshold,
	bool ThresholdAfterGrowth = false
);

internal sealed record CorrectionMeasure(
	CorrectionContribution Correction,
	double DeltaChi2,
	double DeltaBic,
	double DeltaChi2PerParameter,
	double HamiltonR,
	double MarginalGain,
	bool Kept,
	bool ThresholdPending = false
);

internal sealed record CorrectionOrderDecision(
	bool FallBack,
	string? FallBackReason,
	IReadOnlyList<CorrectionMeasure> Measures
);
