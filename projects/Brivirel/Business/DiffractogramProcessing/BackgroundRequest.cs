namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Parameters of a diffractogram background extraction.
/// </summary>
public sealed class BackgroundRequest
{
	/// <summary>
	/// Extraction method.
	/// </summary>
	public BackgroundMethod Method
	{
		get;
		set;
	}

	/// <summary>
	/// Lorch window for the aperiodic Fourier-DFT background. Default is rectangular window.
	/// </summary>
	public bool UseLorchWindow
	{
		get;
		set;
	}

	/// <summary>
	/// X-ray wavelength in ångström (CuKα1 by default) for the aperiodic Fourier-DFT method.
	/// </summary>
	public double Wavelength
	{
		get;
		// Kept separate from DiffractogramProcessingSettings.Lambda1, whose default carries one
		// more digit.
		set;
	} = 1.540593;

	/// <summary>
	/// arPLS smoothness λ.
	/// </summary>
	public double ArplsLambda
	{
		get;
		// Passed on unchanged as λ; the settings keep this value as a base-ten exponent, so the
		// default 10⁵ matches an exponent of 5.
		set;
	} = 100000.0;

	/// <summary>
	/// Maximum SNIP half-window.
	/// </summary>
	public int SnipMaxHalfWindow
	{
		get;
		set;
	} = 40;

	/// <summary>
	/// Polynomial degree.
	/// </summary>
	public int PolynomialDegree
	{
		get;
		set;
	} = 5;

	/// <summary>
	/// Maximum distance <c>R</c> for the aperiodic Fourier-DFT background.
	/// </summary>
	public double RCut
	{
		get;
		set;
	} = 1.0;

	/// <summary>
	/// Number of <c>R</c> grid intervals for the aperiodic Fourier-DFT background.
	/// </summary>
	public int RPoints
	{
		get;
		// Only the aperiodic Fourier-DFT method reads this together with RCut and Wavelength; the
		// other methods ignore them.
		set;
	} = 200;

}
