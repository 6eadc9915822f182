/*
 * Runs the thermal bond analyzer on small two-site inputs. It checks the rigid-group model chosen,
 * the libration and riding corrections to bond lengths, the Hirshfeld rigid-bond test, and the
 * site quantities derived at a given temperature. Each input lists sites with their six U
 * components, and bonds that refer to a central and a neighbour site by index and carry a bond
 * vector.
 */
using Pelrenia.Results;

namespace Brivirel.Tests.Results;

public class ThermalBondAnalyzerTests
{
    /// <summary>
    /// Six U components: three equal diagonal terms and zero cross terms.
    /// </summary>
    private static double[] Iso(double u) => [u, u, u, 0, 0, 0];

    [Fact]
    public void TetrahedronLibratesIsotropicallyAndOxygenRides()
    {
        // Each corner vector has length √(3a²) = 1.61 Å, so the four bonds form a regular
        // tetrahedron around Si1.
        double a = 1.61 / System.Math.Sqrt(3);
        double[][] corners = [[a, a, a], [a, -a, -a], [-a, a, -a], [-a, -a, a]];
        ThermalInput input = new()
        {
            Sites =
            [
                new ThermalInputSite { Labels = ["Si1"], Ion = "Si4+", Nox = 4, Mass = 28.0855, U = Iso(0.005) },
                new ThermalInputSite { Labels = ["O1"], Ion = "O2-", Nox = -2, Mass = 15.999, U = Iso(0.010) }
            ],
            Bonds = [.. corners.Select(v => new ThermalInputBond { Central = 0, Neighbor = 1, Vector = v, DistanceEsd = 0.002, R0 = 1.624 })]
        };

        ResultsThermalAnalysis result = new ThermalBondAnalyzer().Analyze(input, new ThermalAnalysisOptions(295, "test"));

        ResultsRigidGroup group = Assert.Single(result.Groups);
        Assert.Equal(ThermalBondModel.IsotropicLibration, group.Model);
        // The group's translation is expected to equal the central atom's isotropic U.
        Assert.Equal(0.005, group.LibrationT.Value, 6);
        // Expected libration: 0.005 / (2/3 · 1.61²) = 0.005 / 1.728 ≈ 0.00289, which gives a
        // corrected length of 1.61 · 1.00289 ≈ 1.6147.
        double l = 0.005 / (2.0 / 3.0 * 1.61 * 1.61);
        ResultsThermalBond bond = result.Bonds[0];
        Assert.Equal(1.61 * (1 + l), bond.Corrected.Value, 6);
        // The riding correction adds the rider's U over twice the length: 0.010 / 3.22 ≈ 0.0031,
        // giving about 1.6131.
        Assert.Equal(1.61 + 0.010 / (2 * 1.61), bond.RidingCorrected.Value, 6);
        Assert.Equal("O1", bond.RiderLabel);
        Assert.Equal(1.61, bond.CorrectedDifferential.Value, 6); // at 295 K nothing lies beyond the reference
        Assert.Null(bond.HirshfeldPassed);
        Assert.InRange(result.Sites[0].ApparentDebyeTemperature.Value, 570, 590); // Si with B = 0.46 Å² at 295 K gives about 530 K
        // The bound is four bond valences at the uncorrected length, 4·exp((1.624 − 1.61)/0.37) ≈
        // 4.15; the corrected, longer bonds must give less.
        Assert.True(result.Sites[0].BondValenceSumCorrected.Value < 4 * System.Math.Exp((1.624 - 1.61) / 0.37));
    }

    [Fact]
    public void FailedHirshfeldTestTurnsTheGroupToIsotropicLibration()
    {
        ThermalInput input = new()
        {
            Sites =
            [
                new ThermalInputSite { Labels = ["M"], Nox = 1, Mass = 50, U = [0.010, 0.010, 0.010, 0, 0, 0], UEsd = [0.0001, 0.0001, 0.0001, 0, 0, 0], IsAnisotropic = true },
                new ThermalInputSite { Labels = ["X"], Nox = -1, Mass = 20, U = [0.0125, 0.010, 0.010, 0, 0, 0], UEsd = [0.0001, 0.0001, 0.0001, 0, 0, 0], IsAnisotropic = true }
            ],
            Bonds = [new ThermalInputBond { Central = 0, Neighbor = 1, Vector = [2, 0, 0] }]
        };

        // No temperature and no source are given.
        ResultsThermalAnalysis result = new ThermalBondAnalyzer().Analyze(input, new ThermalAnalysisOptions(double.NaN, null));

        ResultsThermalBond bond = Assert.Single(result.Bonds);
        // The bond lies along x, so the difference is M's U11 minus X's U11: 0.010 − 0.0125 =
        // −0.0025.
        Assert.Equal(-0.0025, bond.HirshfeldDelta.Value, 9);
        Assert.Equal(0.001, bond.HirshfeldTolerance, 9);
        // The size of the difference exceeds the tolerance of 0.001, so the test fails.
        Assert.False(bond.HirshfeldPassed);
        Assert.Equal(ThermalBondModel.IsotropicLibration, Assert.Single(result.Groups).Model);
        // With no temperature given, the differential correction stays NaN.
        Assert.True(double.IsNaN(bond.CorrectedDifferential.Value));
        Assert.NotEmpty(result.Notes);
    }

    [Fact]
    public void TlsFitOfAPureTranslationLeavesTheBondsUncorrected()
    {
        double a = 1.61 / System.Math.Sqrt(3);
        // Both sites share this anisotropic U, so the pair moves as one translation.
        double[] u = [0.010, 0.008, 0.012, 0.001, 0, 0];
        ThermalInput input = new()
        {
            Sites =
            [
                new ThermalInputSite { Labels = ["Si1"], Nox = 4, Mass = 28.0855, U = u, IsAnisotropic = true },
                new ThermalInputSite { Labels = ["O1"], Nox = -2, Mass = 15.999, U = u, IsAnisotropic = true }
            ],
            Bonds = [.. new double[][] { [a, a, a], [a, -a, -a], [-a, a, -a], [-a, -a, a] }.Select(v => new ThermalInputBond { Central = 0, Neighbor = 1, Vector = v })]
        };

        ResultsThermalAnalysis result = new ThermalBondAnalyzer().Analyze(input, new ThermalAnalysisOptions(100, "test"));

        ResultsRigidGroup group = Assert.Single(result.Groups);
        Assert.Equal(ThermalBondModel.Within_An_Polyhedron, group.Model);
        // The fitted translation tensor reproduces U, and the libration vanishes.
        Assert.Equal(u, group.T.Select(t => System.Math.Round(t.Value, 9)));
        Assert.All(group.L, l => Assert.Equal(0, l.Value, 9));
        // With no libration, the corrected lengths equal the observed 1.61.
        Assert.All(result.Bonds, b => Assert.Equal(1.61, b.Corrected.Value, 9));
        Assert.All(result.Bonds, b => Assert.True(b.HirshfeldPassed));
    }
}
