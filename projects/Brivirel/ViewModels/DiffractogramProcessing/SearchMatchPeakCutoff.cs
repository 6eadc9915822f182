using System.Collections.Generic;
using System.Linq;
using Brivirel.Business.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// The small-peaks cutoff of the Search Match request: peaks under 0.01 of the global
/// maximum height are dropped before the match. Whether any peak survives decides whether
/// the request may start.
/// </summary>
internal static class SearchMatchPeakCutoff
{
    internal static bool Apply(IReadOnlyList<DiffractogramProcessingFileViewModel> files)
    {
        // The maximum is taken across all files with peaks, so a file's small peaks are judged
        // against the tallest peak anywhere. For example, with a global maximum of 5000, peaks
        // under 50 are dropped.
        var globalMax = PeakHeightCutoff.GlobalMaximum(files.Where(f => f.HasPeaks).Select(f => f.PeakHeights));
        foreach (var file in files)
        {
            if (!file.HasPeaks)
            {
                continue;
            }

            var small = PeakHeightCutoff.IndicesBelowFraction(file.PeakHeights, globalMax, 0.01);
            if (small.Length > 0)
            {
                file.RemovePeaksAt(small);
            }
        }

        // A file counts only when it still has peaks and peak positions after the removal.
        return files.Any(f => f.HasPeaks && f.PeakX is { Length: > 0 });
    }
}
