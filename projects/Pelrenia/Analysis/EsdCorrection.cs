/*
 * Converts serial correlation in fit residuals into a multiplier for estimated standard
 * deviations. ResidualAnalyzer first reduces the residuals, given as one array set or as segments,
 * to a Durbin-Watson statistic. FromDurbinWatson then maps that statistic to a lag-one correlation
 * rho and a factor.
 */
namespace Pelrenia.Analysis;

using System;

public sealed record EsdCorrection(double DurbinWatson, double Rho, double Factor, string Method, int Points);

public sealed class SerialCorrelationEsdFactor : IEsdCorrection
{
    public const string AutoregressiveMethod = "AR(1) from Durbin-Watson (not the exact Berar-Lelann expression)";

    /// <summary>
    /// Capping rho keeps 1 - rho away from zero, so the factor stays finite; at the cap it is
    /// sqrt(1.99/0.01), about 14.1.
    /// </summary>
    public const double MaxRho = 0.99;

    public EsdCorrection FromResiduals(double[] x, double[] observed, double[] calculated, double[]? errors = null)
    {
        var residual = ResidualAnalyzer.Analyze(x, observed, calculated, errors);
        return FromDurbinWatson(residual.DurbinWatson, residual.Points);
    }

    public static EsdCorrection FromSegments(double[][]? x, double[][]? observed, double[][]? calculated, double[][]? errors)
    {
        var durbinWatson = ResidualAnalyzer.DurbinWatsonBySegments(x, observed, calculated, errors, out var points);
        return FromDurbinWatson(durbinWatson, points);
    }

    public static EsdCorrection FromDurbinWatson(double durbinWatson, int points)
    {
        // A NaN statistic, as returned for too few points or all-zero residuals, passes through as
        // NaN rho and factor.
        if (double.IsNaN(durbinWatson))
        {
            return new EsdCorrection(durbinWatson, double.NaN, double.NaN, AutoregressiveMethod, points);
        }

        // For example, DW 1.0 gives rho 0.5 and factor sqrt(1.5/0.5), about 1.73; DW at or above 2
        // gives rho 0, and a factor of exactly 1.
        var rho = System.Math.Clamp(1.0 - durbinWatson / 2.0, 0.0, MaxRho);
        var factor = rho <= 0 ? 1.0 : System.Math.Sqrt((1.0 + rho) / (1.0 - rho));

        return new EsdCorrection(durbinWatson, rho, factor, AutoregressiveMethod, points);
    }
}
