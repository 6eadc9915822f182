/*
 * Declares a single asynchronous strip of an x/y series, configured by a KAlpha2StripRequest, with
 * optional string progress and cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

public interface IKAlpha2StripService
{
    Task<KAlpha2StripResult> StripAsync(
        double[] x,
        double[] y,
        string label,
        KAlpha2StripRequest request,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
