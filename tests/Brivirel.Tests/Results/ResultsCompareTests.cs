using Brivirel.Models.Results;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Results;

namespace Brivirel.Tests.Results;

/// <summary>Two refined models of one data set compared on the results page (Hamilton's test).</summary>
public class ResultsCompareTests : IClassFixture<ViewModelServices>
{
    public ResultsCompareTests() => new VMResultsBootstrappers();

    private static RefinementModelSnapshot Model(string name, double rwp, int parameters) => new()
    {
        Name = name, Rwp = rwp, Chi2 = rwp * 20, ParameterCount = parameters, Points = 4000, Reflections = 60,
        SerialRho = 0.5, DataFingerprint = "nacl.xy",
    };

    [Fact]
    public void TwoModelsOfOneDataSetAreComparedOnTheEffectiveObservations()
    {
        var compare = new ResultsCompareViewModel();
        compare.Simple = Model("simple", 0.100, 10);
        compare.Complex = Model("complex", 0.090, 12);
        compare.CompareCommand.Execute().Subscribe();

        // 4000 points at rho 0.5 count as 1333 observations; a 10 % drop in Rwp for two parameters passes.
        Assert.NotNull(compare.Comparison);
        Assert.Null(compare.Comparison!.Refusal);
        Assert.True(compare.Comparison.RRatio > compare.Comparison.RCritical);
        Assert.Contains(compare.Rows, r => r.Label == "Rwp");
        Assert.NotEmpty(compare.Conclusion);
    }
}
