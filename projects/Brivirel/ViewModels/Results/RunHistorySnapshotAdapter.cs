using System.Globalization;
using Brivirel.Models.Results;
using Pelrenia.Analysis;
using Pelrenia.Runs;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Turns a run-history entry into the model snapshot the history diagrams draw, with no file behind.
/// </summary>
/// <remarks>
/// The snapshot carries a key written here in place of a file path.
/// </remarks>
internal static class RunHistorySnapshotAdapter {
    private const string Prefix = "run:";

    /// <summary>
    /// The key of one run in the ladder diagrams, 'run:&lt;work&gt;/&lt;number&gt;'.
    /// </summary>
    internal static string KeyOf(string work, int number) {
        // For example, work 'w1' and number 7 give 'run:w1/7'. TryGetRunNumber reads back the part
        // after the last slash.
        return string.Create(CultureInfo.InvariantCulture, $"{Prefix}{work}/{number}");
    }

    /// <summary>
    /// <see langword="true"/> if the path was written by <see cref="KeyOf"/>.
    /// </summary>
    internal static bool IsRunKey(string filePath) {
        // The comparison is ordinal, so the culture cannot change which paths count as run keys. A
        // null path is not a run key.
        return filePath is not null && filePath.StartsWith(Prefix, StringComparison.Ordinal);
    }

    /// <summary>
    /// The run number of a run key, or false for any other path.
    /// </summary>
    internal static bool TryGetRunNumber(string filePath, out int number) {
        // The number is zero whenever the method returns false.
        number = 0;
        if (!IsRunKey(filePath)) {
            return false;
        }

        var slash = filePath.LastIndexOf('/');
        // LastIndexOf lets the work contain slashes. The checks need the slash to sit after the
        // prefix and at least one character to follow it; for example 'run:a/b/12' gives 12.
        // NumberStyles.None turns away signs, spaces and separators, so 'run:w/-3' and 'run:w/ 3'
        // fail.
        return slash > Prefix.Length - 1
               && slash < filePath.Length - 1
               && int.TryParse(filePath.AsSpan(slash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out number);
    }

    /// <summary>
    /// The name a run is shown by in the diagrams - its pin with the run number, else 'Run &lt;number&gt;'.
    /// </summary>
    internal static string NameOf(RunHistoryEntry entry) {
        ArgumentNullException.ThrowIfNull(entry);
        var number = entry.Number.ToString(CultureInfo.InvariantCulture);
        // A pin made only of whitespace counts as no pin. Pin 'best' on run 12 gives 'best (run
        // 12)', and no pin gives 'Run 12'.
        return string.IsNullOrWhiteSpace(entry.Pin) ? $"Run {number}" : $"{entry.Pin} (run {number})";
    }

    /// <summary>
    /// The model snapshot a run entry stands for, or null for an entry without a summary.
    /// </summary>
    internal static RefinementModelSnapshot? From(RunHistoryEntry entry, string work, string name) {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(work);

        // Both summaries are needed. The derived one gives Rwp and the counts, and the raw one
        // gives Rexp. Either one missing yields null, not a half-filled snapshot.
        if (RunHistoryModelSummary.From(entry) is not { } summary || entry.Summary is not { } runSummary) {
            return null;
        }

        // chi-squared and Rexp are the run's own figures; the pattern chi-squared is not kept in a run summary, so it goes as NaN
        return new RefinementModelSnapshot {
            Name = name,
            WorkFolder = work,
            SavedAtUtc = entry.StartedUtc,
            Rwp = summary.Rwp,
            Chi2 = entry.Chi2 ?? double.NaN,
            RExp = runSummary.Rexp ?? double.NaN,
            Chi2Pattern = double.NaN,
            RestraintCount = 0,
            ParameterCount = summary.ParameterCount,
            Points = summary.Points,
            Reflections = summary.Reflections,
            SerialRho = summary.SerialRho,
            DataFingerprint = summary.DataFingerprint,
            FilePath = KeyOf(work, entry.Number)
        };
    }
}
