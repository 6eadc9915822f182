namespace Pelrenia.Math;

/// <summary>The isotropic displacement of an atom in the Debye model.</summary>
public static class DebyeMethods
{
    /// <summary>hbar^2 / (1 amu kB), in Å² K.</summary>
    private const double HbarSquaredOverAmuKb = 48.5075;

    /// <summary>
    /// U (Å²) at temperature <paramref name="temperature"/> (K) of an atom of mass <paramref name="mass"/> (amu)
    /// in a solid of Debye temperature <paramref name="debyeTemperature"/>:
    /// U = 3 hbar² T / (m kB θ²) [φ(θ/T) + θ/(4T)], φ(x) = (1/x) ∫0..x t / (e^t - 1) dt; at T = 0 the zero-point 3 hbar² / (4 m kB θ).
    /// </summary>
    public static double DebyeU(double temperature, double debyeTemperature, double mass)
    {
        double scale = 3 * HbarSquaredOverAmuKb / (mass * debyeTemperature * debyeTemperature);
        if (temperature <= 0) return scale * debyeTemperature / 4;
        double x = debyeTemperature / temperature;
        return scale * temperature * (Phi(x) + x / 4);
    }

    /// <summary>
    /// A room-temperature band of U (<paramref name="lower"/>, <paramref name="upper"/>) carried to
    /// <paramref name="temperature"/>: the lower end as a stiff solid (Debye temperature
    /// <paramref name="debyeHigh"/>), the upper end as a soft one (<paramref name="debyeLow"/>).
    /// </summary>
    public static (double Lower, double Upper) ScaleRange(double lower, double upper, double temperature,
        double debyeLow, double debyeHigh, double roomTemperature) =>
        (lower * DebyeU(temperature, debyeHigh, 1) / DebyeU(roomTemperature, debyeHigh, 1),
         upper * DebyeU(temperature, debyeLow, 1) / DebyeU(roomTemperature, debyeLow, 1));

    /// <summary>φ(x) = (1/x) ∫0..x t / (e^t - 1) dt by Simpson's rule (the integrand is 1 at t = 0).</summary>
    private static double Phi(double x)
    {
        const int Steps = 200;
        double h = x / Steps, sum = 0;
        for (int i = 0; i <= Steps; i++)
        {
            double t = i * h;
            double f = t == 0 ? 1 : t / (System.Math.Exp(t) - 1);
            sum += f * (i == 0 || i == Steps ? 1 : i % 2 == 1 ? 4 : 2);
        }
        return sum * h / 3 / x;
    }
}
