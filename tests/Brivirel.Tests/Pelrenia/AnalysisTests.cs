using Pelrenia.Analysis;

namespace Brivirel.Tests.Pelrenia;

public class AnalysisTests
{
    [Fact]
    public void DensityIsJudgedAgainstTheDeclaredFormula()
    {
        // NaCl, Z = 4, V = 179.4 Å3 implies 2.164 g/cm3.
        Assert.Empty(DensityConsistency.Audit("halite", "NaCl", 4, 179.4, 2.17, null));

        // Twice the content reads as a multiplicity counted twice, not as a percentage.
        PlausibilityFinding doubled = DensityConsistency.AgainstFormula("halite", "Na Cl", 4, 179.4, 4.33)!;
        Assert.Equal(("density_ratio_integer", 2.0), (doubled.Code, doubled.Threshold));

        Assert.Equal("density_vs_formula", DensityConsistency.AgainstFormula("halite", "NaCl", 4, 179.4, 2.6)!.Code);
        Assert.Null(DensityConsistency.AgainstFormula("halite", "Xx", 4, 179.4, 2.6));
    }
}
