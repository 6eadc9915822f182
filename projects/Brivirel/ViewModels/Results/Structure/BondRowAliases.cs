using System.Collections.Generic;
using System.Linq;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>The aliasing of equal bonds of the removed-bonds list: rows with the same unordered (label, site) of the ends (the site -1 for a label-only row, distinct from every real site) and the same element are one group.</summary>
public static class BondRowAliases
{
    /// <summary>Groups the rows by their unordered ends and bond element.</summary>
    /// <param name="rows">The end labels, end sites (-1 for a label-only end) and bond element of the rows.</param>
    /// <returns>For each row (index order), the rows sharing its ends and element (ascending; never empty).</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="rows"/> is <see langword="null"/>.</exception>
    public static IReadOnlyList<int[]> Groups(IReadOnlyList<(string FirstLabel, int FirstSite, string SecondLabel, int SecondSite, string Element)> rows)
    {
        System.ArgumentNullException.ThrowIfNull(rows);
        // Groups are keyed by the ordered end pair plus element, so A–B and B–A share one list.
        Dictionary<(string First, string Second, string Element), List<int>> byKey = [];
        (string First, string Second, string Element)[] keys = new (string, string, string)[rows.Count];
        for (int i = 0; i < rows.Count; i++)
        {
            (string firstLabel, int firstSite, string secondLabel, int secondSite, string element) = rows[i];
            // A label-only end is keyed by its label and a real end by its site number, so both
            // kinds never collide.
            string first = End(firstLabel, firstSite);
            string second = End(secondLabel, secondSite);
            (string a, string b) = string.CompareOrdinal(first, second) <= 0 ? (first, second) : (second, first);
            keys[i] = (a, b, element);
            if (!byKey.TryGetValue(keys[i], out List<int>? group))
            {
                byKey[keys[i]] = group = [];
            }

            // Indices are appended in loop order, so each group list is ascending.
            group.Add(i);
        }

        int[][] result = new int[rows.Count][];
        for (int i = 0; i < rows.Count; i++)
        {
            // Every row gets its own copy of its group, which always contains the row itself, so
            // no group is empty.
            result[i] = [.. byKey[keys[i]]];
        }

        return result;
    }

    /// <summary>One end as its key: the label for a label-only end, otherwise the site number.</summary>
    private static string End(string label, int site) => site < 0
        ? "L:" + label
        : "#" + site.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The rows of the groups standing for the given rows (union, ascending), rows outside the list standing for themselves.</summary>
    /// <param name="groups">The groups (BondRowAliases.Groups).</param>
    /// <param name="rows">The rows.</param>
    /// <returns>The union of the groups of the rows; rows outside the groups stay by themselves.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="groups"/> or <paramref name="rows"/> is <see langword="null"/>.</exception>
    public static IReadOnlyList<int> Expand(IReadOnlyList<int[]> groups, IEnumerable<int> rows)
    {
        System.ArgumentNullException.ThrowIfNull(groups);
        System.ArgumentNullException.ThrowIfNull(rows);
        SortedSet<int> expanded = [];
        foreach (int row in rows)
        {
            // The unsigned comparison also treats negative rows as outside the groups, and those
            // rows stand for themselves.
            if ((uint)row < (uint)groups.Count)
            {
                expanded.UnionWith(groups[row]);
            }
            else
            {
                expanded.Add(row);
            }
        }

        // The SortedSet yields the union in ascending order with duplicates removed.
        return [.. expanded];
    }

    /// <summary>Whether a row is drawn: none of its group is in the removed set (a row outside the groups: it is not in the removed set itself).</summary>
    /// <param name="groups">The groups (BondRowAliases.Groups).</param>
    /// <param name="row">The row.</param>
    /// <param name="removed">The removed rows.</param>
    /// <returns><see langword="true"/> when the row is drawn.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="groups"/> or <paramref name="removed"/> is <see langword="null"/>.</exception>
    public static bool IsDrawn(IReadOnlyList<int[]> groups, int row, IReadOnlySet<int> removed)
    {
        System.ArgumentNullException.ThrowIfNull(groups);
        System.ArgumentNullException.ThrowIfNull(removed);
        // Rows with no group, negative ones included, are drawn unless they are themselves
        // removed.
        if ((uint)row >= (uint)groups.Count)
        {
            return !removed.Contains(row);
        }

        // One removed alias hides the whole group, e.g. removing row 2 of group {0,2} also hides
        // row 0.
        foreach (int alias in groups[row])
        {
            if (removed.Contains(alias))
            {
                return false;
            }
        }

        return true;
    }
}
