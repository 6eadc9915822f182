/*
 * Checks the F-distribution helpers against tabulated 95% critical values, then uses the F
 * distribution to compare a simple model with one that has an extra parameter.
 */
using BaseLibrary.Math;
using Pelrenia.Analysis;

namespace Brivirel.Tests.BaseLibrary;

public class DistributionsTests
{
    [Theory]
    [InlineData(1, 100, 3.936)]
    [InlineData(2, 10, 4.103)]
    [InlineData(5, 20, 2.711)]
    public void FCriticalValuesMatchTables(double d1, double d2, double critical)
    {
        // The check runs both ways, so each function must undo the other to three decimals:
        // FInverseCumulative(1, 100, 0.95) gives 3.936, and FCumulative(1, 100, 3.936) gives back
        // 0.95.
        Assert.Equal(critical, Distributions.FInverseCumulative(d1, d2, 0.95), 3);
        Assert.Equal(0.95, Distributions.FCumulative(d1, d2, critical), 3);
    }

    [Fact]
    public void HamiltonTestComparesModelsWithTheFDistribution()
    {
        var simple = new ModelSummary(0.1, 10, 111, "data");
        // R ratio 1.02 against Hamilton's critical sqrt(3.936/100 + 1) ≈ 1.0195 for one added parameter.
        ModelComparison comparison = new HamiltonTest().Compare(simple, new ModelSummary(0.1 / 1.02, 11, 111, "data"));
        Assert.Null(comparison.Refusal);
        Assert.Equal(1.0195, comparison.RCritical, 4);
        Assert.True(comparison.ComplexIsBetter);
        // The ratio 1.02 lies just past the critical 1.0195, so the p-value must fall just under
        // 0.05, between 0.04 and 0.05.
        Assert.InRange(comparison.PValue, 0.04, 0.05);
    }
}
