namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// A computed background and the background-subtracted pattern it defines.
/// </summary>
public sealed class BackgroundResult
{
	/// <summary>
	/// Stored but never exposed by this class.
	/// </summary>
	private readonly double[] x;
	/// <summary>
	/// Holds the derived label (for example "name_bkgsub"); stored without a public getter.
	/// </summary>
	private readonly string label;

	/// <summary>
	/// Estimated background ordinates defined at the result's x values.
	/// </summary>
	public double[] Background
	{
		get;
	}

	/// <summary>
	/// Background-subtracted ordinates defined at the result's x values.
	/// </summary>
	public double[] Corrected
	{
		get;
	}

	/// <summary>
	/// Creates a background result.
	/// </summary>
	/// <param name="x">X-axis values shared by the background and the corrected pattern.</param>
	/// <param name="background">Estimated background ordinates defined at <paramref name="x"/>.</param>
	/// <param name="corrected">Background-subtracted ordinates defined at <paramref name="x"/>.</param>
	/// <param name="label">Label of the corrected pattern.</param>
	public BackgroundResult(double[] x, double[] background, double[] corrected, string label)
	{
		// The arrays are kept by reference, so later changes to them by the caller show through
		// Background and Corrected.
		this.x = x;
		Background = background;
		Corrected = corrected;
		this.label = label;
	}

}
