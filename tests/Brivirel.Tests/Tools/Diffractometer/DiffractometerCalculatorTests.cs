using Pelrenia.Diffractometer;

namespace Brivirel.Tests.Tools.Diffractometer;

public class DiffractometerCalculatorTests
{
    [Fact]
    public void A_fixed_slit_spills_over_the_sample_at_low_angles_and_a_displaced_sample_shifts_the_peak()
    {
        // Bragg-Brentano, R = 240 mm, fixed 0.5 deg slit, 20 mm sample lifted 0.1 mm.
        var setup = new DiffractometerSetup { Sample = new FlatSample { HeightDisplacementMm = 0.1 } };
        var calculator = new DiffractometerCalculator();

        var low = calculator.CalculateAt(setup, 10).Fractions!;
        // Footprint R·α/sin θ = 24 mm at 2θ = 10: the 20 mm sample takes 20/24 of the beam.
        Assert.Equal(20 * Math.Sin(5 * Math.PI / 180) / (240 * 0.5 * Math.PI / 180), low.LinearRaw, 6);
        Assert.InRange(low.ExactRaw, 0.75, 0.9);
        var high = calculator.CalculateAt(setup, 60);
        Assert.Equal(1, high.Fractions!.Exact, 9);

        // Δ2θ = -2 s cos θ / R radians.
        Assert.Equal(-2 * 0.1 / 240 * Math.Cos(30 * Math.PI / 180) * 180 / Math.PI, high.Shifts!.Displacement.Value, 9);
    }
}
