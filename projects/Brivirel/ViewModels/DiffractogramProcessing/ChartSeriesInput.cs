using System.Collections.Generic;
using Brivirel.ViewModels.Chart;
using SkiaSharp;

namespace Brivirel.ViewModels.DiffractogramProcessing;

// Bundle of everything BuildSeries reads. Record semantics give it value equality, so an
// identical repeat can be recognised as a no-op.
internal sealed record ChartSeriesInput(
    IReadOnlyList<DiffractogramProcessingFileViewModel> Selected,
    SeriesVisibility Visibility,
    SKColor ExperimentalColor,
    bool ShowCustomBackground,
    CustomBackgroundPointsController? CustomBackground,
    PeakMarkersController? Peaks,
    bool SearchMatchMode,
    double[]? SearchMatchModelX,
    double[]? SearchMatchModelY,
    int ChosenPhaseCount)
{
    // Controllers and arrays compare by reference.
    internal RequiredPeakMarkersController? RequiredPeaks { get; init; }
    /// <summary>
    /// Palette takes part in equality, so changing it alone makes the input unequal and forces a
    /// rebuild.
    /// </summary>
    internal ChartPalette Palette { get; init; }
}
