namespace Brivirel.ViewModels.DiffractogramProcessing;

using System;
using System.Collections.ObjectModel;
using System.Linq;

using Brivirel.ViewModels.Base;

/// <summary>File-interaction and peak-table commands for the peak-markers screen (ADR-0167 step 5): the
///          row-Delete handler (<see cref="Delete"/>) and the chart interactions - click to add a peak,
///          double-click to remove one - next to their only callers. Holds the same shared
///          <see cref="PeakMarkersController"/> and <see cref="ChartSeriesViewModel"/> instances the host
///          wires its pass/undo path to.</summary>
public sealed class PeakMarkersViewModel : ViewModelBase
{
    private readonly PeakMarkersController markers;
    private readonly ChartSeriesViewModel curves;
    private readonly ObservableCollection<DiffractogramProcessingFileViewModel> files;
    private readonly IPeakMarkersHost host;

    public PeakMarkersViewModel(PeakMarkersController markers, ChartSeriesViewModel curves,
                                ObservableCollection<DiffractogramProcessingFileViewModel> files,
                                IPeakMarkersHost host)
    {
        // Only host is null-checked; the other dependencies are taken as given.
        ArgumentNullException.ThrowIfNull(host);

        this.markers = markers;
        this.curves = curves;
        this.files = files;
        this.host = host;
    }

    /// <summary>Deletes the selected peak rows across every file that holds a selected peak (ADR-0167 -
    ///          the Delete-key / Delete-button handler). Removes each selected peak from its file's parallel
    ///          arrays via the controller, republishes the chart series, then adjusts the Y axis and marks
    ///          the results dirty - the peak counterpart of <see cref="AddAt"/>/<see cref="RemoveNearest"/>.
    ///          No-op when nothing was selected.</summary>
    /// <param name="toDelete">The peak table rows bound to the DataGrid selection.</param>
    public void Delete(System.Collections.Generic.IReadOnlyList<PeakListItemViewModel> toDelete)
    {
        if (!this.markers.Delete(toDelete))
        {
            return; // Nothing was selected / removed.
        }

        // Republish the whole series so LiveChartsCore redraws the markers.
        this.curves.HasPeaksSeries = this.markers.Count > 0;
        this.curves.Republish();
        this.host.ApplyAutoYZoom();
        this.host.MarkResultsDirty();
    }

    /// <summary>
    /// Adds a peak at the clicked X across every selected diffractogram. When the peak series is already
    /// on the chart the new markers are appended and the series republished; otherwise the host rebuilds
    /// the series.
    /// </summary>
    /// <param name="x">Clicked X in axis data units.</param>
    /// <param name="y">Clicked Y in axis data units (used as the click height when not read from data).</param>
    /// <param name="heightFromData">
    /// True: the peak is snapped to the curve's local maximum and its height read from the data. False:
    /// the peak is placed at the clicked X and its height derived from the clicked Y.
    /// </param>
    public void AddAt(double x, double y, double snapTolerance = 0.0, bool heightFromData = true)
    {
        var selected = this.files.Where(f => f.IsSelected).ToList();
        // Read before the add, because it decides both whether the controller appends boxes and
        // which refresh path runs below.
        var hasSeries = this.curves.PeakSeriesPresent();

        if (!this.markers.AddAt(x, selected, hasSeries, snapTolerance,
                                heightFromData ? null : y))
        {
            // Only an empty selection returns false, so nothing is refreshed or marked dirty.
            return;
        }

        if (hasSeries)
        {
            this.curves.HasPeaksSeries = this.markers.Count > 0;
            this.curves.Republish();
        }
        else
        {
            // No peak series yet: the host rebuilds the chart series so the new peaks appear.
            this.host.RebuildSeries();
        }

        // Runs on both paths because the new markers can reach above the current Y range.
        this.host.ApplyAutoYZoom();
        this.host.MarkResultsDirty();
    }

    /// <summary>
    /// Removes the peak nearest the click point across all selected diffractograms. Uses the clicked Y
    /// to factor the vertical distance - otherwise a peak with the wrong height could satisfy the
    /// click-X condition and the wrong one would vanish.
    /// </summary>
    public void RemoveNearest(double x, double y, double xTolerance)
    {
        if (!this.markers.TryRemoveNearest(x, y, xTolerance))
        {
            return;
        }

        this.curves.HasPeaksSeries = this.markers.Count > 0;
        this.curves.Republish();
        this.host.ApplyAutoYZoom();
        this.host.MarkResultsDirty();
    }
}
