using Pelrenia.CIF;
using Pelrenia.SearchMatch;

namespace Brivirel.Tests.Tools;

public class DiffractionSimulatorTests
{
    // NaCl (Fm-3m, a = 5.64 Å) at Cu Kα1: the strongest lines are (200) and (220), at the Bragg angles
    // 2θ = 2 asin(λ/2d) with d = a/√(h²+k²+l²); (100) and (110) are forbidden by the F centring.
    [Fact]
    public void NaClPatternPeaksAtTheBraggAngles()
    {
        const double a = 5.64, lambda = 1.5406;
        StructureModel model = new StructureEditor().FromCellText("Cell \"F m -3 m\" 5.64\n\tNa \"Na1\" 0 0 0 1 0.01\n\tCl \"Cl1\" 0.5 0.5 0.5 1 0.01\n").Model!;
        using var simulator = new DiffractionSimulator();
        SimulatedPattern pattern = simulator.Simulate(new SimulationRequest(model, new SimulationRadiation(lambda, null, 0), 20, 80, 0.02, true), TestContext.Current.CancellationToken)!;

        Assert.Empty(pattern.Errors);
        static double Bragg(double d) => 2 * System.Math.Asin(lambda / (2 * d)) * 180 / System.Math.PI;
        double strongest = pattern.TwoTheta[Array.IndexOf(pattern.Intensity, pattern.Intensity.Max())];
        Assert.Equal(Bragg(a / 2), strongest, 1);
        SimulatedReflection r220 = pattern.Reflections.Single(r => (System.Math.Abs(r.H), System.Math.Abs(r.K), System.Math.Abs(r.L)) is (2, 2, 0) or (2, 0, 2) or (0, 2, 2));
        Assert.Equal(Bragg(a / System.Math.Sqrt(8)), r220.TwoTheta, 2);
        Assert.DoesNotContain(pattern.Reflections, r => (r.H + r.K) % 2 != 0 || (r.K + r.L) % 2 != 0);
    }
}
