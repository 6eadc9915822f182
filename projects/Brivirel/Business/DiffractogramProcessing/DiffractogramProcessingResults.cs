using System.Collections.Generic;
namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Per-file outputs of a diffractogram-processing session.
/// </summary>
public sealed class DiffractogramProcessingResults
{
	/// <summary>
	/// Per-file outputs.
	/// </summary>
	public List<DiffractogramFileResult> Files
	{
		get;
		// Starts as an empty list so that callers can add to it without a null check.
		set;
	} = new List<DiffractogramFileResult>();
}

/// <summary>
/// Per-file processing outputs: display flags plus the computed arrays, keyed by the file path.
/// </summary>
public sealed class DiffractogramFileResult
{
	/// <summary>
	/// Whether the denoised series has been computed.
	/// </summary>
	public bool HasDenoised
	{
		get;
		// Set separately from DenoisedY; the flag and the array are not kept in step
		// automatically.
		set;
	}

	/// <summary>
	/// Denoised ordinates, or null before the first denoise.
	/// </summary>
	public double[] DenoisedY
	{
		get;
		// Null until first set, despite the non-nullable declaration; it has the same length as
		// the file's x values.
		set;
	}

	/// <summary>
	/// Whether K-alpha-2 removal has been computed.
	/// </summary>
	public bool HasKStripped
	{
		get;
		set;
	}

	/// <summary>
	/// K-alpha-1 component ordinates, or null before the first strip.
	/// </summary>
	public double[] KAlpha1Y
	{
		get;
		set;
	}

	/// <summary>
	/// K-alpha-2 component ordinates, or null before the first strip.
	/// </summary>
	public double[] KAlpha2Y
	{
		get;
		set;
	}

	/// <summary>
	/// Whether the background has been computed.
	/// </summary>
	public bool HasBackground
	{
		get;
		set;
	}

	/// <summary>
	/// Background ordinates, or null before the first background.
	/// </summary>
	public double[] BackgroundY
	{
		get;
		// Stays paired with CorrectedY; both are filled from one background result.
		set;
	}

	/// <summary>
	/// Background-subtracted ordinates, or null before the first background.
	/// </summary>
	public double[] CorrectedY
	{
		get;
		set;
	}

	/// <summary>
	/// Whether peaks have been detected.
	/// </summary>
	public bool HasPeaks
	{
		get;
		set;
	}

	/// <summary>
	/// Detected-peak x positions, or null before the first detection.
	/// </summary>
	public double[] PeakX
	{
		get;
		set;
	}

	/// <summary>
	/// Detected-peak heights above the background.
	/// </summary>
	public double[] PeakHeights
	{
		get;
		// Paired by index with PeakX and PeakFwhm; no default is assigned, so it is null until a
		// detection runs.
		set;
	}

	/// <summary>
	/// Apparent FWHM of each detected peak.
	/// </summary>
	public double[] PeakFwhm
	{
		get;
		set;
	}

	/// <summary>
	/// Whether a profile fit has been computed.
	/// </summary>
	public bool HasProfileFit
	{
		get;
		set;
	}

	/// <summary>
	/// Fit x samples, or null before the first fit.
	/// </summary>
	public double[] FitX
	{
		get;
		set;
	}

	/// <summary>
	/// Fitted curve ordinates.
	/// </summary>
	public double[] FitYc
	{
		get;
		set;
	}

	/// <summary>
	/// Fitted background ordinates.
	/// </summary>
	public double[] FitBackgroundY
	{
		get;
		set;
	}

	/// <summary>
	/// Fitted peak x positions.
	/// </summary>
	public double[] FitPeakX
	{
		get;
		set;
	}

	/// <summary>
	/// Fitted peak heights.
	/// </summary>
	public double[] FitPeakI
	{
		get;
		set;
	}

	/// <summary>
	/// Last inscription used for profile fitting.
	/// </summary>
	public string FitScript
	{
		get;
		set;
	}

	/// <summary>
	/// Absolute file path of the diffractogram.
	/// </summary>
	public string FilePath
	{
		get;
		// Used as the key that ties this entry to its file; defaults to empty rather than null.
		set;
	} = string.Empty;

	/// <summary>
	/// Whether this file is checked in the data tree.
	/// </summary>
	public bool IsSelected
	{
		get;
		set;
	}

	/// <summary>
	/// Weighted R factor of the last fit.
	/// </summary>
	public double FitRwp
	{
		get;
		// NaN marks that no fit has run yet, so a real zero stays distinguishable from that state.
		set;
	} = double.NaN;

	/// <summary>
	/// Reduced Chi-square of the last fit.
	/// </summary>
	public double FitChi2
	{
		get;
		set;
	} = double.NaN;

	/// <summary>
	/// Constructor.
	/// </summary>
	public DiffractogramFileResult()
	{
	}
}
