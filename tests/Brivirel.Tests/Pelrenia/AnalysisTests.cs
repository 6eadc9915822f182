using Pelrenia.Analysis;
using Pelrenia.Math;
using Pelrenia.Results;
using BaseLibrary.Numbers;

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

    [Fact]
    public void DebyeDisplacementHasItsLimitsAndScalesTheUisoBand()
    {
        // Copper (343 K, 63.55 amu) at room temperature: U about 0.006 Å² (B about 0.47 Å²).
        Assert.Equal(0.0060, DebyeMethods.DebyeU(295, 343, 63.55), 4);
        // Zero point 3 hbar² / (4 m kB θ), and the classical limit U proportional to T.
        Assert.Equal(3 * 48.5075 / (4 * 63.55 * 343), DebyeMethods.DebyeU(0, 343, 63.55), 9);
        Assert.Equal(2.0, DebyeMethods.DebyeU(20000, 343, 1) / DebyeMethods.DebyeU(10000, 343, 1), 3);

        // Cooling narrows the band, the soft (upper) end more than the stiff one.
        var (lower, upper) = DebyeMethods.ScaleRange(0.002, 0.03, 100, 150, 600, 295);
        Assert.True(lower < 0.002 && upper < 0.03 && upper / 0.03 < lower / 0.002);
    }

    [Fact]
    public void PlausibilityFlagsANegativeUisoAndAFitBetterThanTheStatistics()
    {
        var atom = new ResultsAtom { Label = "Na1", Type = "Na+1", Multiplicity = 4, Occupation = new NumberESD(1, 0), Uiso = new NumberESD(-0.002, 0.001) };
        var phase = new ResultsPhase { Label = "halite", Cell = new ResultsCell { Atoms = [atom] } };
        var results = new ResultsMain { Experimentals = [new ResultsExperimental { Phases = [phase] }] };

        IReadOnlyList<PlausibilityFinding> findings = new PlausibilityChecker().Check(new PlausibilityInput(results, false, 0.8));

        Assert.Contains(findings, f => f.Code == "chi2_below_one" && f.Severity == "warning");
        Assert.Contains(findings, f => f.Code == "uiso_negative" && f.Subject == "halite/Na1");
    }
}
