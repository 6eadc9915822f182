namespace Pelrenia.SearchMatch.Contracts;

/// <summary>
/// Uma linha do padrao: distancia interplanar e intensidade.
/// </summary>
public readonly record struct SearchMatchLine(double D, double Intensity);

public sealed class SearchMatchOptions
{
	/// <summary>
	/// Default is a single shared instance with settable properties, so changing it changes the
	/// options for every caller that uses Default.
	/// </summary>
	public static SearchMatchOptions Default { get; } = new();

	/// <summary>Tolerancia maxima em 2-theta para considerar casamento (graus).</summary>
	public double TwoThetaToleranceDeg { get; set; } = 0.3;

	/// <summary>
	/// How many of the strongest experimental peaks are used to preselect candidates before full
	/// scoring.
	/// </summary>
	public int PreselectStrongestPeaks { get; set; } = 5;

	/// <summary>
	/// Reflexivas com intensidade relativa acima deste fraction do maximo penalizam
	/// se faltarem no experimental, ja que se esperaria que aparecessem.
	/// </summary>
	public double MissingPeakIntensityThreshold { get; set; } = 0.25;

	/// <summary>
	/// Weights of the figure-of-merit terms; with the defaults, experimental coverage counts four
	/// times as much as intensity agreement.
	/// </summary>
	public double CoverageWeight { get; set; } = 1.0;
	public double PositionWeight { get; set; } = 1.0;
	public double IntensityWeight { get; set; } = 0.5;
	public double ExperimentalWeight { get; set; } = 2.0;
	public double MissingPeakPenaltyWeight { get; set; } = 1.5;

	/// <summary>
	/// Quantos dos picos mais fortes (ordenados por intensidade) da reflexiva precisam ser casados.
	/// </summary>
	public int RequiredPeakTopN { get; set; } = 3;
}

/// <summary>
/// O escore de correspondencia de um candidato e seus termos.
/// </summary>
public sealed record SearchMatchScore(
	double FigureOfMerit,
	double Coverage,
	double PositionQuality,
	double IntensityQuality,
	int MatchedLines,
	int CandidateLinesInWindow,
	double MissingStrongIntensity,
	double ExperimentalExplained)
{
	/// <summary>
	/// Shared all-zero score for a candidate with no matched lines.
	/// </summary>
	public static SearchMatchScore Zero { get; } = new(0, 0, 0, 0, 0, 0, 0, 0);
}
