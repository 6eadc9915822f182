/*
 * Turns detected peak lists into a profile-fit inscription, refines phase inscriptions with
 * Telchar, and runs the embedded interpreter to read back the computed pattern, χ², errors and
 * reflections. Each public method takes the single-slot gate first, so Telchar and the one
 * interpreter instance are driven by one caller at a time. FitAsync and BuildInscriptionAsync
 * share BuildScriptCoreAsync, which filters the seed peaks, pre-fits CagliotiFWHM with a short
 * Telchar run over a temporary file, and hands everything to ProfileFitScriptBuilder. After a run
 * with action 'I', the chart arrays are flattened per dataset and an Rwp is computed for each. The
 * SIN text is then parsed as plain text for peaks and '@' counts, and executed again with action
 * '0' for reflections.
 */
using System.Globalization;
using System.Text;
using BaseLibrary;
using BaseLibrary.Numbers;
using Pelrenia.Math;
using Pelrenia.Telchar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch
{
    using Interpreter = global::Pelrenia.Interpreter.Interpreter;

    /// <summary>
    /// Runs profile fits and phase refinements offline. Owns one interpreter instance, refines the
    /// inscription with Telchar, executes it with action 'I', and extracts the
    /// observed/calculated/difference pattern via GetChartData.
    /// </summary>
    public sealed class ProfileFitService : IProfileFitService
    {
        /// <summary>
        /// Pseudo-Voigt η used to convert seed heights to integrated intensities.
        /// 0.5 = equal Lorentzian/Gaussian blend.
        /// </summary>
        private const double ProfileEta = 0.5;

        /// <summary>
        /// Shared by the main refinements and the Caglioti pre-fit; each use calls SetWorkFolder
        /// and ResetRefinementMemory first, so settings from one run do not carry into the next.
        /// </summary>
        private readonly ITelchar telchar;

        /// <summary>A single interpreter instance for SearchMatch; the embedded interpreter is not
        /// re-entrant and works from its own data stream, so calls are serialized via this gate.</summary>
        private readonly Interpreter interpreter;
        /// <summary>
        /// Initial and maximum count are both 1, so only one public call runs at a time; the
        /// private helpers take no lock and rely on their caller already holding it.
        /// </summary>
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        /// <summary>Creates the service. Pass a configured <paramref name="telchar"/> instance
        /// to drive Telchar; defaults to the offline runtime.</summary>
        public ProfileFitService(ITelchar? telchar = null)
        {
            // When no instance is passed, a new Telchar.Telchar is created and owned by this
            // service.
            this.telchar = telchar ?? new Telchar.Telchar();
            // Created once per service and reused by every call; its state after one execution is
            // what GetChartData, GetChi2, GetErrors and GetResults read back.
            this.interpreter = new Interpreter();
            // Drop PELRENIA progress notifications as they report in.
            this.interpreter.SetProgressNotification(new Progress<PelreniaProgressArgument>(_ => { }));

            // Set once at construction and left unchanged by every method here.
            this.interpreter.SetFunctionLimitReader(false);
        }

        /// <summary>
        /// Builds the seeded inscription, refines it with Telchar, executes the refined text, and
        /// packs one dataset per experimental file together with the fitted peaks, the reflections
        /// and the count of refined parameters.
        /// </summary>
        public async Task<ProfileFitResult> FitAsync(
            string workFolder,
            IReadOnlyList<string> experimentalFileNames,
            double[] peakPositions,
            double[] peakIntensities,
            double[] peakFwhms,
            double backgroundFloor,
            ProfileFitRequest request,
            IProgress<string>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // peakFwhms is not checked here; a null array is passed through and treated as "no
            // widths" by the seeding helpers.
            ArgumentNullException.ThrowIfNull(workFolder);
            ArgumentNullException.ThrowIfNull(experimentalFileNames);
            ArgumentNullException.ThrowIfNull(peakPositions);
            ArgumentNullException.ThrowIfNull(peakIntensities);
            ArgumentNullException.ThrowIfNull(request);

            // Checked before waiting, so a call that is already cancelled throws without touching
            // the gate; WaitAsync throws too if cancelled while queued, and in that case the
            // finally never runs, so no slot is released that was never taken.
            cancellationToken.ThrowIfCancellationRequested();
            // Released in the finally below, so the gate is freed on success, on an exception and
            // on cancellation.
            await this.gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Seeding prep is shared with BuildInscriptionAsync (peak selection, Caglioti pre-fit);
                // BuildScriptCoreAsync reports its own multi-stage progress.
                var script = await this.BuildScriptCoreAsync(
                        workFolder, experimentalFileNames, peakPositions, peakIntensities, peakFwhms, backgroundFloor, request, progress, cancellationToken)
                    .ConfigureAwait(false);

                // Refine with Telchar; the inscription text comes back in result.Object.
                // Keep the raw text for the result either way.
                this.telchar.SetWorkFolder(workFolder, "Profile Fit");
                // Comes after BuildScriptCoreAsync, whose Caglioti pre-fit left Telchar set to its
                // own folder label and its own refinement memory.
                this.telchar.ResetRefinementMemory();
                progress?.Report("Refining (Telchar)…");
                // MaxSteps is clamped to at least 1, so a request of 0 or a negative value still
                // runs one step.
                var telcharResult = await this.telchar.RunAsync(
                        script,
                        TelcharRunOptions.Default with
                        {
                            MaxSteps = System.Math.Max(1, request.MaxRefinementSteps),
                            Progress = TelcharMessageTextProgress.For(progress),
                            // Inscription editing only when the peak list is to be re-evaluated.
                            AllowEditInscription = request.ReevaluatePeakList,
                        },
                        cancellationToken)
                    .ConfigureAwait(false);
                // Telchar receives the token, but the check here also stops the call before any
                // interpreter work if cancellation came in at the end of the run.
                cancellationToken.ThrowIfCancellationRequested();
                // When Telchar returns no string, the unrefined script is executed instead, so a
                // failed refinement still yields a pattern.
                var refinedScript = telcharResult.Object as string ?? script;

                // Execute the refined script to obtain reliability estimates and the updated reports.
                progress?.Report("Computing results…");
                this.interpreter.SetWorkFolder(workFolder, "Profile Fit");
                // The registration lasts only for the execution, so a cancel during this await
                // calls ExecuteCancel; the next line then turns it into an
                // OperationCanceledException.
                using (cancellationToken.Register(() => interpreter.ExecuteCancel()))
                {
                    await this.interpreter.ExecuteTaskAsync('I', refinedScript).ConfigureAwait(false);
                }
                // ExecuteCancel only asks the interpreter to stop, so this check is what makes a
                // cancelled call throw instead of returning partial results.
                cancellationToken.ThrowIfCancellationRequested();
                // GetSinText gives the text as the interpreter now holds it; when it returns null,
                // the refined script is used as it stands.
                var esdScript = this.interpreter.GetSinText() ?? refinedScript;

                // Obtain computed data from the refined script (not the original template).
                var chart = this.interpreter.GetChartData();
                // Chart, χ² and errors are all read before ExtractRefinedReflectionsAsync runs the
                // interpreter again with action '0', so they come from this 'I' run.
                var chi2 = this.interpreter.GetChi2();
                var errors = this.interpreter.GetErrors().Select(e => e.ErrorToString()).ToList();
                // A failed Telchar run is reported only when it has a non-blank message; it is
                // placed first, ahead of any interpreter errors.
                if (!telcharResult.Success && !string.IsNullOrWhiteSpace(telcharResult.Message))
                    errors.Insert(0, "Telchar: " + telcharResult.Message);

                // Slice the chart arrays down to one entry per experimental file.
                var datasetCount = System.Math.Max(1, experimentalFileNames.Count);
                // The count is clamped to at least 1, so with no file names one dataset is still
                // built; unlike InterpretAsync and RefineAsync, empty chart entries are kept here
                // and then yield empty arrays with an Rwp of NaN.
                var datasets = new List<ProfileFitDataset>(datasetCount);
                for (int ds = 0; ds < datasetCount; ds++)
                {
                    var xs = FlattenAt(chart.X, ds);
                    var yo = FlattenAt(chart.Y, ds);
                    var yc = FlattenAt(chart.Yc, ds);
                    var yb = FlattenAt(chart.Yb, ds);
                    // The observed series yo is used only for the Rwp and is not stored in the
                    // dataset.
                    datasets.Add(new ProfileFitDataset(xs, yc, yb, ComputeRwp(yo, yc)));
                }

                // Executes the interpreter a second time, so this must stay after every read from
                // the 'I' run above.
                var reflections = await this.ExtractRefinedReflectionsAsync(refinedScript, cancellationToken).ConfigureAwait(false);
                // Counted on the text the interpreter returned after executing, not on Telchar's
                // output directly.
                var steps = CountRefined(esdScript);
                // Peaks come from ReflectionXI or PeakXI lines; if the refined text has none, the
                // list is empty even when the pattern was computed.
                var peaks = ParseFittedPeaks(esdScript);
                var result = new ProfileFitResult(datasets, peaks, chi2, esdScript, errors)
                {
                    RefinementSteps = steps,
                    Reflections = reflections,
                };
                // The step count shown is the number of '@' markers counted above.
                progress?.Report(errors.Count > 0
                    ? $"Done with {errors.Count} error(s)."
                    : $"Profile fit done — {steps} parameter(s) refined.");
                return result;
            }
            finally
            {
                this.gate.Release();
            }
        }

        /// <summary>
        /// Runs only the seeding part of FitAsync (peak filtering, Caglioti pre-fit, script
        /// building) under the same gate and returns the inscription text without refining or
        /// executing it.
        /// </summary>
        public async Task<string> BuildInscriptionAsync(
            string workFolder,
            IReadOnlyList<string> experimentalFileNames,
            double[] peakPositions,
            double[] peakIntensities,
            double[] peakFwhms,
            double backgroundFloor,
            ProfileFitRequest request,
            IProgress<string>? progress = null,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(workFolder);
            ArgumentNullException.ThrowIfNull(experimentalFileNames);
            ArgumentNullException.ThrowIfNull(peakPositions);
            ArgumentNullException.ThrowIfNull(peakIntensities);
            ArgumentNullException.ThrowIfNull(request);

            cancellationToken.ThrowIfCancellationRequested();
            await this.gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // The Caglioti pre-fit still runs Telchar and writes then deletes a temporary file
                // in workFolder, so this call is not free of side effects.
                return await this.BuildScriptCoreAsync(
                        workFolder, experimentalFileNames, peakPositions, peakIntensities, peakFwhms, backgroundFloor, request, progress, cancellationToken)
                    .ConfigureAwait(false);
            }
            finally
            {
                this.gate.Release();
            }
        }

        /// <summary>Executes the given SIN text once (no refinement) and returns the computed pattern.</summary>
        public async Task<ProfileFitResult> InterpretAsync(
            string workFolder,
            string script,
            IProgress<string>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // A blank script is rejected up front because there is nothing to execute.
            ArgumentNullException.ThrowIfNull(workFolder);
            ArgumentException.ThrowIfNullOrWhiteSpace(script);

            cancellationToken.ThrowIfCancellationRequested();
            await this.gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                progress?.Report("Running interpret…");
                this.interpreter.SetWorkFolder(workFolder, "Profile Fit");
                using (cancellationToken.Register(() => interpreter.ExecuteCancel()))
                {
                    await this.interpreter.ExecuteTaskAsync('I', script).ConfigureAwait(false);
                }
                cancellationToken.ThrowIfCancellationRequested();
                var esdScript = this.interpreter.GetSinText() ?? script;

                var chart = this.interpreter.GetChartData();
                var chi2 = this.interpreter.GetChi2();
                var errors = this.interpreter.GetErrors().Select(e => e.ErrorToString()).ToList();

                // One dataset per chart entry that actually holds points.
                var datasets = new List<ProfileFitDataset>();
                // A null X array gives a count of zero, and then no datasets at all.
                var chartCount = chart.X?.Length ?? 0;
                for (int ds = 0; ds < chartCount; ds++)
                {
                    var xs = FlattenAt(chart.X, ds);
                    // Entries with no X points are skipped, so list positions in the result need
                    // not match chart indices.
                    if (xs.Length == 0)
                        continue;
                    var yo = FlattenAt(chart.Y, ds);
                    var yc = FlattenAt(chart.Yc, ds);
                    var yb = FlattenAt(chart.Yb, ds);
                    datasets.Add(new ProfileFitDataset(xs, yc, yb, ComputeRwp(yo, yc)));
                }

                // Reflections are taken from the text the interpreter returned (esdScript);
                // FitAsync and RefineAsync use the Telchar output instead.
                var reflections = await this.ExtractRefinedReflectionsAsync(esdScript, cancellationToken).ConfigureAwait(false);
                var peaks = ParseFittedPeaks(esdScript);
                progress?.Report(errors.Count > 0
                    ? $"Done with {errors.Count} error(s)."
                    : $"Interpret done — {peaks.Count} reflection(s).");
                return new ProfileFitResult(datasets, peaks, chi2, esdScript, errors)
                {
                    Reflections = reflections,
                };
            }
            finally
            {
                this.gate.Release();
            }
        }

        /// <summary>Refines the given phase SIN text with Telchar and executes the result.</summary>
        public async Task<ProfileFitResult> RefineAsync(
            string workFolder,
            string script,
            bool refineInstrumentParameters,
            bool processPreferredOrientation,
            bool allowEditInscription,
            int maxSteps,
            bool isLatticeStandard = false,
            bool profileInExperimental = false,
            bool refineU = true,
            bool profileFitOnlyScale = false,
            IProgress<string>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // Same shape as FitAsync, but it takes an existing phase inscription and passes the
            // caller's refinement switches through to Telchar directly.
            ArgumentNullException.ThrowIfNull(workFolder);
            ArgumentException.ThrowIfNullOrWhiteSpace(script);

            cancellationToken.ThrowIfCancellationRequested();
            await this.gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // The folder label here differs from FitAsync's, and memory is reset so nothing
                // carries over from an earlier run.
                this.telchar.SetWorkFolder(workFolder, "Search Match");
                this.telchar.ResetRefinementMemory();
                progress?.Report("Refining phase (Telchar)…");
                var telcharResult = await this.telchar.RunAsync(
                        script,
                        TelcharRunOptions.Default with
                        {
                            MaxSteps = System.Math.Max(1, maxSteps),
                            Progress = TelcharMessageTextProgress.For(progress),
                            AllowEditInscription = allowEditInscription,
                            RefineInstrumentParameters = refineInstrumentParameters,
                            ProcessPreferredOrientation = processPreferredOrientation,
                            IsLatticeStandard = isLatticeStandard,
                            ProfileInExperimental = profileInExperimental,
                            RefineU = refineU,
                            ProfileFitOnlyScale = profileFitOnlyScale,
                        },
                        cancellationToken)
                    .ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                // When Telchar returns no string, the input script is executed unchanged.
                var refinedScript = telcharResult.Object as string ?? script;

                progress?.Report("Computing results…");
                this.interpreter.SetWorkFolder(workFolder, "Search Match");
                using (cancellationToken.Register(() => interpreter.ExecuteCancel()))
                {
                    await this.interpreter.ExecuteTaskAsync('I', refinedScript).ConfigureAwait(false);
                }
                cancellationToken.ThrowIfCancellationRequested();
                var esdScript = this.interpreter.GetSinText() ?? refinedScript;

                var chart = this.interpreter.GetChartData();
                var chi2 = this.interpreter.GetChi2();
                var errors = this.interpreter.GetErrors().Select(e => e.ErrorToString()).ToList();
                // Telchar's failure message goes ahead of the interpreter errors, as in FitAsync.
                if (!telcharResult.Success && !string.IsNullOrWhiteSpace(telcharResult.Message))
                    errors.Insert(0, "Telchar: " + telcharResult.Message);

                // One dataset per chart entry that actually holds points.
                var datasets = new List<ProfileFitDataset>();
                // Datasets follow the chart contents, not a file list; empty entries are dropped
                // as in InterpretAsync.
                var chartCount = chart.X?.Length ?? 0;
                for (int ds = 0; ds < chartCount; ds++)
                {
                    var xs = FlattenAt(chart.X, ds);
                    if (xs.Length == 0)
                        continue;
                    var yo = FlattenAt(chart.Y, ds);
                    var yc = FlattenAt(chart.Yc, ds);
                    var yb = FlattenAt(chart.Yb, ds);
                    datasets.Add(new ProfileFitDataset(xs, yc, yb, ComputeRwp(yo, yc)));
                }

                // Runs the interpreter again with action '0', which is why the chart, χ² and
                // errors were read first.
                var reflections = await this.ExtractRefinedReflectionsAsync(refinedScript, cancellationToken).ConfigureAwait(false);
                var peaks = ParseFittedPeaks(esdScript);
                progress?.Report(errors.Count > 0
                    ? $"Done with {errors.Count} error(s)."
                    : "Phase refinement done.");
                return new ProfileFitResult(datasets, peaks, chi2, esdScript, errors)
                {
                    RefinementSteps = CountRefined(esdScript),
                    Reflections = reflections,
                };
            }
            finally
            {
                this.gate.Release();
            }
        }

        /// <summary>
        /// Selects finite parametric-seed peaks with positive centroid heights. Integrated intensity
        /// is computed after Caglioti so pseudo-Voigt η uses FWHM(2θ).
        /// </summary>
        private static (double[] Positions, double[] Heights, double[]? Fwhms) SelectSeedablePeaks(
            double[] positions,
            double[] intensities,
            double[]? fwhms)
        {
            // Only indexes present in both arrays are looked at; extra trailing entries in either
            // are ignored.
            var n = System.Math.Min(positions.Length, intensities.Length);
            var p = new List<double>(n);
            var i = new List<double>(n);
            var f = new List<double>(n);
            for (var k = 0; k < n; k++)
            {
                // Example: positions [10, NaN, 30], intensities [5, 7, -1] keep only index 0,
                // because NaN positions and non-positive heights are dropped.
                if (!double.IsFinite(positions[k]) || !double.IsFinite(intensities[k]) || intensities[k] <= 0.0)
                    continue;
                p.Add(positions[k]);
                i.Add(intensities[k]);
                // The width list stays aligned with the kept peaks; a missing width becomes NaN,
                // so the fwhms [0.1] of the example above give [0.1].
                f.Add(fwhms is not null && k < fwhms.Length ? fwhms[k] : double.NaN);
            }

            // A null width array stays null, which tells PreFitCagliotiAsync to skip the pre-fit.
            return (p.ToArray(), i.ToArray(), fwhms is null ? null : f.ToArray());
        }

        /// <summary>
        /// Converts seed heights to integrated intensities using the pseudo-Voigt η
        /// <see cref="ProfileEta"/>.
        /// </summary>
        private static double[] ConvertHeightsToIntegrated(double[] heights, double[]? fwhms)
        {
            // The output always has the same length and order as heights, so it stays aligned with
            // the positions.
            var converted = new double[heights.Length];
            for (var k = 0; k < heights.Length; k++)
            {
                var fwhm = fwhms is not null && k < fwhms.Length ? fwhms[k] : double.NaN;
                // A height is converted only when it has a finite positive width; with a NaN or
                // non-positive width, the height is passed on unchanged as the intensity.
                converted[k] = !double.IsNaN(fwhm) && fwhm > 0.0
                    ? DiffractionMethods.psVoigtAreaFromHeight(heights[k], fwhm, ProfileEta)
                    : heights[k];
            }

            return converted;
        }

        /// <summary>Shared seeding core for <see cref="FitAsync"/> and <see cref="BuildInscriptionAsync"/>.</summary>
        private async Task<string> BuildScriptCoreAsync(
            string workFolder,
            IReadOnlyList<string> experimentalFileNames,
            double[] peakPositions,
            double[] peakIntensities,
            double[] peakFwhms,
            double backgroundFloor,
            ProfileFitRequest request,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            // Inscription seeds: finite peaks with positive heights only.
            (peakPositions, peakIntensities, peakFwhms) = SelectSeedablePeaks(peakPositions, peakIntensities, peakFwhms);

            // Just-in-time Caglioti pre-fit: a short Telchar run over the detected centroid
            // FWHMs; the resulting CagliotiFWHM is seeded into the inscription.
            progress?.Report("Pre-fitting peak broadening (Caglioti)…");
            // Runs before the conversion below; a null result means ProfileFitScriptBuilder gets
            // no Caglioti tokens to seed.
            var cagliotiParams = await this.PreFitCagliotiAsync(
                    workFolder, peakPositions, peakFwhms, cancellationToken)
                .ConfigureAwait(false);
            // Uses the filtered per-peak widths; the Caglioti result is not applied to the
            // intensities.
            var integratedIntensities = ConvertHeightsToIntegrated(peakIntensities, peakFwhms);

            progress?.Report("Building fit model…");
            // The positions and intensities passed here are the filtered arrays, so dropped peaks
            // never reach the inscription.
            var script = ProfileFitScriptBuilder.Build(
                request, experimentalFileNames, peakPositions, integratedIntensities, backgroundFloor, cagliotiParams);
            return script;
        }

        /// <summary>
        /// Fits <c>CagliotiFWHM</c> to the detected centroid FWHMs via a Telchar run over a
        /// synthetic FWHM(2θ) dataset.
        /// Returns the parameter tokens to seed, or null when there are not enough FWHMs to fit
        /// (the inscription's default seed is then kept).
        /// </summary>
        private async Task<IReadOnlyList<string>?> PreFitCagliotiAsync(
            string workFolder, double[] positions, double[]? fwhms, CancellationToken ct)
        {
            // With no widths there is nothing to fit, and the caller keeps the default seed.
            if (fwhms is null)
                return null;

            var pts = new List<(double X, double W)>();
            // Points with a NaN position or a NaN or non-positive width are skipped below.
            var n = System.Math.Min(positions.Length, fwhms.Length);
            for (var k = 0; k < n; k++)
            {
                if (double.IsNaN(positions[k]) || double.IsNaN(fwhms[k]) || fwhms[k] <= 0.0)
                    continue;
                pts.Add((positions[k], fwhms[k]));
            }

            // Fewer than three usable widths gives no fit, and null is returned before any file is
            // written.
            if (pts.Count < 3)
                return null;

            // Written in ascending 2θ order.
            pts.Sort((a, b) => a.X.CompareTo(b.X));

            // Throwaway 2θ,W xy file in the work folder.
            var uid = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
            // A fresh GUID name keeps this file apart from any other file in the work folder.
            var xyName = "telchar_fwhm_" + uid + ".xy";
            var path = System.IO.Path.Combine(workFolder, xyName);

            // The file has one header line starting with "//", then one "x w" line per point,
            // written with the invariant culture so the decimal point is always '.'.
            var sb = new StringBuilder("// FWHM(2theta) — pre-fit CagliotiFWHM\n");
            foreach (var (x, w) in pts)
            {
                sb.Append(x.ToString(CultureInfo.InvariantCulture))
                  .Append(' ')
                  .Append(w.ToString(CultureInfo.InvariantCulture))
                  .Append('\n');
            }

            // Written before the try, so if writing fails there is nothing to delete and the
            // exception goes straight to the caller.
            System.IO.File.WriteAllText(path, sb.ToString());
            try
            {
                var script = ProfileFitScriptBuilder.BuildCagliotiScript(xyName);
                // Sets Telchar's folder and clears its memory; the later refinement in FitAsync
                // sets both again.
                this.telchar.SetWorkFolder(workFolder, "Caglioti FWHM");
                this.telchar.ResetRefinementMemory();
                // Capped at 8 steps; this is a short helper fit, not the main refinement.
                var res = await this.telchar.RunAsync(
                        script,
                        TelcharRunOptions.Default with { MaxSteps = 8 },
                        ct)
                    .ConfigureAwait(false);
                var editedScript = res.Object as string ?? script;

                // Null when the edited text has no CagliotiFWHM line, or fewer than four tokens on
                // it.
                var p = ExtractCagliotiParams(editedScript);
                // Tokens are returned only if all four parse and ProfilePeakMath accepts them;
                // otherwise the median fallback below is used.
                if (TryParseCagliotiSeed(p, out var u, out var v, out var w, out var pp) &&
                    ProfilePeakMath.IsCagliotiSeedPositiveOverRange(u, v, w, pp))
                {
                    return p;
                }

                // Example: widths 0.1, 0.3, 0.2, 0.4 give a median of 0.25.
                var fallbackFwhm = MedianFwhm(pts);
                // Written as a negated comparison so that a NaN median also returns null.
                if (!(fallbackFwhm > 0.0))
                    return null;

                // The median width squared goes in the third slot, which TryParseCagliotiSeed
                // reads as w, and the other three are zero; a median of 0.25 gives "0", "0",
                // "0.0625", "0".
                var width = fallbackFwhm * fallbackFwhm;
                return new[] { "0", "0", width.ToString(CultureInfo.InvariantCulture), "0" };
            }
            finally
            {
                // Runs on success and on failure; any exception from the delete is swallowed so it
                // cannot hide the result or the original exception.
                try { System.IO.File.Delete(path); } catch { /* best effort */ }
            }
        }

        /// <summary>Parses CagliotiFWHM parameter tokens out of refined (or pre-fit) SIN text.</summary>
        private static IReadOnlyList<string>? ExtractCagliotiParams(string script)
        {
            // Only the first line starting with CagliotiFWHM is used; the method returns from
            // inside the loop on that line, whatever the token count.
            foreach (var raw in script.Split('\n'))
            {
                var line = raw.TrimStart();
                // The keyword is matched case-insensitively after leading whitespace is trimmed.
                if (!line.StartsWith("CagliotiFWHM", StringComparison.OrdinalIgnoreCase))
                    continue;
                var rest = line.Substring("CagliotiFWHM".Length);
                // Example: "CagliotiFWHM @0.01{2} -0.02 !0.005 0" gives the tokens "0.01",
                // "-0.02", "0.005" and "0" after the cleanup below.
                var tokens = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var p = new List<string>(4);
                foreach (var tok in tokens)
                {
                    // Tokens past the fourth are ignored.
                    if (p.Count == 4)
                        break;
                    var t = tok;
                    // One leading '@' or '!' marker is removed so the token can be parsed as a
                    // number.
                    if (t.Length > 0 && (t[0] == '@' || t[0] == '!'))
                        t = t.Substring(1);
                    // Everything from '{' onward is cut off, so "0.01{2}" becomes "0.01".
                    var br = t.IndexOf('{');
                    if (br >= 0)
                        t = t.Substring(0, br);
                    p.Add(t);
                }

                // With fewer than four tokens the line gives null and later lines are not
                // searched.
                return p.Count == 4 ? (IReadOnlyList<string>)p : null;
            }

            // Reached only when no line starts with CagliotiFWHM.
            return null;
        }

        /// <summary>True when Caglioti seed tokens parse as doubles.</summary>
        private static bool TryParseCagliotiSeed(
            IReadOnlyList<string>? seed,
            out double u,
            out double v,
            out double w,
            out double p)
        {
            // All four outputs are NaN if the method returns early.
            u = v = w = p = double.NaN;
            if (seed is null || seed.Count < 4)
                return false;
            // Parsed in order with the invariant culture, and parsing stops at the first failure;
            // any output not yet reached then stays NaN.
            return double.TryParse(seed[0], NumberStyles.Float, CultureInfo.InvariantCulture, out u)
                   && double.TryParse(seed[1], NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                   && double.TryParse(seed[2], NumberStyles.Float, CultureInfo.InvariantCulture, out w)
                   && double.TryParse(seed[3], NumberStyles.Float, CultureInfo.InvariantCulture, out p);
        }

        /// <summary>
        /// Median of the W values: sorts a copy, takes the middle element when the count is odd and
        /// the mean of the two middle ones when it is even; an empty list gives NaN.
        /// </summary>
        private static double MedianFwhm(IReadOnlyList<(double X, double W)> pts)
        {
            if (pts.Count == 0)
                return double.NaN;
            var ws = pts.Select(t => t.W).OrderBy(v => v).ToArray();
            var mid = ws.Length / 2;
            // For four values, mid is 2, so elements 1 and 2 are averaged.
            return ws.Length % 2 == 1 ? ws[mid] : 0.5 * (ws[mid - 1] + ws[mid]);
        }

        /// <summary>
        /// Executes the SIN text and reads the refined reflections (position, intensity, FWHM)
        /// of the first phase of the first experimental.
        /// </summary>
        private async Task<IReadOnlyList<FittedReflection>> ExtractRefinedReflectionsAsync(
            string script, CancellationToken cancellationToken)
        {
            // Uses the interpreter without taking the gate, so it must only be called while a
            // public method holds it.
            cancellationToken.ThrowIfCancellationRequested();
            using var _ = cancellationToken.Register(() => this.interpreter.ExecuteCancel());
            // Action '0' differs from the 'I' runs; afterwards the interpreter holds this run's
            // state, not the earlier one.
            await this.interpreter.ExecuteTaskAsync('0', script).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            // Only the first phase of the first experimental is read; if any link in the chain is
            // null, the result is an empty list.
            var phase = this.interpreter.GetResults()?.Experimentals?.FirstOrDefault()?.Phases?.FirstOrDefault();
            // An empty list is returned instead of null, so callers can assign it without a check.
            if (phase is null)
                return Array.Empty<FittedReflection>();
            var reflections = new List<FittedReflection>(phase.Reflections.Count);
            // ProfileTotal carries the FWHM; a missing profile yields an empty value.
            foreach (var r in phase.Reflections)
                reflections.Add(new FittedReflection(r.TwoTheta, r.I, r.ProfileTotal?.Fwhm ?? new NumberESD()));
            // Reflections keep the order the interpreter gives them in.
            return reflections;
        }

        /// <summary>Flattens the [ds][p][d] chart arrays for one experimental file.</summary>
        private static double[] FlattenAt(double[][][] data, int index)
        {
            // A null array, an index out of range or a null entry all give an empty array instead
            // of an exception.
            if (data is null || index < 0 || index >= data.Length || data[index] is null)
                return Array.Empty<double>();
            var inner = data[index];
            // Sizing is done in a first pass; for example, inner = {[1, 2], null, [3]} gives a
            // total of 3 and the result [1, 2, 3].
            var total = 0;
            foreach (var peak in inner) total += peak?.Length ?? 0;
            var result = new double[total];
            var pos = 0;
            // Null inner arrays are skipped in both passes, so the copy never runs past the array
            // sized above.
            foreach (var peak in inner)
            {
                if (peak is null) continue;
                Array.Copy(peak, 0, result, pos, peak.Length);
                pos += peak.Length;
            }
            return result;
        }

        /// <summary>Counts '@' markers (refined parameters) in the refined SIN text.</summary>
        private static int CountRefined(string script)
        {
            var n = 0;
            // Every '@' character counts, wherever it appears in the text.
            foreach (var c in script) if (c == '@') n++;
            return n;
        }

        /// <summary>Standard weighted-profile R-value: sqrt(Σ w (yo - yc)² / Σ w yo²), w = 1/yo.
        /// Falls back to NaN when no positive observed values exist.</summary>
        internal static double ComputeRwp(double[] yObs, double[] yCalc)
        {
            // Only the overlapping length is used when the two series differ in size.
            var n = System.Math.Min(yObs.Length, yCalc.Length);
            double num = 0, den = 0;
            for (var i = 0; i < n; i++)
            {
                var yo = yObs[i];
                // Non-positive observed points are skipped, which also keeps the weight 1/yo
                // finite.
                if (yo <= 0) continue;
                var w = 1.0 / yo;
                var d = yo - yCalc[i];
                num += w * d * d;
                // Since w is 1/yo, each term adds just yo; example: yo [4, 0, 9] and yc [2, 5, 9]
                // give num 1 and den 13.
                den += w * yo * yo;
            }
            // Continuing the example, sqrt(1/13) ≈ 0.277; with no positive observed point the
            // result is NaN.
            return den > 0 ? System.Math.Sqrt(num / den) : double.NaN;
        }

        /// <summary>
        /// Finds ReflectionXI / PeakXI X Y lines in the refined SIN text and returns their peak
        /// position and integrated intensity. Strips one leading '@' (refined marker) or '!'
        /// and any trailing {esd} before parsing.
        /// </summary>
        private static IReadOnlyList<FittedPeak> ParseFittedPeaks(string script)
        {
            var result = new List<FittedPeak>();
            // Null or empty text gives an empty list.
            if (string.IsNullOrEmpty(script)) return result;
            foreach (var raw in script.Split('\n'))
            {
                // Anything after "//" is removed first, so commented-out peak lines are never
                // read.
                var line = StripComment(raw).Trim();
                if (line.Length == 0) continue;
                // The tag is whatever comes before the first space; a line with no space, or one
                // starting with a space after trimming, is skipped.
                var sp = line.IndexOf(' ');
                if (sp <= 0) continue;
                // Only ReflectionXI and PeakXI tags, in any letter case, are used.
                var tag = line.Substring(0, sp);
                if (!tag.Equals("ReflectionXI", StringComparison.OrdinalIgnoreCase)
                    && !tag.Equals("PeakXI", StringComparison.OrdinalIgnoreCase))
                    continue;
                var tokens = line.Substring(sp + 1)
                    .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Extra tokens after the first two are ignored.
                if (tokens.Length < 2) continue;
                // A line whose first two tokens do not both parse is skipped and does not stop the
                // scan.
                if (!TryParseValue(tokens[0], out var x) || !TryParseValue(tokens[1], out var y)) continue;
                result.Add(new FittedPeak(x, y));
            }
            return result;
        }

        /// <summary>
        /// Cuts the line at the first "//"; a line without one is returned as is.
        /// </summary>
        private static string StripComment(string line)
        {
            var i = line.IndexOf("//", StringComparison.Ordinal);
            return i < 0 ? line : line.Substring(0, i);
        }

        private static bool TryParseValue(string token, out double value)
        {
            value = double.NaN;
            if (string.IsNullOrEmpty(token)) return false;
            var start = 0;
            // Only a single marker is removed, so a token such as "@@1" does not parse.
            if (token[start] == '@' || token[start] == '!') start++;
            // The search starts after the marker; a token of only "@" gives an empty string, which
            // fails to parse and returns false.
            var brace = token.IndexOf('{', start);
            var stop = brace >= 0 ? brace : token.Length;
            var numeric = token.Substring(start, stop - start).Trim();
            return double.TryParse(numeric, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
