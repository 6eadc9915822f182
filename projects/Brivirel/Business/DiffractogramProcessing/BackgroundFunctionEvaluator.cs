using System;
using System.Collections.Generic;
using System.Globalization;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Parses inscription-defined background functions and evaluates them on a grid.
/// </summary>
public static class BackgroundFunctionEvaluator
{
    /// <summary>
    /// Parses the numeric tokens after the command name of an inscription FUNCTION line into
    /// coefficients; a leading <c>@</c> or <c>!</c> is dropped and a trailing <c>{…}</c> error
    /// suffix is ignored.
    /// </summary>
    /// <param name="functionLine">The FUNCTION line, command name included.</param>
    /// <returns>The coefficients, or <see langword="null"/> when the line carries none.</returns>
    public static double[]? ParseCoefficients(string? functionLine)
    {
        // Returns null rather than an empty array for a blank line, a bare command name, or tokens
        // that all fail to parse, so callers can treat every "nothing to evaluate" case alike.
        if (string.IsNullOrWhiteSpace(functionLine)) return null;
        string[] tokens = functionLine.Trim().Split(
            (char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        // The first token is the command name and never a coefficient; a line holding only it
        // yields null.
        if (tokens.Length < 2) return null;

        var coefficients = new List<double>(tokens.Length - 1);
        for (int t = 1; t < tokens.Length; t++)
        {
            string token = tokens[t];
            // A leading marker is stripped before parsing, so "@0.5" and "!0.5" both give 0.5.
            if (token.Length > 0 && (token[0] == '@' || token[0] == '!'))
                token = token[1..];
            // The brace suffix is cut before parsing, so "1.25{3}" yields 1.25; a token that is
            // only a brace suffix becomes empty and is skipped.
            int error = token.IndexOf('{');
            if (error >= 0) token = token[..error];
            // Invariant culture keeps "1.5" meaning one and a half whatever the user's locale is;
            // tokens that fail to parse are dropped silently, which shifts the index of every
            // later coefficient.
            if (double.TryParse(token, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out double value))
                coefficients.Add(value);
        }
        return coefficients.Count > 0 ? coefficients.ToArray() : null;
    }

    /// <summary>
    /// Finds, in free-form inscription text, the first line whose command name is a background
    /// function family (Chebyshev, Polynomial or CosineFourier, in any case) and reads its coefficients.
    /// </summary>
    /// <returns><see langword="false"/> when no line names a family or the line carries no coefficient.</returns>
    public static bool TryDetectFunction(string? text, out CustomBackgroundFunction function, out double[] coefficients)
    {
        function = CustomBackgroundFunction.Chebyshev;
        coefficients = Array.Empty<double>();
        if (string.IsNullOrWhiteSpace(text)) return false;
        foreach (string line in text.Split('\n'))
        {
            string[] tokens = line.Trim().Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0 || !char.IsLetter(tokens[0][0])
                || !Enum.TryParse(tokens[0], true, out function)
                || function == CustomBackgroundFunction.FreeForm)
                continue;
            double[]? parsed = ParseCoefficients(line);
            if (parsed == null) return false;
            coefficients = parsed;
            return true;
        }
        function = CustomBackgroundFunction.Chebyshev;
        return false;
    }

    /// <summary>
    /// Evaluates the function's series <c>Σ cₖ Pₖ(x)</c> on <paramref name="x"/>; for the
    /// polynomial families the grid is first mapped from <c>[xMin, xMax]</c> onto <c>[-1, 1]</c>,
    /// the cosine/Fourier family uses it as it is.
    /// </summary>
    /// <param name="function">The function family.</param>
    /// <param name="coefficients">Coefficients from <see cref="ParseCoefficients"/>.</param>
    /// <param name="xMin">Lower end of the data range, mapped to -1.</param>
    /// <param name="xMax">Upper end of the data range, mapped to 1.</param>
    /// <param name="x">The grid.</param>
    /// <returns>The evaluated function, one value per grid point.</returns>
    public static double[] Evaluate(
        CustomBackgroundFunction function, double[] coefficients, double xMin, double xMax, double[] x)
    {
        ArgumentNullException.ThrowIfNull(coefficients);
        ArgumentNullException.ThrowIfNull(x);
        var values = new double[x.Length];
        int n = coefficients.Length;
        // With no coefficients every grid point stays zero.
        if (n == 0) return values;

        // The cosine family works on raw x, so xMin and xMax play no part in it and a zero span is
        // harmless here.
        if (function == CustomBackgroundFunction.CosineFourier)
        {
            for (int i = 0; i < x.Length; i++)
            {
                double total = 0;
                for (int k = 0; k < n; k++)
                    total += coefficients[k] * Math.Cos(k * x[i]);
                values[i] = total;
            }
            return values;
        }

        double span = xMax - xMin;
        // A zero span would divide by zero in the mapping; every basis term beyond the first is
        // dropped and the constant term alone is returned.
        if (span == 0)
        {
            Array.Fill(values, coefficients[0]);
            return values;
        }

        double sum = xMax + xMin;
        for (int i = 0; i < x.Length; i++)
        {
            // Map x onto [-1, 1].
            double u = (2.0 * x[i] - sum) / span;
            double total;
            if (function == CustomBackgroundFunction.Chebyshev)
            {
                // T(n+1,x) = 2x·T(n,x) − T(n−1,x).
                total = coefficients[0];
                if (n > 1) total += coefficients[1] * u;
                // previous and last start as T0 = 1 and T1 = u; for n = 3 and u = 0.5, T2 =
                // 2·0.5·0.5 − 1 = −0.5.
                double previous = 1, last = u;
                for (int k = 2; k < n; k++)
                {
                    double next = 2.0 * u * last - previous;
                    total += coefficients[k] * next;
                    previous = last;
                    last = next;
                }
            }
            else
            {
                // Every family other than Chebyshev and cosine falls through to the plain power
                // series Σ cₖ uᵏ.
                total = 0;
                double power = 1;
                for (int k = 0; k < n; k++)
                {
                    total += coefficients[k] * power;
                    power *= u;
                }
            }
            values[i] = total;
        }
        return values;
    }
}
