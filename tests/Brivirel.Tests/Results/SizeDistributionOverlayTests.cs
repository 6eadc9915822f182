/*
 * Builds size-distribution overlay curves and checks their means, which are computed numerically
 * from the curve points. Changing the weighting or the plotted quantity must shift the mean as the
 * distribution's moments predict. Sources that cannot give the chosen measure are left out with a
 * note, and Build throws when no source is left.
 */
using Pelrenia.Results;

namespace Brivirel.Tests.Results;

public class SizeDistributionOverlayTests
{
    /// <summary>
    /// Mean 100 and standard deviation 30 in the given distribution type; Cbrt(π/6) is the cube
    /// root of a sphere's volume per diameter cubed.
    /// </summary>
    private static SizeDistributionRecord Lognormal(string type, SizeWeighting weighting)
        => new("grain", type, 100, 30, weighting, 1, System.Math.Cbrt(System.Math.PI / 6), 1);

    /// <summary>
    /// Rectangle rule over the sampled curve: the area and the first moment both use each
    /// right-hand point, and their ratio gives the mean even if the curve is not normalised.
    /// </summary>
    private static double Mean(SizeOverlayCurve curve)
    {
        double area = 0, moment = 0;
        for (int i = 1; i < curve.X.Length; i++)
        {
            double dx = curve.X[i] - curve.X[i - 1];
            area += curve.Y[i] * dx;
            moment += curve.X[i] * curve.Y[i] * dx;
        }
        return moment / area;
    }

    [Theory]
    [InlineData("Lognormal")]
    [InlineData("Gamma")]
    public void VolumeWeightingMovesTheMeanUpAndTheMeasureScalesIt(string type)
    {
        SizeDistributionSource source = new("grain", Lognormal(type, SizeWeighting.Number), true);

        SizeOverlayResult number = SizeDistributionOverlay.Build([source], new(SizeWeighting.Number, SizeQuantity.Diameter, null, 2000));
        SizeOverlayResult volume = SizeDistributionOverlay.Build([source], new(SizeWeighting.Volume, SizeQuantity.Diameter, null, 2000));
        SizeOverlayResult cubeRoot = SizeDistributionOverlay.Build([source], new(SizeWeighting.Number, SizeQuantity.CubeRootVolume, null, 2000));

        Assert.Equal(100, Mean(number.Curves[0]), 1.0);
        // Volume-weighted mean <D⁴>/<D³>: 100·1.09³ = 129.5 for the lognormal, 100 + 3·9 = 127 for the gamma (the 4-sd grid cuts a little of the tail).
        Assert.Equal(type == "Gamma" ? 127 : 129.5, Mean(volume.Curves[0]), 1.0);
        // A sphere's volume is π/6·D³, so the cube-root-volume mean is 100·∛(π/6) ≈ 80.6.
        Assert.Equal(100 * System.Math.Cbrt(System.Math.PI / 6), Mean(cubeRoot.Curves[0]), 1.0);
        Assert.True(number.HighlightFirstCurve);
    }

    [Fact]
    public void SourcesWithoutTheMeasureAreNotedAndNoneLeftIsAnError()
    {
        SizeDistributionSource noSphere = new("cubes", Lognormal("Lognormal", SizeWeighting.Number) with { DiameterFactor = double.NaN }, false);
        // A manual lognormal curve typed as mean 10, spread 3 in nm, turned into a source through
        // the request.
        SizeDistributionSource manual = new SizeOverlayRequest([new SizeOverlayManualCurve("typed", "Lognormal", 10, 3, "nm", "Number", "Diameter")]).ManualSources().Single();

        SizeOverlayResult result = SizeDistributionOverlay.Build([noSphere, manual], new(SizeWeighting.Number, SizeQuantity.Diameter, null, 2000));

        Assert.Equal("typed", Assert.Single(result.Curves).Legend);
        Assert.Contains("cubes", Assert.Single(result.Notes));
        // The manual curve's mean is expected to come out as 100.
        Assert.Equal(100, Mean(result.Curves[0]), 1.0);
        // The only source lacks the measure, so no curve is left and Build throws.
        Assert.Throws<ArgumentException>(() => SizeDistributionOverlay.Build([noSphere], new(SizeWeighting.Number, SizeQuantity.Diameter, null, 10)));
    }
}
