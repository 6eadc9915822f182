/*
 * Concatenates per-segment arrays into flat vectors. Flatten joins segments and skips null ones.
 * FlattenErrors builds a sigma vector sized and laid out by a shape array, so each sigma entry
 * lines up with the flattened data point at the same index.
 */
namespace Pelrenia.Analysis;

using System;
using System.Collections.Generic;

public sealed record RestartParameterValue(int Line, int Order, string Label, double Value, double Esd);

public static class ResidualVectors
{
    /// <summary>
    /// The segments array itself must be non-null, because it is enumerated directly; null entries
    /// add no length and are skipped.
    /// </summary>
    public static double[] Flatten(double[][]? segments)
    {
        var length = 0;
        foreach (var segment in segments!)
        {
            length += segment is not null ? segment.Length : 0;
        }

        var output = new double[length];
        var offset = 0;

        foreach (var segment in segments!)
        {
            if (segment is null)
            {
                continue;
            }

            segment.CopyTo(output, offset);
            offset += segment.Length;
        }

        return output;
    }

    /// <summary>
    /// A null errors array yields an empty vector, but shape must be non-null.
    /// </summary>
    public static double[] FlattenErrors(double[][]? errors, double[][]? shape)
    {
        if (errors is null)
        {
            return Array.Empty<double>();
        }

        var length = 0;
        foreach (var segment in shape!)
        {
            length += segment is not null ? segment.Length : 0;
        }

        var output = new double[length];
        var offset = 0;

        for (var s = 0; s < shape!.Length; s++)
        {
            var count = shape[s] is not null ? shape[s]!.Length : 0;

            // When a sigma segment is missing or shorter than its shape segment, the uncovered
            // positions stay zero. Analyze treats zero as no sigma and falls back to its own
            // divisor; extra sigma values beyond the shape length are dropped.
            if (s < errors.Length && errors[s] is { } sigma)
            {
                Array.Copy(sigma, 0, output, offset, System.Math.Min(sigma.Length, count));
            }

            offset += count;
        }

        return output;
    }
}
