using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.LiveCharts;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using Pelrenia.Results;
using SkiaSharp;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Shared, dismissable Fit Chart panel.
/// </summary>
public sealed partial class ResultsFitChartViewModel : ViewModelBase
{
    private FitChartExperimental[] data = [];
    private int shownIndex = -1;
    private bool isDark;

    // Phase ticks are one series per phase, so the group shows at once while a phase alone keeps
    // the same layout.
    private readonly List<ScatterSeries<ObservablePoint, VariableSVGPathGeometry>> phaseSeries = [];
    private ResultsPhase? soloPhase;
    private ResultsPhase? highlightPhase;
    private double? highlightTwoTheta;
    private LineSeries<ObservablePoint>? highlightSeries;
    private int highlightPhaseIndex = -1;
    private readonly Subject<FitChartPick> reflectionPicked = new();

    public ObservableCollection<ISeries> Series { get; } = [];

    public Axis[] XAxes { get; } =
    [new Axis { Name = "2θ (°)", NameTextSize = 12, TextSize = 11 }];

    public Axis[] YAxes { get; } =
    [new Axis { Name = "Intensity", NameTextSize = 12, TextSize = 11 }];

    public object ToSyncThreadSafe { get; } = new();

    [Reactive]
    public partial bool IsOpen { get; set; } = true;

    [Reactive]
    public partial double Height { get; set; } = 240;

    [Reactive]
    public partial string Title { get; [MemberNotNull(nameof(Title))] private set; } = string.Empty;

    [Reactive]
    public partial bool HasData { get; private set; }

    [Reactive]
    public partial bool IsShown { get; private set; }

    [Reactive]
    public partial SolidColorPaint LegendTextPaint { get; [MemberNotNull(nameof(LegendTextPaint))] private set; } =
        new SolidColorPaint(new SKColor(70, 70, 70));

    // fires when a reflection tick is clicked: the picked phase with every pickable reflection
    // in range (merged peaks pick together) and the reflection nearest to the click.
    public IObservable<FitChartPick> ReflectionPicked => reflectionPicked;

    [Reactive]
    private partial double? HighlightedTwoTheta { get; set; }

    public ResultsFitChartViewModel()
    {
        this.WhenAnyValue(x => x.IsOpen, x => x.HasData, (open, has) => open && has)
            .Subscribe(x => IsShown = x);

        // Skip(1) drops the initial value WhenAnyValue emits on subscribe. After that, any user
        // open or close while collapsed cancels the image collapse and the pending reopen.
        this.WhenAnyValue(x => x.IsOpen)
            .Skip(1)
            .Where(_ => !changingForImage)
            .Subscribe(_ =>
            {
                IsCollapsedForImage = false;
                reopenOnLeave = false;
            });
    }

    /// <summary>
    /// True while the host tab is Image. Collapsing is CollapseForImage's visual shortcut:
    /// reopening and the IsOpen toggle stay functional, so no one is ever cut off.
    /// </summary>
    public bool IsCollapsedForImage { get; private set; }

    private bool reopenOnLeave;
    private bool changingForImage;

    /// <summary>
    /// Collapses or reopens for an image host. The panel knows nothing about tabs:
    /// the host decides and calls this on its selection-changed instants.
    /// </summary>
    public void CollapseForImage(bool imageTab)
    {
        // Repeated calls with the same tab state do nothing, so reopenOnLeave is never overwritten
        // by an already-collapsed state.
        if (imageTab && !IsCollapsedForImage)
        {
            // Remembers whether the panel was open so that leaving the image tab restores exactly
            // that state. A panel closed before the tab switch stays closed.
            reopenOnLeave = IsOpen;
            IsCollapsedForImage = true;
            // Suppresses the IsOpen subscription in the constructor, so this programmatic close
            // does not count as a user toggle and clear reopenOnLeave.
            changingForImage = true;
            IsOpen = false;
            changingForImage = false;
        }
        else if (!imageTab && IsCollapsedForImage)
        {
            IsCollapsedForImage = false;
            if (reopenOnLeave)
            {
                changingForImage = true;
                IsOpen = true;
                changingForImage = false;
            }
            reopenOnLeave = false;
        }
    }

    /// <summary>
    /// Takes the diffractograms of what the tab opened: Phases, Runs, or Workspaces share the
    /// one panel, so the dataset's shape — one set or one set per job — is the panel's business
    /// and hosts and this panel stay payload-blind.
    /// </summary>
    public void SetData(FitChartExperimental[] experimentals, bool isDarkTheme)
    {
        // A null array is treated as empty, so HasData goes false and no rebuild runs.
        data = experimentals ?? [];
        isDark = isDarkTheme;
        shownIndex = -1;
        soloPhase = null;
        // All per-dataset state is reset before Rebuild, because shownIndex -1 forces ShowFor to
        // rebuild on its next call.
        Series.Clear();
        phaseSeries.Clear();
        highlightPhase = null;
        highlightTwoTheta = null;
        highlightSeries = null;
        highlightPhaseIndex = -1;
        HighlightedTwoTheta = null;
        Title = string.Empty;
        HasData = data.Length > 0;
        if (data.Length > 0)
            Rebuild(0);
    }

    /// <summary>
    /// Shows the chart for a selected item — the host's selection, resolved here: a phase row
    /// finds its experimental by containment and is soloed, a data row by Source with a label
    /// fallback for payloads that rematerialize rows, and any other item shows the first
    /// experimental with all its phases. View-model items and fits without a diffractogram
    /// set are ignored.
    /// </summary>
    public void ShowFor(object item)
    {
        // View-model items are ignored, and so is everything when there is no data. In that case
        // shownIndex stays -1 and data[shownIndex] below would be out of range.
        if (data.Length == 0 || item is ViewModelBase)
            return;

        var experimentalIndex = 0;
        var phase = item as ResultsPhase;
        if (phase is not null)
        {
            // A phase not found in any experimental falls back to the first one, and it is still
            // soloed there. Its ticks then match no series, so every phase row is hidden.
            var found = Array.FindIndex(data, e => e.Phases.Any(p => ReferenceEquals(p.Source, phase)));
            experimentalIndex = found >= 0 ? found : 0;
        }
        else if (item is ResultsData dataItem)
        {
            var found = Array.FindIndex(data, e => ReferenceEquals(e.Source, dataItem));
            // Only experimentals without a Source are tried by label, so a row bound to another
            // Source is never taken by a label collision.
            if (found < 0)
                // Rematerialization rebuilds rows over loaded fits with the same content
                found = Array.FindIndex(data, e => e.Source is null && e.Label == dataItem.Label);
            experimentalIndex = found >= 0 ? found : 0;
        }

        soloPhase = phase;
        // Rebuilding only on an index change keeps existing series, and the chart's zoom, when the
        // selection stays within one experimental.
        if (experimentalIndex != shownIndex)
            Rebuild(experimentalIndex);

        // one phase soloed (its ticks under the whole profile) or the group (all ticks at once)
        var experimental = data[shownIndex];
        // Assumes phaseSeries matches experimental.Phases one to one, which Rebuild guarantees for
        // the shown index.
        for (var i = 0; i < phaseSeries.Count; i++)
        {
            var owned = phase is not null && ReferenceEquals(experimental.Phases[i].Source, phase);
            phaseSeries[i].IsVisible = phase is null || owned;

            // soloed: ticks ride the first row's y like the group rows —
            // same layout for one phase and for the group, so tick rows never reshuffle.
            if (owned && i > 0)
                phaseSeries[i].Values = FirstRow(experimental.Phases[i].Ticks, experimental.FirstTickRowY);
            else if (!ReferenceEquals(phaseSeries[i].Values, experimental.Phases[i].Ticks))
                phaseSeries[i].Values = experimental.Phases[i].Ticks;
        }

        // ShowFor can change the solo state and the experimental, and both affect the rule's
        // bottom and whether the phase belongs here. So the highlight is rebuilt.
        if (highlightPhase is not null)
        {
            ApplyHighlight();
            if (highlightSeries is not null)
                ApplyTheme(isDark); // recolor the new highlight series
        }
    }

    private static ObservableCollection<ObservablePoint> FirstRow(IEnumerable<ObservablePoint> ticks, double y)
        => new(ticks.Select(t => t is null ? null! : new ObservablePoint(t.X, y)));

    public void ApplyTheme(bool isDarkTheme)
    {
        isDark = isDarkTheme;
        var colors = isDark ? BrivirelStatic.ChartColorsDark : BrivirelStatic.ChartColorsLight;
        var experimentalColor = isDark
            ? BrivirelStatic.DiffractogramExperimentalColorDark
            : BrivirelStatic.DiffractogramExperimentalColorLight;

        for (var i = 0; i < Series.Count; i++)
        {
            switch (Series[i])
            {
                // Series order is fixed by Rebuild: index 0 is Observed, 1 is Calculated, 2 is
                // Difference, then phase ticks and, last, the highlight rule. The index guards
                // here depend on that order.
                case LineSeries<ObservablePoint> line when i == 0:
                    line.Stroke = new SolidColorPaint(Color(experimentalColor)) { StrokeThickness = 1f };
                    break;
                case LineSeries<ObservablePoint> line when i == 1:
                    line.Stroke = new SolidColorPaint(Color(colors[1])) { StrokeThickness = 1.5f };
                    break;
                // Must come before the general LineSeries case, or the highlight rule would get
                // the muted difference color.
                case LineSeries<ObservablePoint> line when ReferenceEquals(line, highlightSeries):
                    line.Stroke = new SolidColorPaint(Color(ResultsPhaseColors.RgbFor(highlightPhaseIndex, isDark)))
                    {
                        StrokeThickness = 2f,
                    };
                    break;
                // Falls through to the Difference profile and any other line series.
                case LineSeries<ObservablePoint> line:
                    line.Stroke = new SolidColorPaint(Color(colors[0]).WithAlpha(190)) { StrokeThickness = 1f };
                    break;
            }
        }

        for (var i = 0; i < phaseSeries.Count; i++)
        {
            var stroke = Color(ResultsPhaseColors.RgbFor(i, isDark));
            // Ticks are outline-only SVG markers, and the phase index i picks the same palette
            // color used for the highlight rule of that phase.
            phaseSeries[i].Fill = null;
            phaseSeries[i].Stroke = new SolidColorPaint(stroke) { StrokeThickness = 1.5f };
        }

        var axisLabelColor = isDark ? new SKColor(200, 200, 200) : new SKColor(70, 70, 70);
        var separatorColor = isDark ? new SKColor(255, 255, 255, 30) : new SKColor(0, 0, 0, 25);
        foreach (var axis in XAxes.Concat(YAxes))
        {
            axis.LabelsPaint = new SolidColorPaint(axisLabelColor);
            axis.NamePaint = new SolidColorPaint(axisLabelColor);
            axis.SeparatorsPaint = new SolidColorPaint(separatorColor) { StrokeThickness = 1f };
        }
        LegendTextPaint = new SolidColorPaint(axisLabelColor);
    }

    private void Rebuild(int index)
    {
        var experimental = data[index];
        Series.Clear();
        phaseSeries.Clear();

        Series.Add(Line("Observed", experimental.Observed));
        Series.Add(Line("Calculated", experimental.Calculated));
        Series.Add(Line("Difference", experimental.Difference));

        foreach (var phase in experimental.Phases)
        {
            var series = new ScatterSeries<ObservablePoint, VariableSVGPathGeometry>
            {
                Name = phase.Label,
                Values = phase.Ticks,
                GeometrySize = 8,
                GeometrySvg = ObservableReflection.ReflectionPointPath,
                Fill = null!,
            };
            phaseSeries.Add(series);
            Series.Add(series);
        }

        shownIndex = index;
        // An empty Label falls back to the Source's label, and then to empty. A null Label would
        // throw here.
        Title = experimental.Label.Length > 0 ? experimental.Label : experimental.Source?.Label ?? string.Empty;
        // Clearing the series dropped the old highlight rule, so the reference is reset before
        // ApplyHighlight tries to remove it a second time.
        highlightSeries = null;
        ApplyHighlight();
        // New series are created without strokes, so theming has to run after every rebuild.
        ApplyTheme(isDark);
    }

    /// <summary>
    /// Row hover: when the phase belongs to the shown experimental, a vertical rule in the
    /// phase's color marks its 2theta, and the axis pans to include it if it lies outside.
    /// </summary>
    public void Highlight(ResultsPhase? phase, double? twoTheta)
    {
        highlightPhase = phase;
        highlightTwoTheta = twoTheta;
        ApplyHighlight();
        if (highlightSeries is not null)
            ApplyTheme(isDark);
    }

    private void ApplyHighlight()
    {
        // Any previous rule is always removed first, so at most one highlight series exists at a
        // time.
        if (highlightSeries is not null)
        {
            Series.Remove(highlightSeries);
            highlightSeries = null;
        }
        highlightPhaseIndex = -1;
        HighlightedTwoTheta = null;

        // Both a phase and an angle are needed. A hover with either one null just clears the rule.
        if (highlightPhase is null || highlightTwoTheta is not double twoTheta || shownIndex < 0)
            return;

        var experimental = data[shownIndex];
        var index = -1;
        for (var i = 0; i < experimental.Phases.Count; i++)
            if (ReferenceEquals(experimental.Phases[i].Source, highlightPhase))
            {
                index = i;
                break;
            }
        if (index < 0)
            return;

        // the rule spans from the lowest tick row (the first row when soloed) to the profile's top
        var bottom = soloPhase is not null
            ? experimental.FirstTickRowY
            : experimental.Phases.SelectMany(p => p.Ticks).Select(t => t?.Y).OfType<double>().DefaultIfEmpty(0).Min();
        var max = experimental.Observed.Concat(experimental.Calculated).Select(t => t?.Y).OfType<double>().DefaultIfEmpty(1).Max();

        highlightPhaseIndex = index;
        highlightSeries = new LineSeries<ObservablePoint>
        {
            Name = experimental.Phases[index].Label + " (selected)",
            Values = new ObservableCollection<ObservablePoint>
            {
                new(twoTheta, bottom),
                new(twoTheta, max),
            },
            GeometryFill = null!,
            GeometryStroke = null!,
            Fill = null!,
            LineSmoothness = 0,
            IsVisibleAtLegend = false,
        };
        Series.Add(highlightSeries);
        HighlightedTwoTheta = twoTheta;

        var axis = XAxes[0];
        // Only a zoomed axis with both limits set is panned. With autoscale limits nothing moves.
        var pan = PanToInclude(axis.MinLimit, axis.MaxLimit, twoTheta);
        if (pan is { } pair)
        {
            axis.MinLimit = pair.Min;
            axis.MaxLimit = pair.Max;
        }
    }

    /// <summary>
    /// Hit-test over the shown diffractogram: the pickable reflection nearest to the 2θ wins
    /// when it lies within the window (widened to its half FWHM), and every pickable reflection
    /// of its phase within that window of it is picked along. The fit chart knows nothing about
    /// view coordinates; the host converts the positions.
    /// </summary>
    public FitChartPick? PickAt(double twoTheta, double halfWindow)
    {
        // A negative or non-finite window, or nothing shown, yields no pick instead of a
        // meaningless distance.
        if (shownIndex < 0 || !double.IsFinite(twoTheta) || !double.IsFinite(halfWindow) || halfWindow < 0)
            return null;

        var experimental = data[shownIndex];
        ResultsPhase? phase = null;
        ResultsReflection? best = null;
        var bestDistance = double.PositiveInfinity;
        foreach (var structure in experimental.Phases)
        {
            if (structure.Source is not { } p)
                continue;
            // a soloed phase is the only pickable one
            if (soloPhase is not null && !ReferenceEquals(p, soloPhase))
                continue;
            foreach (var r in p.Reflections ?? [])
            {
                if (PickableTwoTheta(r) is not { } tt)
                    continue;
                var distance = Math.Abs(tt - twoTheta);
                // A strict less-than keeps the first reflection found on ties, so earlier phases
                // win equal distances.
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = r;
                    phase = p;
                }
            }
        }
        if (best is null || phase is null)
            return null;

        // the half-fwhm enlarges the window automatically; the distance rule still filters
        var window = Math.Max(halfWindow, HalfFwhm(best));
        if (bestDistance > window)
            return null;

        var center = PickableTwoTheta(best)!.Value;
        // Peaks are gathered around the best reflection's angle, not the click, and only from its
        // phase. Overlapping reflections within the window are picked together, sorted by 2θ.
        var peak = (phase.Reflections ?? [])
            .Where(r => PickableTwoTheta(r) is { } tt && Math.Abs(tt - center) <= window)
            .OrderBy(PickableTwoTheta)
            .ToList();
        return new FitChartPick(phase, peak, best);
    }

    /// <summary>
    /// A tick click: picks and notifies. False when no pick qualifies.
    /// </summary>
    public bool Pick(double twoTheta, double halfWindow)
    {
        if (PickAt(twoTheta, halfWindow) is not { } pick)
            return false;
        // Subscribers are notified synchronously, before Pick returns true.
        reflectionPicked.OnNext(pick);
        return true;
    }

    /// <summary>
    /// A reflection is pickable with full hkl and a finite 2θ.
    /// </summary>
    private static double? PickableTwoTheta(ResultsReflection? reflection)
    {
        if (reflection is null || reflection.H is null || reflection.K is null || reflection.L is null)
            return null;
        var twoTheta = reflection.TwoTheta;
        return twoTheta.HasValue && double.IsFinite(twoTheta.Value) ? twoTheta.Value : null;
    }

    private static double HalfFwhm(ResultsReflection reflection)
    {
        // A missing, zero, negative or non-finite FWHM adds nothing, so the caller's window alone
        // applies.
        if (reflection.ProfileTotal?.Fwhm is { } fwhm && fwhm.HasValue && double.IsFinite(fwhm.Value) && fwhm.Value > 0)
            return fwhm.Value / 2;
        return 0;
    }

    /// <summary>
    /// The pan rule: re-center the current zoom when x falls outside its limits,
    /// keep everything else untouched. Pure for direct testing.
    /// </summary>
    internal static (double Min, double Max)? PanToInclude(double? min, double? max, double x)
    {
        // Returns null when x already lies inside the limits or either limit is unset, so callers
        // leave the axis untouched.
        if (min is not double lo || max is not double hi || (x >= lo && x <= hi))
            return null;
        // The current span is kept. For example, limits 10 to 20 and x = 35 give 30 to 40.
        var halfSpan = (hi - lo) / 2;
        return (x - halfSpan, x + halfSpan);
    }

    private static LineSeries<ObservablePoint> Line(string name, ObservableCollection<ObservablePoint> values) => new()
    {
        Name = name,
        Values = values,
        GeometryFill = null!,
        GeometryStroke = null!,
        Fill = null!,
        LineSmoothness = 0,
    };

    /// <summary>
    /// Expects at least three bytes in R, G, B order. Alpha is always opaque.
    /// </summary>
    private static SKColor Color(byte[] rgb) => new(rgb[0], rgb[1], rgb[2]);
}
