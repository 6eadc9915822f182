/*
 * Checks search-match scoring end to end. The interpreter's reflections for each candidate cell
 * become normalized reference lines. An iron pattern moved by 0.02° 2θ becomes the experimental
 * lines, and the ranker must put iron first. A second test checks that the phase-set explanation
 * ignores experimental peaks outside the 2θ bounds.
 */
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Tests.Interpreter;

public sealed class SearchMatchRankingTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder for the interpreter's work files, because
    /// xUnit builds a new instance per fact; Dispose deletes it with its contents.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("searchmatch").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>The reflections (2θ, d, intensity) the interpreter computes for a cell over 30–100° 2θ.</summary>
    private async Task<double[][]> ReflectionsAsync(string cell, string atoms)
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "candidate");
        // The inscription names no data file and sets 30 to 100° in 0.02° steps at 1.5406 Å. The
        // cell text lands after two tabs, and each atom line must bring its own three tabs, as the
        // candidates do.
        await interpreter.ExecuteTaskAsync('3', $"Experimental \"none\"\n\tRadiation 1.5406 1\n\tInterval 30 100 0.02\n\tPhase \"p\"\n\t\tScale 1\n\t\tCell {cell}\n{atoms}");
        Assert.Empty(interpreter.GetErrors());
        // [0][0] picks the first experimental and its single phase. Each row is then read by
        // position: 2θ at 0, d at 1, intensity at 2.
        return interpreter.GetOptionalChartData(reflections: true).Reflections[0][0];
    }

    [Fact]
    public async Task Search_match_ranks_the_true_phase_first_among_candidates()
    {
        (string Name, string Cell, string Atoms)[] candidates =
        [
            ("Cu", "\"F m -3 m\" 3.615", "\t\t\tCu 0 0 0 1 0.005"),
            ("Fe", "\"I m -3 m\" 2.8665", "\t\t\tFe 0 0 0 1 0.003"),
            ("Si", "\"F d -3 m:2\" 5.4309", "\t\t\tSi 1/8 1/8 1/8 1 0.005"),
            ("NaCl", "\"F m -3 m\" 5.64", "\t\t\tNa 0 0 0 1 0.01\n\t\t\tCl 1/2 1/2 1/2 1 0.01"),
        ];
        var lines = new List<IReadOnlyList<SearchMatchLine>>();
        // Reference lines keep only d and intensity, and each candidate is scaled by its own
        // strongest line so the four are comparable.
        foreach (var c in candidates)
            lines.Add(SearchMatchScorer.NormalizeByMaxIntensityDescending([.. (await ReflectionsAsync(c.Cell, c.Atoms)).Select(r => new SearchMatchLine(r[1], r[2]))]));
        // Iron is computed a second time as the measured pattern, and every 2θ is moved by one
        // step of +0.02°. The match must therefore tolerate an offset rather than see an exact
        // copy of the Fe candidate.
        var iron = await ReflectionsAsync(candidates[1].Cell, candidates[1].Atoms);
        var experimental = SearchMatchScorer.BuildExperimentalLines([.. iron.Select(r => (r[0] + 0.02, r[2]))], 1.5406);

        // Candidates are passed as indices 0–3; one selector maps an index to its lines and the
        // other to its item. The request repeats the wavelength and range and asks for 3 results.
        var ranked = new SearchMatchRanker().Rank(Enumerable.Range(0, candidates.Length), i => lines[i], i => i,
            new SearchMatchRankRequest(experimental, 1.5406, 30, 100, SearchMatchOptions.Default, 3), null, TestContext.Current.CancellationToken);

        // Top[0].Item is the index of the best candidate, mapped back to its name.
        Assert.Equal("Fe", candidates[ranked.Top[0].Item].Name);
    }

    [Fact]
    public void Peaks_outside_the_bounds_do_not_count_against_the_chosen_phases()
    {
        // Converts a 2θ angle to d at 1.5406 Å, so the lines below can be placed by angle.
        double D(double twoTheta) => global::Pelrenia.Math.DiffractionMethods.CalculeDBragg(twoTheta, 1.5406);
        SearchMatchLine[] experimental = [new(D(40), 1), new(D(100), 0.5)];

        // One chosen phase holds only the 40° line and is explained over 20–80°. The 100° peak
        // lies outside that range, so it must neither pull the explained fraction below 1 nor be
        // listed as unexplained.
        var result = PhaseSetExplanation.Explain(experimental, [[new SearchMatchLine(D(40), 1)]], 1.5406, 20, 80);

        Assert.Equal(1, result.IntensityFraction);
        Assert.Empty(result.UnexplainedStrongestFirst);
    }
}
