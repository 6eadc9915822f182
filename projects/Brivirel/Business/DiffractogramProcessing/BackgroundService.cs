using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;
using Pelrenia.Services;
using Pelrenia.Telchar;
using Brivirel.Models.DiffractogramProcessing;
using BackgroundResult = Brivirel.Models.DiffractogramProcessing.BackgroundResult;
using BackgroundMethod = Brivirel.Models.DiffractogramProcessing.BackgroundMethod;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Computes a diffractogram background through Pelrenia.Services and fits background
/// functions through Telchar.
/// </summary>
public sealed class BackgroundService : IBackgroundService
{
	private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	private readonly IPelreniaServices pelreniaServices;
	private ITelchar? telchar;

	/// <summary>
	/// Creates a background service.
	/// </summary>
	public BackgroundService(IPelreniaServices? pelreniaServices = null, ITelchar? telchar = null)
	{
		// Without an injected service a new PelreniaServices instance is created for each
		// BackgroundService.
		this.pelreniaServices = pelreniaServices ?? new PelreniaServices();
		// A null Telchar is created lazily on the first fit and then reused for the service's
		// lifetime.
		this.telchar = telchar;
	}

	/// <summary>
	/// File name under which a background is written to the work folder.
	/// </summary>
	/// <param name="sourceFileName">The diffractogram's original file name.</param>
	public static string BaselineFileName(string sourceFileName)
	{
		string stem = Path.GetFileNameWithoutExtension(sourceFileName);
		// A path with no usable file name still gives a valid name, "pattern_background.xye".
		if (string.IsNullOrWhiteSpace(stem)) stem = "pattern";
		return stem + "_background.xye";
	}

	/// <summary>
	/// Estimates the background of a diffractogram and the background-subtracted pattern it defines.
	/// </summary>
	/// <param name="x">X-axis values.</param>
	/// <param name="y">Diffractogram ordinates.</param>
	/// <param name="label">Label of the diffractogram; the corrected-pattern label is derived from it.</param>
	/// <param name="request">Extraction parameters.</param>
	/// <param name="progress">Receives status messages.</param>
	/// <param name="cancellationToken">Cancels the extraction.</param>
	/// <returns>The background, the corrected pattern, and the corrected pattern's label.</returns>
	public Task<BackgroundResult> ExtractAsync(
		double[] x, double[] y, string label, BackgroundRequest request,
		IProgress<string>? progress = null, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(x);
		ArgumentNullException.ThrowIfNull(y);
		ArgumentNullException.ThrowIfNull(request);
		// The token only stops the task from starting; once it runs, cancellation is checked
		// before and after the Pelrenia call, which itself cannot be interrupted.
		return Task.Run(
			() => Extract(x, y, label, request, progress, cancellationToken),
			cancellationToken);
	}

	private BackgroundResult Extract(
		double[] x, double[] y, string label, BackgroundRequest request,
		IProgress<string>? progress, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		string baseName = string.IsNullOrWhiteSpace(label) ? "pattern" : label;
		progress?.Report($"Extracting background \"{baseName}\" ({request.Method})…");

		GOSResult res = pelreniaServices.RemoveBackground(x, y, ToOptions(request));
		ct.ThrowIfCancellationRequested();
		// Both a reported failure and a result object of an unexpected type become one exception,
		// so callers handle a single failure path.
		if (!res.Success || res.Object is not Pelrenia.Services.BackgroundResult result)
			throw new InvalidOperationException(
				res.Message ?? res.Exception?.Message ?? "Background extraction failed.");

		progress?.Report("Done.");
		return new BackgroundResult(x, result.Background, result.Corrected, baseName + "_bkgsub");
	}

	private static BackgroundOptions ToOptions(BackgroundRequest request)
	{
		var options = new BackgroundOptions
		{
			Method = request.Method switch
			{
				BackgroundMethod.Arpls => Pelrenia.Services.BackgroundMethod.Arpls,
				BackgroundMethod.Snip => Pelrenia.Services.BackgroundMethod.Snip,
				BackgroundMethod.Polynomial => Pelrenia.Services.BackgroundMethod.Polynomial,
				_ => Pelrenia.Services.BackgroundMethod.Pdf,
			},
			ArplsLambda = request.ArplsLambda,
			SnipMaxHalfWindow = request.SnipMaxHalfWindow,
			PolynomialDegree = request.PolynomialDegree,
			Wavelength = request.Wavelength,
			RCut = request.RCut,
			RPoints = request.RPoints,
			UseLorchWindow = request.UseLorchWindow,
		};
		return options;
	}

	/// <summary>
	/// Writes a computed background (<c>X Background</c> columns) to the work folder.
	/// </summary>
	/// <param name="workFolder">Folder the file is written to.</param>
	/// <param name="sourceFileName">The diffractogram's original file name.</param>
	/// <param name="x">X-axis values.</param>
	/// <param name="background">Background ordinates defined at <paramref name="x"/>.</param>
	/// <param name="cancellationToken">Cancels the write.</param>
	/// <returns>The written file's name, relative to <paramref name="workFolder"/>.</returns>
	public Task<string> SaveBaselineAsync(
		string workFolder, string sourceFileName, double[] x, double[] background,
		CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(workFolder);
		ArgumentNullException.ThrowIfNull(x);
		ArgumentNullException.ThrowIfNull(background);
		return Task.Run(() =>
		{
			cancellationToken.ThrowIfCancellationRequested();
			string fileName = BaselineFileName(sourceFileName);
			// An existing baseline for the same source name is overwritten.
			File.WriteAllText(Path.Combine(workFolder, fileName), BuildTwoColumn(x, background));
			return fileName;
		}, cancellationToken);
	}

	/// <summary>
	/// Fits a Chebyshev background function through a baseline.
	/// </summary>
	/// <param name="workFolder">Folder the baseline file is staged in.</param>
	/// <param name="x">X-axis values (abscissa points of the background model).</param>
	/// <param name="background">Background ordinates defined at <paramref name="x"/>.</param>
	/// <param name="label">Label of the computed background.</param>
	/// <param name="progress">Receives status messages.</param>
	/// <param name="cancellationToken">Cancels the fit.</param>
	/// <returns>The fit result.</returns>
	public Task<ChebyshevFitResult> FitChebyshevAsync(
		string workFolder, double[] x, double[] background, string label,
		IProgress<string>? progress = null, CancellationToken cancellationToken = default)
		=> FitFunctionAsync(workFolder, x, background, "Chebyshev", "chebyshev_bg_", label, progress, cancellationToken);

	/// <summary>
	/// Fits a Chebyshev, polynomial or cosine function through marked background points,
	/// reusing the profile-fit background builders.
	/// </summary>
	/// <param name="workFolder">Folder the staging file is written to.</param>
	/// <param name="pointsX">Marked abscissa values.</param>
	/// <param name="pointsY">Marked ordinate values.</param>
	/// <param name="function">The custom background function family.</param>
	/// <param name="label">Diffractogram label for status messages.</param>
	/// <param name="progress">Receives status messages.</param>
	/// <param name="cancellationToken">Cancels the fit.</param>
	/// <returns>The fit result.</returns>
	public Task<ChebyshevFitResult> FitCustomFunctionAsync(
		string workFolder, double[] pointsX, double[] pointsY,
		CustomBackgroundFunction function, string label,
		IProgress<string>? progress = null, CancellationToken cancellationToken = default)
	{
		// Any value other than Polynomial and CosineFourier is fitted as Chebyshev.
		string functionName = function switch
		{
			CustomBackgroundFunction.Polynomial => "Polynomial",
			CustomBackgroundFunction.CosineFourier => "CosineFourier",
			_ => "Chebyshev",
		};
		return FitFunctionAsync(
			workFolder, pointsX, pointsY, functionName, "custombg_", label,
			progress, cancellationToken);
	}

	/// <summary>
	/// Runs a user-written Telchar inscription with a fresh refinement memory and returns its
	/// result as the fitted function. Without a leading Data/Experimental block in the
	/// inscription, the marked points are staged into a file and a Data block naming it is
	/// prepended; the staged file's name is removed from the result.
	/// </summary>
	/// <param name="workFolder">Folder the staging file and refinement memory live in.</param>
	/// <param name="pointsX">Marked abscissa values.</param>
	/// <param name="pointsY">Marked ordinate values.</param>
	/// <param name="inscription">The multi-line inscription body.</param>
	/// <param name="label">Diffractogram label for status messages.</param>
	/// <param name="progress">Receives status messages.</param>
	/// <param name="cancellationToken">Cancels the fit.</param>
	/// <returns>The fit result.</returns>
	public async Task<ChebyshevFitResult> FitCustomInscriptionAsync(
		string workFolder, double[] pointsX, double[] pointsY,
		string inscription, string label,
		IProgress<string>? progress = null, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(workFolder);
		ArgumentNullException.ThrowIfNull(pointsX);
		ArgumentNullException.ThrowIfNull(pointsY);
		cancellationToken.ThrowIfCancellationRequested();

		string body = (inscription ?? string.Empty).Trim();
		if (string.IsNullOrWhiteSpace(body))
			return new ChebyshevFitResult(null, false, "The inscription is empty.");

		// A Data/Experimental block in the body is the data source; without one, the marked
		// points are staged into a file and a Data block is prepended.
		bool hasDataBlock = StartsWithDataBlock(body);
		string? fileName = null, path = null;
		string script;
		if (hasDataBlock)
		{
			script = body + "\n";
		}
		else
		{
			// Marked points are only checked when they are needed; a script that brings its own
			// Data block runs even with no points marked.
			if (Math.Min(pointsX.Length, pointsY.Length) < 2)
				return new ChebyshevFitResult(
					null, false, "Mark at least two background points (or include a Data/Experimental block in the inscription).");
			// A GUID name keeps simultaneous fits from writing over each other's staging file in
			// the shared work folder.
			fileName = "custombg_" + Guid.NewGuid().ToString("N") + ".xy";
			path = Path.Combine(workFolder, fileName);
			File.WriteAllText(path, BuildTwoColumn(pointsX, pointsY));
			var inline = new StringBuilder("Data \"").Append(fileName).Append("\"\n");
			// Each user line is indented with a tab so that it sits inside the prepended Data
			// block; carriage returns are stripped so that CRLF input gives clean lines.
			foreach (string line in body.Split('\n'))
				inline.Append('\t').Append(line.TrimEnd('\r')).Append('\n');
			script = inline.ToString();
		}

		progress?.Report("Optimizing custom inscription…");
		try
		{
			// The lazily created Telchar is stored on the instance, so it is shared across calls;
			// the refinement memory is reset on every run so that a previous fit does not seed
			// this one.
			ITelchar runner = telchar ?? (telchar = new Telchar());
			runner.SetWorkFolder(workFolder, "Custom background");
			runner.ResetRefinementMemory();
			GOSResult res = await runner.RunAsync(
				script,
				TelcharRunOptions.Default with
				{
					MaxSteps = 16,
					Progress = TelcharMessageTextProgress.For(progress),
				},
				cancellationToken).ConfigureAwait(false);

			// When Telchar returns no string the submitted script itself is used as the result.
			string outcome = res.Object as string ?? script;
			if (fileName is not null)
				outcome = outcome.Replace(fileName, string.Empty);
			if (string.IsNullOrWhiteSpace(outcome))
				return new ChebyshevFitResult(null, false, res.Message ?? "Optimization produced no result.");

			progress?.Report("Done.");
			string functionLine = outcome.Trim('\r', '\n');
			return new ChebyshevFitResult(functionLine, true, res.Success ? null : res.Message);
		}
		finally
		{
			if (path is not null)
			{
				// Failure to delete the staging file is ignored so that it cannot replace the fit
				// result or hide an exception already thrown.
				try { File.Delete(path); } catch { }
			}
		}
	}

	private static bool StartsWithDataBlock(string body)
	{
		foreach (string line in body.Split('\n'))
		{
			string trimmed = line.Trim();
			if (trimmed.Length == 0 || trimmed.StartsWith("//", StringComparison.Ordinal))
				continue;
			return StartsWithKeyword(trimmed, "Data")
				|| StartsWithKeyword(trimmed, "Experimental");
		}
		return false;
	}

	/// <summary>
	/// Requires a word boundary, so "Database" does not match "Data" while "data(" and "DATA" do.
	/// </summary>
	private static bool StartsWithKeyword(string line, string keyword)
		=> line.StartsWith(keyword, StringComparison.OrdinalIgnoreCase)
			&& (line.Length == keyword.Length || !char.IsLetterOrDigit(line[keyword.Length]));

	private async Task<ChebyshevFitResult> FitFunctionAsync(
		string workFolder, double[] x, double[] y, string functionName, string fileNamePrefix,
		string label, IProgress<string>? progress, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(workFolder);
		ArgumentNullException.ThrowIfNull(x);
		ArgumentNullException.ThrowIfNull(y);
		cancellationToken.ThrowIfCancellationRequested();

		string baseName = string.IsNullOrWhiteSpace(label) ? "baseline" : label;
		progress?.Report($"Fitting {functionName} to \"{baseName}\"…");

		// Stage a two-column x y file in the work folder; Telchar resolves it by its bare name.
		int n = Math.Min(x.Length, y.Length);
		// For example, 5 x values with 3 y values count as 3 points; only the first three pairs
		// are written.
		if (n < 2)
			return new ChebyshevFitResult(null, false, "At least two points are required to fit a " + functionName + ".");
		double sum = 0;
		for (int i = 0; i < n; i++) sum += y[i];
		// The mean of the ordinates seeds the fit, for example y = 2, 4, 6 gives 4; since n is at
		// least 2 here, the zero branch is never reached.
		double initialAmplitude = n > 0 ? sum / n : 0.0;

		string fileName = fileNamePrefix + Guid.NewGuid().ToString("N") + ".xy";
		string path = Path.Combine(workFolder, fileName);
		File.WriteAllText(path, BuildTwoColumn(x, y));
		try
		{
			string script = Pelrenia.SearchMatch.ProfileFitScriptBuilder.BuildBackgroundFunctionScript(
				fileName, functionName, initialAmplitude, n);
			ITelchar runner = telchar ?? (telchar = new Telchar());
			runner.SetWorkFolder(workFolder, functionName + " background");
			runner.ResetRefinementMemory();
			GOSResult res = await runner.RunAsync(
				script,
				TelcharRunOptions.Default with
				{
					MaxSteps = 16,
					Progress = TelcharMessageTextProgress.For(progress),
				},
				cancellationToken).ConfigureAwait(false);

			// Only the function line is kept from the script Telchar returns; if no line starts
			// with the family name the fit counts as failed.
			string? functionLine = ExtractFunctionLine(res.Object as string ?? script, functionName);
			if (string.IsNullOrWhiteSpace(functionLine))
				return new ChebyshevFitResult(null, false, res.Message ?? functionName + " fit produced no function.");

			progress?.Report("Done.");
			return new ChebyshevFitResult(functionLine.Trim(), true, res.Success ? null : res.Message);
		}
		finally
		{
			try { File.Delete(path); } catch { }
		}
	}

	private static string BuildTwoColumn(double[] x, double[] y)
	{
		int n = Math.Min(x.Length, y.Length);
		var sb = new StringBuilder(n * 16);
		for (int i = 0; i < n; i++)
			sb.Append(x[i].ToString(Inv)).Append(' ').Append(y[i].ToString(Inv)).Append('\n');
		return sb.ToString();
	}

	/// <summary>
	/// The first line of the script that starts with the named function's own token, followed
	/// by a space, a tab or the end of the line.
	/// </summary>
	private static string? ExtractFunctionLine(string script, string functionName)
	{
		foreach (string line in script.Split('\n'))
		{
			string trimmed = line.Trim();
			if (trimmed.StartsWith(functionName, StringComparison.OrdinalIgnoreCase)
				&& (trimmed.Length == functionName.Length || trimmed[functionName.Length] is '\t' or ' '))
				return trimmed;
		}
		return null;
	}
}
