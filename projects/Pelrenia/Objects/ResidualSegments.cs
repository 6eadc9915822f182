/*
 * Turns each function's X rows into segment lengths, skipping null or empty rows. A normal row
 * adds one segment of its full length, while each row of a restraint block is split into one-point
 * segments.
 */
namespace Pelrenia.Objects;

/// <summary>Per-pattern residual segment lengths for weighted-metric slicing.</summary>
public static class ResidualSegments
{
    public static int[] FromFunctions(IReadOnlyList<ICalculeYc> functions)
    {
        ArgumentNullException.ThrowIfNull(functions);

        var segments = new List<int>();
        foreach (var func in functions)
        {
            var isRestraint = func is IRestraintBlock;
            var rows = func.X ?? [];
            foreach (var row in rows)
            {
                var n = row?.Length ?? 0;
                if (n == 0)
                    continue;
                // A three-point restraint row adds 1, 1, 1; a normal three-point row adds 3.
                if (isRestraint)
                    for (var i = 0; i < n; i++)
                        segments.Add(1);
                else
                    segments.Add(n);
            }
        }

        return segments.ToArray();
    }
}
