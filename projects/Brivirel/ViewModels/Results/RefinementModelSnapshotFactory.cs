/*
 * Builds a RefinementModelSnapshot from refinement results and run analysis, adding a
 * caller-supplied name, work title, folder and UTC timestamp. Fit statistics are copied straight
 * onto the snapshot. Then the non-null phases of all experimentals are flattened into one list of
 * phase entries, each carrying its R factors, filtered bond-valence site rows and any
 * size-distribution records. Missing collections are treated as empty, so absent data yields fewer
 * entries rather than an exception.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Brivirel.Models.Results;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

internal static class RefinementModelSnapshotFactory
{
    internal static RefinementModelSnapshot From(ResultsMain results, RunAnalysis analysis, string name, string workTitle, string workFolder, DateTime utcNow)
    {
        // Only results and analysis are checked; a null work title or folder becomes an empty
        // string, while name is stored as given.
        ArgumentNullException.ThrowIfNull(results);
        ArgumentNullException.ThrowIfNull(analysis);

        // SerialRho falls back to NaN when there is no ESD correction, and Chi2Pattern is NaN
        // unless at least one restraint exists.
        RefinementModelSnapshot model = new()
        {
            Name = name,
            WorkTitle = workTitle ?? string.Empty,
            WorkFolder = workFolder ?? string.Empty,
            SavedAtUtc = utcNow,
            Rwp = results.Rwp,
            Chi2 = results.Chi2,
            RExp = results.RExp,
            Gof = analysis.Gof,
            ParameterCount = analysis.RefinedParameters,
            Points = results.TotalPoints,
            Reflections = analysis.Summary.Reflections,
            SerialRho = analysis.EsdCorrection?.Rho ?? Double.NaN,
            DataFingerprint = analysis.DataFingerprint,
            Chi2Pattern = results.RestraintCount > 0 ? results.Chi2Pattern : Double.NaN,
            RestraintCount = results.RestraintCount
        };

        foreach (ResultsExperimental experimental in results.Experimentals ?? new ObservableCollection<ResultsExperimental>())
            foreach (ResultsPhase? phase in experimental.Phases ?? new List<ResultsPhase>())
            {
                if (phase is null)
                    continue;

                RefinementModelPhase phaseModel = new()
                {
                    Label = phase.Label ?? string.Empty,
                    RBragg = phase.RBragg,
                    RF = phase.RF
                };

                foreach (ResultsSiteValence site in phase.Cell?.SiteValences ?? new List<ResultsSiteValence>())
                {
                    // Keeps a site if it is mixed, or if no mixed site in the cell lists its first
                    // label. With Fe1, Mn1 and a mixed Fe1+Mn1 site, only the Fe1+Mn1 row is
                    // added.
                    if (site.IsMixedSite
                        || !phase.Cell!.SiteValences.Any(o => o.IsMixedSite && o.Labels.Contains(site.Labels[0])))
                    {
                        phaseModel.Sites.Add(new RefinementModelSite
                        {
                            Site = String.Join("+", site.Labels),
                            Ion = site.Ion,
                            Nox = site.Nox,
                            BondValenceSum = site.BondValenceSum,
                            Deviation = site.Deviation
                        });
                    }
                }

                foreach (ResultsChartData? data in phase.DataChart ?? new List<ResultsChartData>())
                {
                    SizeDistributionChartInfo? sizeDistribution = data?.SizeDistribution;

                    // Because the distribution was read through data, a non-null distribution
                    // means data is non-null too, so the data! dereference holds.
                    if (sizeDistribution is not null)
                        phaseModel.SizeDistributions.Add(SizeDistributionRecord.FromInfo(data!.Label, sizeDistribution));
                }

                model.Phases.Add(phaseModel);
            }

        return model;
    }
}
