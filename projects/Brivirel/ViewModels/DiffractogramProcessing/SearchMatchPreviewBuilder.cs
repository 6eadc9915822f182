using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using Brivirel.Business.DiffractogramProcessing;
using SearchMatchSimulationBuilder = Brivirel.Business.DiffractogramProcessing.SearchMatchSimulationBuilder;
using global::Pelrenia.SearchMatch;
using global::Pelrenia.SearchMatch.Contracts;
using global::Pelrenia.Math;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Builds the Search Match per-candidate preview: the candidate's reflections are simulated
/// over the file's profile and interpreted by the profile fit service, and the last non-empty
/// dataset becomes the preview curve.
/// </summary>
public sealed class SearchMatchPreviewBuilder
{
    private readonly IProfileFitService profileFitService;
    private readonly SearchMatchSeeds seeds;

    public SearchMatchPreviewBuilder(IProfileFitService profileFitService, SearchMatchSeeds seeds)
    {
        this.profileFitService = profileFitService ?? throw new ArgumentNullException(nameof(profileFitService));
        this.seeds = seeds ?? throw new ArgumentNullException(nameof(seeds));
    }

    /// <summary>
    /// Reflections inside the frame are Lorentz-polarization corrected with B=Cp=0 and scaled
    /// to the experimental maximum.
    /// </summary>
    public static List<(double TwoTheta, double Intensity)> ScaleReflections(
        IReadOnlyList<SearchMatchLine> lines,
        double lambda,
        double xi,
        double xf,
        double aExpMax)
    {
        var reflections = new List<(double TwoTheta, double Intensity)>(lines.Count);
        var maxLp = 0.0;
        foreach (var line in lines)
        {
            // Reflections whose Bragg angle is undefined (NaN) or outside the xi..xf frame are
            // skipped.
            var twoTheta = DiffractionMethods.Calcule2ThetaBragg(line.D, lambda);
            if (double.IsNaN(twoTheta) || twoTheta < xi || twoTheta > xf)
            {
                continue;
            }

            var lp = line.Intensity * DiffractionMethods.LPFactor(twoTheta, 0, 0);
            // Non-positive corrected intensities are dropped, so the largest one taken as the
            // scaling basis is always positive.
            if (lp <= 0)
            {
                continue;
            }

            if (lp > maxLp)
            {
                maxLp = lp;
            }

            reflections.Add((twoTheta, lp));
        }

        // With nothing in the frame, an empty list is returned and no scaling is done.
        if (reflections.Count == 0)
        {
            return reflections;
        }

        // Scale = experimental maximum / largest corrected intensity.
        var scale = maxLp > 0 ? aExpMax / maxLp : 1;
        var scaled = new List<(double TwoTheta, double Intensity)>(reflections.Count);
        foreach (var reflection in reflections)
        {
            // Positions are unchanged; only the intensities are scaled. For example, with aExpMax
            // 1000 and a largest corrected intensity of 250, the scale is 4, and a reflection of
            // 50 becomes 200.
            var (twoTheta, lp) = reflection;
            scaled.Add((twoTheta, lp * scale));
        }

        return scaled;
    }

    /// <summary>
    /// Calculates the diffraction curve for one selected candidate: its points and a line
    /// series titled after the phase. Null when cancelled.
    /// </summary>
    public async Task<PreviewCurve?> RenderAsync(
        Models.DiffractogramProcessing.SearchMatchPhase phase,
        DiffractogramProcessingFileViewModel file,
        double lambda,
        double xi,
        double xf,
        double step,
        IReadOnlyList<(double TwoTheta, double Intensity)> reflections,
        string workFolder,
        CancellationToken ct)
    {
        try
        {
            var (prfPath, _) = await this.seeds.EnsureProfileAsync(file, workFolder, ct).ConfigureAwait(false);
            var source = SearchMatchSimulationBuilder.Build(lambda, xi, xf, step, prfPath, null, 0, reflections);
            var result = await this.profileFitService.InterpretAsync(workFolder, source, null, ct).ConfigureAwait(false);
            // The check after interpretation keeps a cancelled run from producing a curve; it ends
            // up in the null return.
            ct.ThrowIfCancellationRequested();

            // Only the last dataset with points is drawn; earlier datasets are ignored.
            var curve = result.Datasets.LastOrDefault(d => d.X.Length > 0);
            if (curve is null)
            {
                return PreviewCurve.Empty;
            }

            return new PreviewCurve(
                curve.X,
                curve.YCalc,
                [ChartSeriesBuilder.CreateLineSeries(
                    Title(phase),
                    [(curve.X, curve.YCalc)],
                    ChartSeriesBuilder.ColorFitCalc,
                    2f)]);
        }
        catch (OperationCanceledException)
        {
            // Null means cancelled, which callers can tell apart from Empty, meaning no pattern.
            return null;
        }
        catch (Exception)
        {
            // The preview is informative: a candidate whose calculation yields no pattern keeps
            // the experimental data on screen.
            return PreviewCurve.Empty;
        }
    }

    internal static string Title(Models.DiffractogramProcessing.SearchMatchPhase phase)
    {
        // The name, else the formula, else the id; the database label tells entries of the
        // same name apart.
        var basis = phase.Name ?? phase.Formula ?? $"#{phase.EntryId.ToString(CultureInfo.InvariantCulture)}";
        return $"{basis} ({phase.DatabaseLabel})";
    }
}
