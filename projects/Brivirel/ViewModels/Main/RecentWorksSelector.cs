namespace Brivirel.ViewModels.Main;

using Brivirel.Models.HubWorks;

/// <summary>A named work in the recent-works list, with its modified date and χ² formatted in the invariant culture.</summary>
/// <remarks>
/// Dates and numbers are shown in the invariant culture rather than the thread's current culture,
/// so widget text, logs and tests agree (Rule 4).
/// </remarks>
public sealed record RecentWork(WorkInfo Work, string Title, System.DateTime Modified, float Chi2)
  {
    public WorkInfo Work { get; } = Work;

    public System.DateTime Modified { get; } = Modified;

    public float Chi2 { get; } = Chi2;

    /// <summary>
    /// Example: 5 March 2024, 14:07 reads "2024-03-05 14:07" whatever the thread culture.
    /// </summary>
    public string ModifiedText => this.Modified.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Zero or negative χ² shows nothing; 1.234 reads "χ² 1.23".
    /// </summary>
    public string Chi2Text => this.Chi2 > 0
      ? $"χ² {this.Chi2.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}"
      : string.Empty;
  }

/// <summary>Selects the recent-works entries from the open-work rows (§9.7, §4.17).</summary>
/// <remarks>
/// A Basic default (Rule 4.4) with an explicit test seam: the query
/// over workspace rows has no reference input (Rule 4.1), so the truth tests the deterministic function over
/// a constructed row set (test plan B.23, C.32, C.32a).
/// </remarks>
public static class RecentWorksSelector
  {
    /// <summary>The most recently modified works, ordered by modified time then title.</summary>
    /// <remarks>
    /// The default of 8 bounds the list; it is a pure function over its argument, so no state is shared.
    /// </remarks>
    public static System.Collections.Generic.IReadOnlyList<RecentWork> Select(System.Collections.Generic.IEnumerable<RecentWork> works, int max = 8)
    {
      System.ArgumentNullException.ThrowIfNull(works);
      return works
        .OrderByDescending(work => work.Modified)
        .ThenBy(work => work.Title, System.StringComparer.OrdinalIgnoreCase)
        .Take(System.Math.Max(0, max))
        .ToList();
    }
  }
