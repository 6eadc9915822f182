using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Business.DiffractogramProcessing;
using SearchMatchSimulationBuilder = Brivirel.Business.DiffractogramProcessing.SearchMatchSimulationBuilder;
using Brivirel.Models.DiffractogramProcessing;
using global::Pelrenia.Math;
using global::Pelrenia.SearchMatch;
using global::Pelrenia.SearchMatch.Contracts;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Builds the Search‑match reflection list (centroid + height + Gauss FWHM triples) and the
/// instrument Profile / Background lines, using the services and the <see cref="ISearchMatchSeedSource"/>.
/// The derived Profile/Background state is cached on this object.
/// </summary>
public sealed class SearchMatchSeeds
{
    private readonly IPeakDetectionService peakDetectionService;
    private readonly IProfileFitService profileFitService;
    private readonly ISearchMatchSeedSource source;

    // Cache the *derived* Profile/Background lines + the file they were built for; the file's own
    // fit script lines are preferred whenever present, so this matters only in their absence.
    private string? seededProfileLine;
    private string? seededBackgroundLine;
    private DiffractogramProcessingFileViewModel? seededProfileFile;

    public SearchMatchSeeds(IPeakDetectionService peakDetectionService, IProfileFitService profileFitService,
        ISearchMatchSeedSource source)
    {
        this.peakDetectionService = peakDetectionService ?? throw new ArgumentNullException(nameof(peakDetectionService));
        this.profileFitService = profileFitService ?? throw new ArgumentNullException(nameof(profileFitService));
        this.source = source ?? throw new ArgumentNullException(nameof(source));
    }

    /// <summary>
    /// The centroid + height + Gauss FWHM triples to simulate. When a profile fit has produced
    /// reflections, the fit reflections are used and each peak's FWHM is estimated by the peak
    /// detection service (NaN where no estimate is available). Otherwise the session peak set is
    /// used, with heights converted to areas where a FWHM is known.
    /// </summary>
    public async Task<List<(double Twot, double Height, double Fwhm)>> BuildPeakListAsync(DiffractogramProcessingFileViewModel file)
    {
        List<(double Twot, double Height, double Fwhm)> peaks = [];

        // Fit reflections win over detected peaks; the detected-peak branch runs only when the fit
        // gives no centroids or no intensity array.
        if (file.HasProfileFit && file.FitPeakX is { Length: > 0 } fpx && file.FitPeakI is { } fpi)
        {
            // Paired arrays may differ in length; only indices present in both are used, so a
            // shorter array silently drops trailing peaks.
            int n = Math.Min(fpx.Length, fpi.Length);
            double[] centroids = new double[n];
            for (int i = 0; i < n; i++) centroids[i] = fpx[i];

            double[] gaussFwhms;
            // Any failure in curve preparation or FWHM estimation is swallowed; every fit peak is
            // then kept with a NaN width rather than losing the list.
            try
            {
                double[] corrected = source.InputCurve(file);
                PeakDetectionRequest detection = source.PeakRequest();
                gaussFwhms = await peakDetectionService
                    .EstimateFwhmsAsync(file.X, corrected, centroids, detection).ConfigureAwait(false);
            }
            catch
            {
                gaussFwhms = [];
            }

            for (int i = 0; i < n; i++)
            {
                // The estimator may return fewer widths than centroids; missing ones become NaN.
                double gfwhm = i < gaussFwhms.Length ? gaussFwhms[i] : double.NaN;
                // Fit intensities are passed through as given, with no height-to-area conversion
                // as in the other branch.
                peaks.Add((fpx[i], fpi[i], gfwhm));
            }
        }
        else if (file.HasPeaks && file.PeakX is { Length: > 0 } px && file.PeakHeights is { } ph)
        {
            double[]? pf = file.PeakFwhm;
            int n = Math.Min(px.Length, ph.Length);
            for (int i = 0; i < n; i++)
            {
                // A missing or short width array yields NaN, which later keeps the raw height.
                double f = pf is not null && i < pf.Length ? pf[i] : double.NaN;
                // The search‑match comparison needs the peak *area* — convert from height and FWHM.
                double area = !double.IsNaN(f) && f > 0
                    ? DiffractionMethods.psVoigtAreaFromHeight(ph[i], f, 0.5)
                    : ph[i];
                peaks.Add((px[i], area, f));
            }
        }

        return peaks;
    }

    /// <summary>The user's noise threshold (<c>SearchMatchRequest.NoiseSigma</c>).</summary>
    public double NoiseSigma(DiffractogramProcessingFileViewModel file)
    {
        double? requested = source.PeakRequest().NoiseSigma;
        double[]? corrected;
        // Without a usable curve, the threshold is computed from the requested sigma alone.
        try
        {
            corrected = source.InputCurve(file);
        }
        catch
        {
            corrected = null;
        }
        return SearchMatchNoiseThreshold.Sigma(requested, corrected);
    }

    /// <summary>
    /// Returns the Profile + Background instrument‑model lines for the session. Preferred source is
    /// the file's fit script ("Profile = …" / "Background = …"). Only when no Profile line is
    /// present there is a seed built by the profile fit service.
    /// </summary>
    /// <param name="file">The diffractogram whose fit script supplies an existing "Profile = …" line.</param>
    /// <param name="workFolder">Working folder passed to the Profile‑seed service.</param>
    /// <param name="ct">The simulation's cancellation token, passed to the profile fit service.</param>
    public async Task<(string? Profile, string? Background)> EnsureProfileAsync(DiffractogramProcessingFileViewModel file,
        string workFolder, CancellationToken ct)
    {
        // The fit script's own lines are the intended simulation line(s); prefer them over any other seed.
        string? tokenProfile = SearchMatchSimulationBuilder.ExtractProfileLine(file.FitScript);
        // A whitespace-only Profile line counts as absent; the Background line is then taken from
        // the script even if it is null.
        if (!string.IsNullOrWhiteSpace(tokenProfile))
            return (tokenProfile, SearchMatchSimulationBuilder.ExtractBackgroundLine(file.FitScript));

        // Cache is keyed by reference identity of the file view model; a different instance of the
        // same file rebuilds the seed.
        if (ReferenceEquals(seededProfileFile, file) && seededProfileLine is not null)
            return (seededProfileLine, seededBackgroundLine);

        // Peaks come from the source, not from BuildPeakListAsync, so the seed reflects whatever
        // list the source currently exposes.
        IReadOnlyList<(double Twot, double Height, double Fwhm)> peaks = source.SearchMatchPeaks();
        List<double> twot = new(peaks.Count);
        List<double> height = new(peaks.Count);
        List<double> fwhm = new(peaks.Count);
        foreach ((double pt, double ph, double pf) in peaks) { twot.Add(pt); height.Add(ph); fwhm.Add(pf); }
        // With no peaks no seed can be built; nothing is cached, so the next call tries again.
        if (twot.Count == 0) return (null, null);

        try
        {
            // Empty data gives a floor of 0 instead of Min() throwing on an empty sequence.
            double yMin = file.Y.Length > 0 ? file.Y.Min() : 0.0;
            ProfileFitRequest seedRequest = source.ProfileRequest();
            // Use the user's chebyshev background function when one is set.
            string? chebyshev = source.ChebyshevFunction;
            if (chebyshev is not null && !string.IsNullOrWhiteSpace(chebyshev))
                seedRequest.BackgroundFunction = chebyshev;
            // The cache is written only after this succeeds, so a failed or cancelled build leaves
            // the previous seed intact.
            string inscription = await profileFitService
                .BuildInscriptionAsync(workFolder, ["preview.xy"], twot.ToArray(), height.ToArray(),
                    fwhm.ToArray(), yMin, seedRequest, cancellationToken: ct).ConfigureAwait(false);
            seededProfileLine = SearchMatchSimulationBuilder.ExtractProfileLine(inscription);
            seededBackgroundLine = SearchMatchSimulationBuilder.ExtractBackgroundLine(inscription);
            seededProfileFile = file;
            return (seededProfileLine, seededBackgroundLine);
        }
        catch (OperationCanceledException) { throw; }
        catch { return (null, null); }
    }

    /// <summary>Drops the cached profile/background seed.</summary>
    public void InvalidateProfile()
    {
        // Clearing the file reference alone would already miss the cache; the lines are cleared
        // too so nothing stale is returned.
        seededProfileFile = null;
        seededProfileLine = null;
        seededBackgroundLine = null;
    }
}
