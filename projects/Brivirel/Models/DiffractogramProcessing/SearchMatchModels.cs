/*
 * Describes a search-match query against the COD and user crystal databases, the phases it
 * returns, and a counter of entries left out. A request carries experimental peaks, a 2θ window, a
 * wavelength, a base COD filter, per-database switches and a result cap, plus optional progress
 * and diagnostics sinks. The diagnostics counter is updated only through Interlocked operations.
 * Each phase records its source database, identifiers, reflection lines and score, and derives its
 * display label from the source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brivirel.Models.COD;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>Which reference database a search-match hit comes from.</summary>
public enum SearchMatchSource
{
    Cod,
    MyCrystals
}

public enum SearchMatchFitMode
{
    RietveldComplete,
    RietveldThresholdPeaks,
    ProfileFitOnlyScale,
    PeakHeightMatch
}

public sealed class SearchMatchRequest
{
    public IReadOnlyList<(double TwoTheta, double Intensity)> ExperimentalPeaks { get; init; } =
        Array.Empty<(double TwoTheta, double Intensity)>();

    public IReadOnlyList<double> RequiredPeakTwoThetas { get; init; } = Array.Empty<double>();

    /// <summary>
    /// The default matches the Cu Kα₁ value used by KAlpha2StripRequest to within rounding
    /// (1.5405929 against 1.540593).
    /// </summary>
    public double Lambda { get; init; } = 1.5405929;
    public double TwoThetaMin { get; init; }
    public double TwoThetaMax { get; init; } = 180.0;
    public CodQuery BaseFilter { get; init; } = new();
    public bool SearchCod { get; init; } = true;
    public bool SearchMyCrystals { get; init; } = true;
    public int MaxResults { get; init; } = 50;

    /// <summary>Optional progress reporter for the search.</summary>
    public IProgress<SearchMatchProgress>? Progress { get; init; }

    public SearchMatchOptions Options { get; init; } = new();

    /// <summary>Optional counters collected during the search.</summary>
    public SearchMatchDiagnostics? Diagnostics { get; init; }

}

public sealed class SearchMatchDiagnostics
{
    private long leftOutWithoutPeaks;

    /// <summary>
    /// Interlocked.Read makes the 64-bit read atomic even on 32-bit platforms, pairing with the
    /// Interlocked.Add writes.
    /// </summary>
    public long LeftOutWithoutPeaks => Interlocked.Read(ref leftOutWithoutPeaks);
    public void AddLeftOutWithoutPeaks(long count)
    {
        // Zero and negative counts are ignored, so the total can never decrease.
        if (count > 0)
            Interlocked.Add(ref leftOutWithoutPeaks, count);
    }
}

public sealed class SearchMatchPhase
{
    public SearchMatchSource Source { get; init; }

    public int EntryId { get; init; }

    public string Name { get; init; }

    public string Formula { get; init; }

    public string SpaceGroup { get; init; }

    public IReadOnlyList<SearchMatchLine> Lines { get; init; } = Array.Empty<SearchMatchLine>();

    public SearchMatchScore Score { get; init; } = SearchMatchScore.Zero;

    /// <summary>Display label for the source database ("COD" or "My Crystals").</summary>
    public string DatabaseLabel => Source != SearchMatchSource.Cod ? "My Crystals" : "COD";
}
