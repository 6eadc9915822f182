using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Results.Reflection;
using Pelrenia.CIF;
using Pelrenia.Results;

namespace Brivirel.Tests.Results;

public class ReflectionExplorerTests
{
    // NaCl (Fm-3m): Na at 4a and Cl at 4b scatter in phase at (200) and against each other at (111);
    // the F centring forbids (100).
    [Fact]
    public async Task NaClExplorerShows200StrongAnd100Forbidden()
    {
        _ = new ViewModelServices();
        ResultsCell cell = new CellInscriptionReader().Read("Cell \"F m -3 m\" 5.64\n\tNa \"Na1\" 0 0 0 1 0.01\n\tCl \"Cl1\" 0.5 0.5 0.5 1 0.01\n").Cell;
        var explorer = new ReflectionExplorerViewModel();

        async Task<ReflectionExplanation> Explain(int h, int k, int l)
        {
            explorer.Show(new ReflectionExplorerInput(cell, 1.5406, [new ReflectionChoice("NaCl", h, k, l)], 0));
            for (int wait = 0; wait < 200 && !(explorer.Explanation is { } e && (e.H, e.K, e.L) == (h, k, l)); wait++)
                await Task.Delay(50, TestContext.Current.CancellationToken);
            return explorer.Explanation!;
        }

        ReflectionExplanation strong = await Explain(2, 0, 0);
        Assert.True(strong.Success);
        Assert.Equal(2.82, strong.D, 3);
        Assert.Equal(ReflectionStatus.Allowed, strong.Status);
        Assert.Equal(6, strong.Multiplicity);
        Assert.Equal(0, strong.PhaseDegrees, 6);
        Assert.Equal(8, strong.Contributions.Count);

        ReflectionExplanation weak = await Explain(1, 1, 1);
        Assert.InRange(weak.FAbs, 1, strong.FAbs / 3);
        Assert.Equal(180, weak.PhaseDegrees, 6);

        ReflectionExplanation forbidden = await Explain(1, 0, 0);
        Assert.Equal(ReflectionStatus.AbsentGeneral, forbidden.Status);
        Assert.True(forbidden.FAbs < 1e-9);
    }

    /// <summary>Spinel's (311): each term of the mixed T and M sites carries its own site and element, not the line at the site's index.</summary>
    [Fact]
    public void A_mixed_sites_terms_carry_their_own_site_and_element()
    {
        ResultsCell cell = new CellInscriptionReader().Read(Brivirel.Tests.CIF.CellAndWyckoffTests.Spinel).Cell;

        ReflectionExplanation e = new ReflectionExplainer().ExplainResults(cell, 3, 1, 1, 1.5406);

        Assert.Equal([("T", "Mg"), ("T", "Al"), ("M", "Al"), ("M", "Mg"), ("O1", "O")], e.Contributions.Select(t => (t.Label, t.Element)).Distinct());
    }
}
