/*
 * Immutable settings for RemoveBackground. Method chooses the estimator, and each other property
 * is read only by the branch that uses it. Method has no initialiser, so it holds the enum's
 * default value unless it is set.
 */
namespace Pelrenia.Services;

public sealed record BackgroundOptions
{
	public BackgroundMethod Method { get; init; }
	public double ArplsLambda { get; init; } = 1e5;
	public double ArplsRatio  { get; init; } = 1e-3;
	public int    ArplsMaxIterations { get; init; } = 50;
	public int    SnipMaxHalfWindow  { get; init; } = 40;
	public int    PolynomialDegree   { get; init; } = 5;
	public int    PolynomialMaxIterations { get; init; } = 50;
	public double Wavelength         { get; init; } = 1.5406;
	public double RCut               { get; init; } = 1.0;
	public int    RPoints            { get; init; } = 200;
	public int    UniformQPoints     { get; init; } = 200;
	public bool   UseLorchWindow     { get; init; } = true;
	public int    PdfIterations      { get; init; } = 12;
	/// <summary>
	/// Passed only to the Arpls branch, along with the three Arpls properties.
	/// </summary>
	public int    DifferenceOrder    { get; init; } = 2;
}
