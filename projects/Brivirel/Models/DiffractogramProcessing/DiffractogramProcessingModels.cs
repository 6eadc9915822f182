using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>
/// Settings that control what DataHandler.ImportDiffractogramFile
/// should do when loading a diffractogram from the specified path.
/// Paired with DiffractogramProcessingResults (the output).
/// </summary>
public class DiffractogramProcessingSettings
{
	/// <summary>Whether to apply the NAG-based noise reduction (denoising).</summary>
	public bool ApplyDenoising { get; set; } = true;

	/// <summary>Whether to strip the Kβ peak (Cu K-alpha2 / Mo K-alpha2).</summary>
	public bool ApplyStripKBeta { get; set; } = false;

	/// <summary>
	/// Whether to generate background curve in addition to raw y and denoised resp. k-alphas striped y.
	/// </summary>
	public bool GenerateBackground { get; set; } = false;

	/// <summary>
	/// Whether to correct y and taget thus raw y further so the result is less convoluted. Implies GenerateBackground is true.
	/// </summary>
	public bool ApplyCorrections { get; set; } = false;

	/// <summary>
	/// Whether after all processing, find any Peak values in the toppest data set, which is NOT background if the latter is generated.
	/// </summary>
	public bool FindPeaks { get; set; } = false;

	/// <summary>
	/// Whether to apply profile fitting via Curvefit, which creates sufficient script and runs it against the resulting data set.
	/// It uses background as initial background unless using Curvefit's Chebyshev background type (we need to set background type tag in script to Chebyshev), and initial peaks are Peaks found in this analysis.
	/// </summary>
	public bool FitProfile { get; set; } = false;

	/// <summary>Backend URL that brokers worker selection (defaults to the local host).</summary>
	public string NetworkApiUrl { get; set; } = "http://localhost:41999";

	/// <summary>Returns a debug summary string for logging.</summary>
	public override string ToString()
		=> $"Denoise={ApplyDenoising}, StripKBeta={ApplyStripKBeta}, BG={GenerateBackground}, Correct={ApplyCorrections}, Peaks={FindPeaks}, Fit={FitProfile}";
}

/// <summary>
/// Results returned from DataHandler.ImportDiffractogramFile.
/// Contains the full TDiffractogramFile object plus metadata about the processing that was done.
/// </summary>
public class DiffractogramProcessingResults
{
	/// <summary>The full diffractogram object with all processing applied in-place.</summary>
	[JsonIgnore]
	public DiffractogramFileResult TheEntireDiffractogram { get; set; } = new();

	/// <summary>Whether denoising was performed (false if still raw data).</summary>
	public bool HasDenoising { get; set; }

	/// <summary>Whether Kβ stripping was applied.</summary>
	public bool HasKBetaStripped { get; set; }

	/// <summary>Number of data points after processing.</summary>
	public int ProcessedPointCount { get; set; }

	/// <summary>The 2-theta start and end angles (not grid-snapped).</summary>
	public double StartDegrees { get; set; } = 1.0;

	/// <summary>The 2-theta end angle (not grid-snapped).</summary>
	public double EndDegrees { get; set; } = 75.0;

	/// <summary>Whether background was auto-generated.</summary>
	public bool HasBackground { get; set; }

	/// <summary>Whether corrections were applied to the background.</summary>
	public bool HasCorrectedBackground { get; set; }

	/// <summary>Whether peaks were found in the processed data.</summary>
	public bool HasPeaks { get; set; }

	/// <summary>Whether profile fitting was applied to the processed data.</summary>
	public bool HasProfileFit { get; set; }

	/// <summary>The debug message describing what happened during import.</summary>
	public string DebugMessage { get; set; } = "";
}
