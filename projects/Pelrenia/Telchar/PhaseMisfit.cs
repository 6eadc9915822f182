namespace Pelrenia.Telchar;

/// <summary>
/// How badly one phase is fitted in one refinement: the summed
/// observed-minus-calculated intensity over its diffraction peaks, <b>in units
/// of the counting error</b>, plus the worst peak's position and score, the
/// largest relative miss, and whether the misses go both ways.
/// </summary>
internal readonly record struct PhaseMisfit(
	int PhaseIndex,
	double Score,
	double WorstPosition,
	double WorstSigma,
	double MaxRelative,
	bool TwoSided);
