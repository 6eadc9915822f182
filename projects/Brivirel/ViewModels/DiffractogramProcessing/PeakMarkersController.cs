namespace Brivirel.ViewModels.DiffractogramProcessing;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LiveChartsCore;
using LiveChartsCore.Defaults;

/// <summary>The peak-markers chart series and the flat peak table - one row per retained peak (every selected
///          file processed together). ADR-0163 single-output: the markers are built from each file's peak
///          position/height arrays. Each box is a 3-point line series Bottom to Top to Bottom.</summary>
public sealed class PeakMarkersController
{
    /// <summary>
    /// Rows are shared with the bound table; this controller clears and refills it but never
    /// replaces the collection instance.
    /// </summary>
    private readonly ObservableCollection<PeakListItemViewModel> peakList;
    private readonly Func<DiffractogramProcessingFileViewModel, double[]> inputCurve;
    /// <summary>
    /// Flat point list, three points per item in items order; RemoveBlock relies on item k owning
    /// points 3k to 3k+2.
    /// </summary>
    private readonly ObservableCollection<ObservablePoint> points = new();
    /// <summary>
    /// Parallel to the point blocks: index k here is block k in points. Every append or removal
    /// must touch both together.
    /// </summary>
    private readonly List<PeakListItemViewModel> items = new();
    private ISeries? chartSeries;

    public PeakMarkersController(ObservableCollection<PeakListItemViewModel> peakList,
                                 Func<DiffractogramProcessingFileViewModel, double[]> inputCurve)
    {
        this.peakList = peakList;
        this.inputCurve = inputCurve;
    }

    /// <summary>
    /// Created once on first use and bound to the live points collection, so later edits to points
    /// reach the chart without a new series.
    /// </summary>
    internal ISeries ChartSeries => this.chartSeries ??= ChartSeriesBuilder.CreatePeakLineSeries(
        "Peaks", this.points, ChartSeriesBuilder.ColorPeaks);

    /// <summary>Number of peaks across all selected files (drives ShowPeaks / HasPeaksSeries).</summary>
    public int Count => this.items.Count;

    /// <summary>Rebuilds the chart series and the flat peak table from the selected files' peaks (ADR-0163
    ///          single-output). Each box is a 3-point line series Bottom to Top to Bottom, placed at the
    ///          stored peak position with the stored peak height, drawn from the file's peak-draw
    ///          baseline.</summary>
    public void Rebuild(IReadOnlyList<DiffractogramProcessingFileViewModel> selected)
    {
        this.points.Clear();
        this.items.Clear();
        this.peakList.Clear();
        foreach (var fileSelected in selected)
        {
            if (!fileSelected.HasPeaks)
            {
                continue;
            }
            // The three arrays are parallel per file, but the FWHM array may be missing or
            // shorter; rows past its end get NaN.
            var peakXs = fileSelected.PeakX; var peakHs = fileSelected.PeakHeights; var peakFs = fileSelected.PeakFwhm;
            if (peakXs is null || peakHs is null) { continue; }
            // Only pairs present in both arrays are shown, so a longer position or height array is
            // silently cut to the shorter length.
            var count = Math.Min(peakXs.Length, peakHs.Length);
            if (count == 0) { continue; }
            var sums = new List<(double X, double Y)>(count);
            for (var i = 0; i < count; i++)
            {
                var ch = (peakFs is not null && i < peakFs.Length) ? peakFs[i] : double.NaN;
                var item = new PeakListItemViewModel(fileSelected, i, peakXs[i], peakHs[i], ch);
                this.items.Add(item);
                this.peakList.Add(item);
                sums.Add((peakXs[i], peakHs[i]));
            }
            // Box geometry - Bottom = visible-data min, lift-off = the shared peak-draw baseline.
            var yMin = fileSelected.Y.Length > 0 ? fileSelected.Y.Min() : 0.0;
            foreach (var p in PeakLineGeometry.BuildPeakLinePoints(
                         sums, fileSelected.X, PeakLineGeometry.PeakDrawBaseline(fileSelected), yMin))
            {
                this.points.Add(p);
            }
        }
    }

    /// <summary>Wipes all markers and the table (file removed / workspace closed).</summary>
    public void Clear()
    {
        this.points.Clear();
        this.items.Clear();
        this.peakList.Clear();
    }

    /// <summary>Adds a manual peak at the clicked X across the selected files.</summary>
    public bool AddAt(double x, IReadOnlyList<DiffractogramProcessingFileViewModel> selected, bool appendToChart,
                      double snapTolerance = 0.0, double? clickHeight = null)
    {
        if (selected.Count == 0)
        {
            return false;
        }

        // Keyed by reference so two file view models that compare equal still get their own
        // snapped X.
        var snapped = new Dictionary<DiffractogramProcessingFileViewModel, double>(ReferenceEqualityComparer.Instance);
        foreach (var fileSelected in selected)
        {
            if (clickHeight is { } ch)
            {
                // Free-hand mode stores exactly the clicked X; only the height is derived from the
                // clicked Y.
                snapped[fileSelected] = x; // the chart click is free-hand: X is recorded as clicked
                fileSelected.AddPeak(x, PeakLineGeometry.ClickPeakNetHeight(fileSelected, x, ch));
            }
            else
            {
                // Manual peaks are data reads (ADR-0163 rule): X snapped to the local maximum of the curve
                // the auto pipeline searches, within the snap window, and the height read from that curve.
                var curve = this.inputCurve(fileSelected);
                // With the default snap tolerance of 0.0 the snap window is empty, so the result
                // depends on how SnapToLocalMaximum treats a zero window.
                var xm = PeakLineGeometry.SnapToLocalMaximum(fileSelected.X, curve, x, snapTolerance);
                snapped[fileSelected] = xm;
                fileSelected.AddPeak(xm, PeakLineGeometry.ManualPeakNetHeight(fileSelected, curve, xm));
            }
        }
        // Each stored row is a separate entry on the (file, PeakIndex) contract so the table editing and
        // removal paths are unchanged.
        if (appendToChart)
        {
            foreach (var fileSelected in selected)
            {
                // AddPeak has just appended, so the new peak is the last entry; a file whose
                // arrays are still null is skipped.
                var idx = (fileSelected.PeakX?.Length ?? 0) - 1;
                if (idx >= 0)
                {
                    var peakHs = fileSelected.PeakHeights;
                    if (peakHs is null) { continue; }
                    var peakFs = fileSelected.PeakFwhm;
                    var ch = (peakFs is not null && idx < peakFs.Length) ? peakFs[idx] : double.NaN;
                    // The row shows the snapped X rather than the stored array value, so the two
                    // should agree for the table to match the file.
                    var item = new PeakListItemViewModel(fileSelected, idx, snapped[fileSelected], peakHs[idx], ch);
                    this.Append(item);
                    this.peakList.Add(item);
                }
            }
        }

        return true;
    }

    /// <summary>Removes the peak nearest the click point across all selected files (radius test: the
    ///          normalised 2D distance over X and the peak heights).</summary>
    public bool TryRemoveNearest(double x, double y, double xTolerance)
    {
        // Also guards the Min/Max calls below, which throw on an empty sequence.
        if (this.items.Count == 0)
        {
            return false;
        }

        // Normalise Y by the height range so the radius test treats the two axes equally.
        var ymin = this.items.Min(p => p.Height);
        var ymax = this.items.Max(p => p.Height);
        // Floor of 1.0: equal heights (range 0) would divide by zero, and very small ranges would
        // inflate dy. Example: heights 100 and 400 give yRange 300, so a 30-unit miss scores
        // dyNorm 0.1.
        var yRange = Math.Max(1.0, ymax - ymin);

        var best = double.MaxValue;
        PeakListItemViewModel? hit = null;
        foreach (var it in this.items)
        {
            var dx = Math.Abs(it.Position - x);
            // Only peaks inside the X window are candidates; a click far in Y but within X can
            // still hit when nothing closer exists.
            if (dx > xTolerance)
            {
                continue;
            }

            // With xTolerance 0 only exact X matches pass the test above, and 0/0 makes d NaN,
            // which never wins the comparison.
            var dxNorm = dx / xTolerance;              // Outer edge of the circle stays at 1.0.
            var dyNorm = Math.Abs(it.Height - y) / yRange;
            var d = (dxNorm * dxNorm) + (dyNorm * dyNorm);
            if (d < best)
            {
                best = d;
                hit = it;
            }
        }

        if (hit is null)
        {
            return false;
        }

        this.RemoveItem(hit);
        return true;
    }

    /// <summary>Deletes the selected peak rows across all selected files (ADR-0167 Delete-key handler).
    ///          Removes each selected peak from its file's parallel arrays, re-indexes the remaining rows,
    ///          drops the deleted peaks' boxes from the chart and their rows from the table. Returns
    ///          false when nothing was selected.</summary>
    public bool Delete(IReadOnlyList<PeakListItemViewModel> toDelete)
    {
        if (toDelete.Count == 0)
        {
            return false;
        }

        // Reference set so rows that compare equal are not mistaken for one another when deciding
        // which rows survive.
        var deleted = new HashSet<PeakListItemViewModel>(toDelete, ReferenceEqualityComparer.Instance);
        // Group the peak indices per file so each file's arrays are compacted in one call.
        var byFile = new Dictionary<DiffractogramProcessingFileViewModel, List<int>>(ReferenceEqualityComparer.Instance);
        foreach (var item in toDelete)
        {
            if (!byFile.TryGetValue(item.File, out var list))
            {
                byFile[item.File] = list = new List<int>();
            }
            list.Add(item.PeakIndex);
        }
        foreach (var (fileSelected, indices) in byFile)
        {
            fileSelected.RemovePeaksAt(indices);
            // RemovePeaksAt compacted the file's peak arrays; shift the kept table rows' PeakIndex to
            // match (compact against the still-original values).
            var sortedIndices = indices.OrderBy(i => i).ToList();
            foreach (var row in this.items)
            {
                // Deleted rows keep their old index so RemoveBlock can still find them by
                // reference in items below.
                if (ReferenceEqualityComparer.Instance.Equals(row.File, fileSelected) && !deleted.Contains(row))
                {
                    var shift = 0;
                    for (var i = 0; i < sortedIndices.Count; i++)
                    {
                        if (sortedIndices[i] < row.PeakIndex)
                        {
                            shift++;
                        }
                    }
                    row.PeakIndex -= shift;
                }
            }
        }
        // Blocks are removed only after re-indexing; RemoveBlock looks rows up by reference, so
        // changed PeakIndex values do not matter here.
        foreach (var item in toDelete)
        {
            this.RemoveBlock(item);
            this.peakList.Remove(item);
        }

        return true;
    }

    /// <summary>Appends the item's 3-point marker box to the chart points and the item to the marker
    ///          list.</summary>
    private void Append(PeakListItemViewModel item)
    {
        var fileSelected = item.File;
        // Same bottom rule as Rebuild so an appended box lines up with the boxes from a full
        // rebuild.
        var yMin = fileSelected.Y.Length > 0 ? fileSelected.Y.Min() : 0.0;
        foreach (var p in PeakLineGeometry.BuildPeakLinePoints(
                     new[] { (item.Position, item.Height) }, fileSelected.X,
                     PeakLineGeometry.PeakDrawBaseline(fileSelected), yMin))
        {
            this.points.Add(p);
        }
        this.items.Add(item);
    }

    /// <summary>Removes a peak's box from the chart points and the item from the marker list.</summary>
    private void RemoveBlock(PeakListItemViewModel item)
    {
        var removeAt = this.items.IndexOf(item);
        if (removeAt < 0)
        {
            // Lets Delete and RemoveItem be called for a row that was already removed without
            // shifting some other block's points.
            return; // Already removed.
        }

        // Three points per block: remove the block's points explicitly and compact the rest.
        var baseIdx = removeAt * 3;
        // Highest index first so the earlier removals do not move the points still to be removed.
        this.points.RemoveAt(baseIdx + 2);
        this.points.RemoveAt(baseIdx + 1);
        this.points.RemoveAt(baseIdx);
        this.items.RemoveAt(removeAt);
    }

    /// <summary>Plain removal (double-click / remove-nearest): drops the peak from the file and the chart
    ///          with no pass interplay.</summary>
    private void RemoveItem(PeakListItemViewModel item)
    {
        var peakIndex = item.PeakIndex;
        var fileSelected = item.File;

        // The file's arrays compact first, then every later row of the same file moves down by one
        // to keep (file, PeakIndex) valid.
        fileSelected.RemovePeaksAt([peakIndex]);
        foreach (var it in this.items)
        {
            if (ReferenceEqualityComparer.Instance.Equals(it.File, fileSelected) && it.PeakIndex > peakIndex)
            {
                it.PeakIndex--;
            }
        }

        this.RemoveBlock(item);
        this.peakList.Remove(item);
    }
}
