using System;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;
using Brivirel.Models.DiffractogramProcessing;
using Pelrenia.Services;
using Pelrenia.Telchar;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Denoising of an experimental diffractogram through Pelrenia.Services (wavelet,
/// penalized-likelihood or Savitzky-Golay), run off the UI thread.
/// </summary>
public sealed class DiffractogramDenoiseService : IDiffractogramDenoiseService
{
	private readonly IPelreniaServices pelreniaServices;

	/// <summary>
	/// Creates a denoise service.
	/// </summary>
	/// <param name="pelreniaServices">Numeric surface; the configured default when null.</param>
	public DiffractogramDenoiseService(IPelreniaServices? pelreniaServices = null)
	{
		// Without an injected service a new PelreniaServices instance is created for each denoise
		// service.
		this.pelreniaServices = pelreniaServices ?? new PelreniaServices();
	}

	/// <summary>
	/// Denoises a diffractogram with the configured wavelet.
	/// </summary>
	/// <param name="x">X-axis values (raw pattern profile), passed through with the result.</param>
	/// <param name="y">Diffractogram ordinates.</param>
	/// <param name="label">Label of the diffractogram; the denoised-label is derived from it.</param>
	/// <param name="request">Wavelet parameters.</param>
	/// <param name="progress">Receives status messages.</param>
	/// <param name="cancellationToken">Cancels the denoise.</param>
	/// <returns>The denoised diffractogram and the label under which it is stored.</returns>
	public Task<DenoiseResult> DenoiseAsync(
		double[] x, double[] y, string label, DenoiseRequest request,
		IProgress<string>? progress = null, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(x);
		ArgumentNullException.ThrowIfNull(y);
		ArgumentNullException.ThrowIfNull(request);
		// The work runs on the thread pool, so progress reports come from a pool thread unless the
		// IProgress instance marshals them back.
		return Task.Run(
			() => Denoise(x, y, label, request, progress, cancellationToken),
			cancellationToken);
	}

	private DenoiseResult Denoise(
		double[] x, double[] y, string label, DenoiseRequest request,
		IProgress<string>? progress, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		string baseName = string.IsNullOrWhiteSpace(label) ? "pattern" : label;
		progress?.Report("Wavelet denoising \"" + baseName + "\"…");
		// Any family not listed explicitly, the default value among them, maps to Daubechies.
		BaseLibrary.Math.WaveletFamily family = request.Family switch
		{
			WaveletDenoiseFamily.Haar => BaseLibrary.Math.WaveletFamily.Haar,
			WaveletDenoiseFamily.Symlet => BaseLibrary.Math.WaveletFamily.Symlet,
			WaveletDenoiseFamily.Coiflet => BaseLibrary.Math.WaveletFamily.Coiflet,
			_ => BaseLibrary.Math.WaveletFamily.Daubechies,
		};
		// Every threshold mode other than Hard is treated as Soft.
		BaseLibrary.Math.ThresholdMode thresholdMode = request.ThresholdMode == WaveletThresholdMode.Hard
			? BaseLibrary.Math.ThresholdMode.Hard : BaseLibrary.Math.ThresholdMode.Soft;
		// The requested order is passed through WaveletDenoiseOrders.Clamp, so the value used may
		// differ from the one stored in the request.
		int order = WaveletDenoiseOrders.Clamp(request.Family, request.Order);
		// At least one decomposition level is always requested, even when Levels is zero or
		// negative.
		int levels = Math.Max(1, request.Levels);

		GOSResult res = pelreniaServices.DenoiseWavelet(
			y, family, order, levels, thresholdMode, request.PerLevelNoise);
		ct.ThrowIfCancellationRequested();
		// A failure and a result that is not a double array are handled alike: the service message
		// is preferred, then the exception text, then a fixed text.
		if (!res.Success || res.Object is not double[] denoised)
			throw new InvalidOperationException(
				res.Message ?? res.Exception?.Message ?? "Wavelet denoise failed.");

		progress?.Report("Done.");
		// x is passed through untouched; the denoised array is whatever the service returned.
		return new DenoiseResult(x, denoised, baseName + "_denoised");
	}

	/// <summary>
	/// Denoises a diffractogram with the penalized-likelihood spline filter.
	/// </summary>
	/// <param name="x">X-axis values (raw pattern profile), passed through with the result.</param>
	/// <param name="y">Diffractogram ordinates.</param>
	/// <param name="label">Label of the diffractogram; the denoised-label is derived from it.</param>
	/// <param name="lambda">Roughness weight; <see langword="null"/> for the automatic choice.</param>
	/// <param name="order">Order of the differencing penalty.</param>
	/// <param name="progress">Receives status messages.</param>
	/// <param name="cancellationToken">Cancels the denoise.</param>
	/// <returns>The denoised diffractogram and the label under which it is stored.</returns>
	public Task<DenoiseResult> DenoisePenalizedLikelihoodAsync(
		double[] x, double[] y, string label, double? lambda, int order = 2,
		IProgress<string>? progress = null, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(x);
		ArgumentNullException.ThrowIfNull(y);
		return Task.Run(
			() => DenoisePenalizedLikelihood(x, y, label, lambda, order, progress, cancellationToken),
			cancellationToken);
	}

	private DenoiseResult DenoisePenalizedLikelihood(
		double[] x, double[] y, string label, double? lambda, int order,
		IProgress<string>? progress, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		string baseName = string.IsNullOrWhiteSpace(label) ? "pattern" : label;
		// A null lambda leaves the choice of smoothing weight to the service.
		progress?.Report(
			lambda is null
				? "Penalized-likelihood smoothing \"" + baseName + "\" (auto λ)…"
				: "Penalized-likelihood smoothing \"" + baseName + "\"…");

		GOSResult res = pelreniaServices.DenoisePenalizedLikelihood(
			y, lambda, Math.Max(1, order));
		ct.ThrowIfCancellationRequested();
		if (!res.Success || res.Object is not double[] smoothed)
			throw new InvalidOperationException(
				res.Message ?? res.Exception?.Message ?? "Penalized-likelihood denoise failed.");

		progress?.Report("Done.");
		return new DenoiseResult(x, smoothed, baseName + "_denoised");
	}

	/// <summary>
	/// Denoises a diffractogram with the Savitzky-Golay filter.
	/// </summary>
	/// <param name="x">X-axis values (raw pattern profile), passed through with the result.</param>
	/// <param name="y">Diffractogram ordinates.</param>
	/// <param name="label">Label of the diffractogram; the denoised-label is derived from it.</param>
	/// <param name="windowLength">Odd smoothing window length in diffractogram points.</param>
	/// <param name="polynomialOrder">Polynomial order fitted within the window.</param>
	/// <param name="progress">Receives status messages.</param>
	/// <param name="cancellationToken">Cancels the denoise.</param>
	/// <returns>The denoised diffractogram and the label under which it is stored.</returns>
	public Task<DenoiseResult> DenoiseSavitzkyGolayAsync(
		double[] x, double[] y, string label, int windowLength, int polynomialOrder,
		IProgress<string>? progress = null, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(x);
		ArgumentNullException.ThrowIfNull(y);
		return Task.Run(
			() => DenoiseSavitzkyGolay(x, y, label, windowLength, polynomialOrder, progress, cancellationToken),
			cancellationToken);
	}

	private DenoiseResult DenoiseSavitzkyGolay(
		double[] x, double[] y, string label, int windowLength, int polynomialOrder,
		IProgress<string>? progress, CancellationToken ct)
	{
		ct.ThrowIfCancellationRequested();
		string baseName = string.IsNullOrWhiteSpace(label) ? "pattern" : label;
		progress?.Report("Savitzky-Golay smoothing \"" + baseName + "\"…");

		// Window length and polynomial order go to the service unchecked, so an even window or an
		// order that is too high is left for it to handle.
		GOSResult res = pelreniaServices.DenoiseSavitzkyGolay(y, windowLength, polynomialOrder);
		ct.ThrowIfCancellationRequested();
		if (!res.Success || res.Object is not double[] smoothed)
			throw new InvalidOperationException(
				res.Message ?? res.Exception?.Message ?? "Savitzky-Golay denoise failed.");

		progress?.Report("Done.");
		return new DenoiseResult(x, smoothed, baseName + "_denoised");
	}
}
