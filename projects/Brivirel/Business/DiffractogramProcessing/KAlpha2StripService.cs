/*
 * Strips the Kα2 component from an x/y pattern as a background task. StripAsync checks its
 * arguments and then runs the synchronous Strip on the thread pool. Strip picks the method named
 * in the request, calls the matching IPelreniaServices routine and checks the GOSResult it
 * returns. The curves are then wrapped in a KAlpha2StripResult named after the label with
 * "_kstrip" appended. Any failure of the service surfaces as an InvalidOperationException on the
 * returned task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;
using Brivirel.Models.DiffractogramProcessing;
using Pelrenia.Services;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Strips the Kα2 component of a pattern through <see cref="IPelreniaServices"/>: by Rachinger's
/// subtraction, or by the penalized piecewise-polynomial fit (PCLM).
/// </summary>
public sealed class KAlpha2StripService : IKAlpha2StripService
{
	private readonly IPelreniaServices pelreniaServices;

	public KAlpha2StripService(IPelreniaServices? pelreniaServices = null)
	{
		// When no service is injected, the class builds its own PelreniaServices.
		this.pelreniaServices = pelreniaServices ?? new PelreniaServices();
	}

	public Task<KAlpha2StripResult> StripAsync(
		double[] x, double[] y, string label, KAlpha2StripRequest request,
		IProgress<string>? progress = null, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(x);
		ArgumentNullException.ThrowIfNull(y);
		ArgumentNullException.ThrowIfNull(request);
		// Because the token is passed to Task.Run, a token that is already cancelled yields a
		// cancelled task and Strip never starts.
		return Task.Run(() => Strip(x, y, label, request, progress, cancellationToken), cancellationToken);
	}

	private KAlpha2StripResult Strip(
		double[] x, double[] y, string label, KAlpha2StripRequest request,
		IProgress<string>? progress, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		// A blank label becomes "pattern", so the result is named "pattern_kstrip".
		string baseName = string.IsNullOrWhiteSpace(label) ? "pattern" : label;
		progress?.Report("Stripping Kα2 from \"" + baseName + "\"…");

		KAlpha2StripResult result;
		// Any method other than Rachinger takes the PCLM branch.
		if (request.Method == KStripMethod.Rachinger)
		{
			GOSResult res = pelreniaServices.StripKAlpha2Rachinger(x, y, request.Lambda1, request.Lambda2, request.Tau);
			// The service may fail or may return an unexpected object type. The error message
			// falls back from the service message, to the exception message, to fixed text.
			if (!res.Success || res.Object is not KStripServices.RachingerResult rachinger)
				throw new InvalidOperationException(res.Message ?? res.Exception?.Message ?? "Kα2 strip failed.");
			// Rachinger's subtraction smooths nothing: the Kα1 curve stands as the smoothed one.
			result = new KAlpha2StripResult(x, rachinger.KAlpha1, rachinger.KAlpha2, rachinger.KAlpha1, request.Lambda1, baseName + "_kstrip");
		}
		else
		{
			GOSResult res = pelreniaServices.StripKAlpha2(
				x, y, request.Lambda1, request.Lambda2, request.Tau, request.Degree, request.Segments, request.Penalty);
			if (!res.Success || res.Object is not KStripServices.KAlpha2Result pclm)
				throw new InvalidOperationException(res.Message ?? res.Exception?.Message ?? "Kα2 strip failed.");
			// Unlike the Rachinger branch, this one reports the wavelength returned by the fit
			// (pclm.Lambda) rather than request.Lambda1.
			result = new KAlpha2StripResult(x, pclm.KAlpha1, pclm.KAlpha2, pclm.Smoothed, pclm.Lambda, baseName + "_kstrip");
		}

		// Cancellation is checked only before and after the service call; the call itself is not
		// interrupted.
		ct.ThrowIfCancellationRequested();
		progress?.Report("Done.");
		return result;
	}
}
