using Pelrenia.Math.Matrix;

namespace Pelrenia.Objects;

/// <summary>
/// Diagnoses collinear subsets of a symmetric weighted normal matrix given in
/// correlation (unit-diagonal) form, using its eigen-decomposition: ill-conditioned
/// eigendirections are examined for the parameters that contribute to them.
/// </summary>
public static class CollinearityDiagnostics
{
    /// <summary>
    /// Returns the union of the parameter indices of all sets of at least <paramref name="minGroup"/>
    /// parameters that are mutually exactly (or near-exactly) collinear, given the symmetric weighted
    /// normal matrix in correlation (unit-diagonal) form. Empty when the matrix is well-conditioned or
    /// too small.
    /// </summary>
    public static List<int> FindCollinearGroups(
        iMatrix scaledNormal,
        double conditionLimit,
        double proportionLimit,
        int minGroup)
    {
        var result = new List<int>();
        int n = scaledNormal.RowCount;
        // Fewer than two parameters, or fewer than minGroup, gives an empty list.
        if (n < 2 || n < minGroup)
            return result;

        double[] eigenvalues;
        MatrixArrays eigenvectors;
        try
        {
            MatrixMethods.SymmetricEigen(scaledNormal, out eigenvalues, out eigenvectors, 50);
        }
        catch
        {
            // Any solver exception yields an empty list rather than propagating.
            return result;
        }

        // The last eigenvalue is taken as the largest, so the solver must return them in ascending
        // order.
        double largest = eigenvalues[n - 1];
        if (!(largest > 0.0) || double.IsNaN(largest))
            return result;

        // Squared scaled column norm of each row (denominator of the contribution test).
        var scaledColumnNormSquared = new double[n];
        // Sum of v²/λ over all eigenvectors is the row's diagonal element of the inverse, which
        // each eigenvector's share is later divided by.
        for (int row = 0; row < n; row++)
        {
            double sum = 0.0;
            for (int eigenIndex = 0; eigenIndex < n; eigenIndex++)
            {
                // Floor at 1e-12 keeps the division finite for zero or negative eigenvalues.
                double eigenvalue = eigenvalues[eigenIndex] > 1e-12 ? eigenvalues[eigenIndex] : 1e-12;
                double v = eigenvectors[row, eigenIndex];
                sum += v * v / eigenvalue;
            }

            scaledColumnNormSquared[row] = sum;
        }

        var includedRows = new SortedSet<int>();
        for (int eigenIndex = 0; eigenIndex < n; eigenIndex++)
        {
            double eigenvalue = eigenvalues[eigenIndex] > 1e-12 ? eigenvalues[eigenIndex] : 1e-12;
            // Condition index sqrt(largest/λ); the negated comparison also treats NaN as
            // ill-conditioned. Example: largest 4 and λ 1e-4 give 200.
            bool illConditioned = !(System.Math.Sqrt(largest / eigenvalue) < conditionLimit);
            if (!illConditioned)
                continue;

            var group = new List<int>();
            for (int row = 0; row < n; row++)
            {
                double v = eigenvectors[row, eigenIndex];
                double contribution = scaledColumnNormSquared[row] > 0.0
                    ? v * v / eigenvalue / scaledColumnNormSquared[row]
                    : 0.0;
                // A row's contributions across all eigenvectors sum to one, so proportionLimit is
                // a fraction in [0, 1].
                if (contribution >= proportionLimit)
                    group.Add(row);
            }

            // Groups smaller than minGroup are dropped; the result is a sorted union, so separate
            // groups are not told apart.
            if (group.Count >= minGroup)
            {
                foreach (int row in group)
                    includedRows.Add(row);
            }
        }

        return includedRows.ToList();
    }

    /// <summary>Jagged-array convenience wrapper.</summary>
    public static List<int> FindCollinearGroups(
        double[][] scaledNormal,
        double conditionLimit,
        double proportionLimit,
        int minGroup)
        => FindCollinearGroups(
            new MatrixArrays(scaledNormal), conditionLimit, proportionLimit, minGroup);

    /// <summary>
    /// Connected components of an undirected edge graph over <c>n</c> nodes using
    /// union-find with path compression. Each edge is a pair of node indices in
    /// <c>[0, n)</c>. Returns one group per component containing at least one
    /// edge — singleton components (no edges) are dropped — so the caller can
    /// gate on the minimum equations threshold separately.
    /// </summary>
    public static List<List<int>> ConnectedComponents(
        IReadOnlyList<(int A, int B)> edges,
        int n)
    {
        var components = new List<List<int>>();
        // Null or empty edge list, or n not positive, gives no components.
        if (edges is null || edges.Count == 0 || n <= 0)
            return components;

        var parent = new int[n];
        for (int i = 0; i < n; i++) parent[i] = i;

        int Find(int x)
        {
            while (parent[x] != x)
            {
                // Path halving: each visited node is pointed at its grandparent.
                parent[x] = parent[parent[x]];
                x = parent[x];
            }
            return x;
        }

        var involved = new HashSet<int>();
        for (int k = 0; k < edges.Count; k++)
        {
            (int a, int b) = edges[k];
            // Out-of-range edges are skipped entirely; their endpoints are not marked as involved.
            if (a < 0 || a >= n || b < 0 || b >= n) continue;
            int ra = Find(a);
            int rb = Find(b);
            if (ra != rb) parent[ra] = rb;
            // A self-loop (a equal to b) still marks the node, so it comes back as a one-node
            // component.
            involved.Add(a);
            involved.Add(b);
        }

        var groupsByRoot = new Dictionary<int, List<int>>();
        foreach (int idx in involved)
        {
            int root = Find(idx);
            if (!groupsByRoot.TryGetValue(root, out var list))
            {
                list = new List<int>();
                groupsByRoot[root] = list;
            }
            list.Add(idx);
        }

        // Component order follows dictionary enumeration; members within each component are sorted
        // ascending.
        foreach (var kv in groupsByRoot)
        {
            kv.Value.Sort();
            components.Add(kv.Value);
        }

        return components;
    }
}
