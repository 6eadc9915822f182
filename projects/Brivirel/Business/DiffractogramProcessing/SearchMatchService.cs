/*
 * Ranks reference phases from the COD database and the MyCrystals database against a measured peak
 * list, and merges the best hits into one list ordered by figure of merit. SearchAsync builds the
 * experimental lines once and shares one SearchMatchRankRequest across both sources. Each
 * Add…Async helper turns its source's entries into SearchMatchLine lists, feeds them to the ranker
 * and appends SearchMatchPhase records to a shared results list. COD candidates are streamed into
 * the ranker when a candidate stream is available, and loaded as one array otherwise. Data sources
 * are resolved from the service locator on first use, but only when neither was passed to the
 * constructor.
 */
using System.Collections.Generic;
using Brivirel.Business.COD;
using Brivirel.Business.Crystals;
using Brivirel.Models.COD;
using CodPeak = Brivirel.Models.COD.CodPeak;
using Brivirel.Models.DiffractogramProcessing;
using BaseLibrary.DependencyInjection;
using Pelrenia.CIF;
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;
namespace Brivirel.Business.DiffractogramProcessing;
public sealed class SearchMatchService : ISearchMatchService
{
    /// <summary>
    /// Not readonly, because the Cod property stores the instance it resolves here.
    /// </summary>
    private Brivirel.Business.COD.ICodDbAccess? codDbAccess;
    private IMyCrystalsDBBusiness? myCrystals;
    private readonly ICodCandidateStream? codStream;
    private readonly ISearchMatchRanker ranker;
    private readonly bool resolveLazily;

    public SearchMatchService(
        ICodDbAccess? codDbAccess = null,
        IMyCrystalsDBBusiness? myCrystals = null,
        ICodCandidateStream? codStream = null,
        ISearchMatchRanker? ranker = null)
    {
        this.codDbAccess = codDbAccess;
        this.myCrystals = myCrystals;
        this.codStream = codStream;
        this.ranker = ranker ?? new SearchMatchRanker();
        // True only when both are null, so passing just one of them turns off locator lookup for
        // the other; that source then stays null and is skipped.
        this.resolveLazily = codDbAccess == null && myCrystals == null;
    }

    /// <summary>
    /// Returns the cached field, or resolves and caches on first access when resolveLazily is set;
    /// without lazy resolution a null field stays null.
    /// </summary>
    private Brivirel.Business.COD.ICodDbAccess? Cod =>
        codDbAccess ?? (codDbAccess = resolveLazily ? Locator.ConstantContainer.Resolve<Brivirel.Business.COD.ICodDbAccess>() : null);

    private IMyCrystalsDBBusiness? MyCrystals => myCrystals
        ?? (myCrystals = resolveLazily ? Locator.ConstantContainer.Resolve<IMyCrystalsDBBusiness>() : null);

    public async Task<IReadOnlyList<SearchMatchPhase>> SearchAsync(SearchMatchRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ct.ThrowIfCancellationRequested();
        // With no usable experimental lines the search returns an empty list before any database
        // is queried.
        IReadOnlyList<SearchMatchLine> experimental = SearchMatchScorer.BuildExperimentalLines(request.ExperimentalPeaks, request.Lambda);
        if (experimental.Count == 0)
        {
            return Array.Empty<SearchMatchPhase>();
        }

        // Clamps MaxResults to at least one, so 0 or -5 becomes 1.
        int maxResults = Math.Max(1, request.MaxResults);
        SearchMatchRankRequest rank = new(
            experimental,
            request.Lambda,
            request.TwoThetaMin,
            request.TwoThetaMax,
            request.Options,
            maxResults);

        // Collects the top hits from both sources; the final Take trims them to maxResults across
        // sources.
        List<SearchMatchPhase> results = new();

        Brivirel.Business.COD.ICodDbAccess? cod = Cod;
        // COD is skipped when the flag is off or no COD access exists.
        if (request.SearchCod && cod is not null)
        {
            await AddCodCandidatesAsync(cod, request, rank, results, ct).ConfigureAwait(false);
        }

        IMyCrystalsDBBusiness? my = MyCrystals;
        if (request.SearchMyCrystals && my is not null)
        {
            await AddMyCrystalsCandidatesAsync(my, request, rank, results, ct).ConfigureAwait(false);
        }

        // OrderByDescending is stable, so on equal FigureOfMerit, COD hits stay ahead of
        // MyCrystals hits.
        return results.OrderByDescending(p => p.Score.FigureOfMerit).Take(maxResults).ToList();
    }

    private async Task AddCodCandidatesAsync(
        Brivirel.Business.COD.ICodDbAccess cod,
        SearchMatchRequest request,
        SearchMatchRankRequest rank,
        List<SearchMatchPhase> results,
        CancellationToken ct)
    {
        // An explicitly injected stream wins; otherwise the COD access object is used as the
        // stream if it implements the interface.
        ICodCandidateStream? stream = codStream ?? cod as ICodCandidateStream;
        SearchMatchRankResult<CodSearchMatchCandidate> ranked;
        if (stream is not null)
        {
            // Stream candidates into the ranker:
            // scores as they arrive instead of materialising the whole DB in RAM.
            IProgress<SearchMatchProgress>? progress = request.Progress;
            // The total is counted with an extra query only when someone listens; the wrapper
            // stamps it onto every report.
            if (progress is not null)
            {
                long total = await stream.CountSearchMatchCandidatesAsync(request.BaseFilter, ct).ConfigureAwait(false);
                progress = new ProgressWithTotal(progress, total);
            }

            // The key selector c.File identifies COD candidates inside the ranker.
            ranked = await ranker.RankAsync(
                    stream.StreamSearchMatchCandidatesAsync(request.BaseFilter, ct),
                    RequireLines<CodSearchMatchCandidate>(c => UnpackCodLines(c.Peaks, c.PeakFormatVersion), request),
                    c => c.File,
                    rank,
                    progress,
                    ct)
                .ConfigureAwait(false);
        }
        else
        {
            // No candidate stream: materialise all candidates first.
            CodEntry[] entries = await cod.SearchMatchCandidatesAsync(
                    request.BaseFilter,
                    Array.Empty<int>(),
                    0,
                    0,
                    int.MaxValue,
                    ct)
                .ConfigureAwait(false);
            // Maps each entry to the same candidate record the stream path yields, so both paths
            // share the line extractor, key and result building.
            IEnumerable<CodSearchMatchCandidate> candidates = entries.Select(e => new CodSearchMatchCandidate(
                e.File,
                e.Mineral,
                e.ChemName,
                e.CommonName,
                e.Formula,
                e.Sg,
                e.Peaks,
                e.PeakFormatVersion));
            // This path passes request.Progress without a known total.
            ranked = ranker.Rank(
                candidates,
                RequireLines<CodSearchMatchCandidate>(c => UnpackCodLines(c.Peaks, c.PeakFormatVersion), request),
                c => c.File,
                rank,
                request.Progress,
                ct);
        }

        // RequireLines returns an empty list for candidates that fail the required peaks, so the
        // ranker receives them exactly like candidates without peaks.
        request.Diagnostics?.AddLeftOutWithoutPeaks(ranked.LeftOutWithoutPeaks);
        foreach (SearchMatchRanked<CodSearchMatchCandidate> hit in ranked.Top)
        {
            results.Add(new SearchMatchPhase
            {
                Source = SearchMatchSource.Cod,
                EntryId = hit.Item.File,
                Name = FirstNonEmpty(hit.Item.Mineral, hit.Item.ChemName, hit.Item.CommonName),
                Formula = hit.Item.Formula,
                SpaceGroup = hit.Item.Sg,
                Lines = hit.Lines,
                Score = hit.Score,
            });
        }
    }

    private async Task AddMyCrystalsCandidatesAsync(
        IMyCrystalsDBBusiness my,
        SearchMatchRequest request,
        SearchMatchRankRequest rank,
        List<SearchMatchPhase> results,
        CancellationToken ct)
    {
        // The cancellation token is not passed to this query, only to the ranker.
        DBCrystal[] candidates = await my.SearchMatchCandidatesAsync(request.BaseFilter, int.MaxValue).ConfigureAwait(false);
        SearchMatchRankResult<DBCrystal> ranked = ranker.Rank(
            candidates,
            RequireLines<DBCrystal>(MyCrystalLines, request),
            c => c.DBCrystalId,
            rank,
            null,
            ct);

        request.Diagnostics?.AddLeftOutWithoutPeaks(ranked.LeftOutWithoutPeaks);
        foreach (SearchMatchRanked<DBCrystal> hit in ranked.Top)
        {
            results.Add(new SearchMatchPhase
            {
                Source = SearchMatchSource.MyCrystals,
                EntryId = hit.Item.DBCrystalId,
                Name = FirstNonEmpty(hit.Item.MineralName, hit.Item.ChemicalName),
                Formula = hit.Item.ChemicalFormula,
                SpaceGroup = null,
                Lines = hit.Lines,
                Score = hit.Score,
            });
        }
    }

    /// <summary>
    /// Without required peaks, the extractor is returned unchanged. Otherwise it is wrapped so that
    /// a candidate lacking any required peak yields an empty line list. The closure captures
    /// request and reads its fields on each call.
    /// </summary>
    private static Func<T, IReadOnlyList<SearchMatchLine>> RequireLines<T>(
        Func<T, IReadOnlyList<SearchMatchLine>> linesOf,
        SearchMatchRequest request)
    {
        IReadOnlyList<double> required = request.RequiredPeakTwoThetas;
        if (required.Count == 0)
        {
            return linesOf;
        }

        return item =>
        {
            IReadOnlyList<SearchMatchLine> lines = linesOf(item);
            // An empty list short-circuits, so the required-peak check never runs on a candidate
            // without lines.
            if (lines.Count == 0
                || !SearchMatchScorer.SatisfiesRequiredPeaks(
                    lines,
                    required,
                    request.Lambda,
                    request.TwoThetaMin,
                    request.TwoThetaMax,
                    request.Options))
            {
                return Array.Empty<SearchMatchLine>();
            }

            return lines;
        };
    }

    /// <summary>
    /// Builds lines from stored reflections, weighting each intensity by its reflection
    /// multiplicity. Missing crystallographic data gives space group index -1, and a null
    /// multiplicity counts as 1. For example, intensity 10 with multiplicity 6 becomes 60 before
    /// normalisation.
    /// </summary>
    internal static IReadOnlyList<SearchMatchLine> MyCrystalLines(DBCrystal c)
    {
        List<DBReflection>? refs = c.DBReflections;
        if (refs is null || refs.Count <= 0)
        {
            return Array.Empty<SearchMatchLine>();
        }

        int spaceGroupIndex = c.DBCrystallographic?.SpaceGroupIndex ?? -1;
        List<SearchMatchLine> lines = new(refs.Count);
        foreach (DBReflection reflection in refs)
        {
            int multiplicity = ReflectionMultiplicity.Compute(spaceGroupIndex, reflection.H, reflection.K, reflection.L)
                ?? 1;
            // Scale the stored intensity by the space group multiplicity.
            lines.Add(new SearchMatchLine(reflection.D, reflection.Intensity * multiplicity));
        }

        return SearchMatchScorer.NormalizeByMaxIntensityDescending(lines);
    }

    /// <summary>
    /// Unpacks the stored byte form according to its format version; unlike MyCrystalLines, it uses
    /// the intensities as stored, with no multiplicity weighting.
    /// </summary>
    internal static IReadOnlyList<SearchMatchLine> UnpackCodLines(byte[] peaks, int formatVersion)
    {
        IReadOnlyList<CodPeak> unpacked = CodPeakPacking.Unpack(peaks, formatVersion);
        if (unpacked.Count == 0)
        {
            return Array.Empty<SearchMatchLine>();
        }

        List<SearchMatchLine> lines = new(unpacked.Count);
        foreach (CodPeak p in unpacked)
        {
            lines.Add(new SearchMatchLine(p.D, p.Intensity));
        }

        return SearchMatchScorer.NormalizeByMaxIntensityDescending(lines);
    }

    /// <summary>
    /// Whitespace-only strings count as empty; the chosen string is returned untrimmed.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values)
    {
        foreach (string? v in values)
        {
            if (!string.IsNullOrWhiteSpace(v))
            {
                return v;
            }
        }

        return null;
    }

    /// <summary>
    /// Adds the known total to every progress report before passing it on.
    /// </summary>
    private sealed class ProgressWithTotal : IProgress<SearchMatchProgress>
    {
        private readonly IProgress<SearchMatchProgress> inner;
        private readonly long total;

        public ProgressWithTotal(IProgress<SearchMatchProgress> inner, long total)
        {
            this.inner = inner;
            this.total = total;
        }

        public void Report(SearchMatchProgress value)
        {
            // The with expression copies the report with Total replaced, so any total already set
            // on the incoming value is overwritten.
            inner.Report(value with { Total = total });
        }
    }
}
