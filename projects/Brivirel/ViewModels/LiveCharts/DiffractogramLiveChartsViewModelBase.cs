/*
 * Turns the jagged measured, calculated and background arrays of the base chart view model into
 * LiveCharts observable point collections and the series that show them as diffractograms.
 * SetInitialValuesOfCharts builds the fixed base series. ProcessPoints and the Prepare/Process
 * pairs fill the point collections. ReconcileOptionalSeries keeps phase, background-fit,
 * reflection and white-band series after the base ones in a fixed order. ChangeTheme then paints
 * every series by its position. Point collections are changed under ToSyncThreadSafe, UpdateChart
 * asks the view to redraw through the 'U' interaction, and in the full chart SeriesProperties
 * mirrors Series so that flyout colour edits flow back into the palettes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.Numbers;
using SolteLin;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.SKCharts;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using SkiaSharp;

namespace Brivirel.ViewModels.LiveCharts
{
    /// <summary>
    /// Base of <inheritdoc cref="DiffractogramLiveChartsViewModelBase"/>.
    /// </summary>
    public class DiffractogramLiveChartsViewModelBase : ChartViewModelBase, IRunChartTarget
    {
        // ============================================
        // Constants
        /// <summary>
        /// Base transparency of background and phase lines.
        /// </summary>
        private static readonly byte phaseTransparency = 100;

        /// <summary>
        /// Alpha (grey level) of scrolling thumbnail.
        /// </summary>
        protected static readonly byte AlphaThumb = 75;

        /// <summary>
        /// Size of small offset to where are control points set, for better visibility.
        /// </summary>
        protected static readonly float paddingDataSeries = 0.03f;

        /// <summary>
        /// Amount of time when to move by one line
        /// </summary>
        protected static readonly int timeLapseToScroll = 100;

        // ============================================
        // Variables
        /// <summary>
        /// Services for colors.
        /// </summary>
        protected BaseLibrary.IColorServices colorServices;

        /// <summary>
        /// Service for chart colors.
        /// </summary>
        protected TORRERENChartServices.IChartServices chartServices;

        /// <summary>
        /// Colors for series in light.
        /// </summary>
        protected List<SKColor> ColorsLight;

        /// <summary>
        /// Colors for series in Dark.
        /// </summary>
        protected List<SKColor> ColorsDark;

        /// <summary>
        /// Default color for experimental in ligth theme.
        /// </summary>
        protected SKColor ColorExpLight;

        /// <summary>
        /// Default color for experimental in Dark theme.
        /// </summary>
        protected SKColor ColorExpDark;

        // ============================================
        // Properties
#nullable enable
        // ============================================
        private ObservableCollection<ObservablePoint> Exp = [];

        /// <summary>
        /// Observable collection of background points for experimental data.
        /// </summary>
        private ObservableCollection<ObservablePoint>? Back;

        /// <summary>
        /// Observable collection of points for background with measured data.
        /// </summary>
        private ObservableCollection<ObservablePoint>? Resid;

        /// <summary>
        /// Observable collection of calculated data.
        /// </summary>
        private ObservableCollection<ObservablePoint> Calc = [];

        /// <summary>
        /// Observable collection of points for phases: three-dimensional ->
        /// first dimension serve for index of whole collection, since it might have
        /// collection of series per one experimental data.
        /// Second dimension means amount of phases at one x, y points.
        /// Third dimension means phase.
        /// </summary>
        private ObservableCollection<ObservablePoint>[]? Phases;

        /// <summary>
        /// Background fit for phases.
        /// </summary>
        private ObservableCollection<ObservablePoint>[]? Backgrounds;

        /// <summary>
        /// Reflection points for phases.
        /// </summary>
        private ObservableCollection<ObservableReflection>[]? Reflections;

        /// <summary>
        /// White bands for each phase, first -> experimental data, second -> phase.
        /// </summary>
        private ObservableCollection<ObservablePoint>[]? WhiteBands;

        /// <summary>
        /// Amount of series before graph component, that belongs to original series that are not phases, backgrounds, etc. 
        /// </summary>
        private int baseSeriesCount;

        // Amounts of optional series from the last reconcile.
        private int lastAmountPhases;
        private int lastAmountBackgrounds;
        private int lastAmountWhite;
        private int lastAmountReflections;

        /// <summary>
        /// Owns every series placed after baseSeriesCount; ReconcileOptionalSeries hands it the
        /// keyed slots and it adjusts Series, and SetInitialValuesOfCharts resets it whenever the
        /// base series are rebuilt.
        /// </summary>
        private readonly ChartSeriesReconciler<ISeries> optionalSeriesReconciler = new();

        /// <summary>
        /// Holds the draw-margin frames, axis arrays, scroll thumbs and crosshair that the public
        /// properties expose; it is configured in SetInitialValuesOfCharts, re-themed in
        /// ChangeTheme and disposed in IsClosing.
        /// </summary>
        private readonly DiffractogramAxesController axes = new();

#nullable disable

        /// <summary>
        /// Enables call <see cref=" ResetZoom"/> only, when it is necessary.
        /// </summary>
        protected Subject<bool> ChangeCanResetZoom;

        /// <summary>
        /// Whether the chart shows a legend.
        /// </summary>
        protected virtual bool HasLegend => true;

        /// <summary>
        /// Whether the chart is the full (detailed) chart.
        /// </summary>
        protected virtual bool isFull => false;

        /// <summary>
        /// Main axes for charts.
        /// </summary>
        public DrawMarginFrame DrawMarginFrame => axes.DrawMarginFrame;

        /// <summary>
        /// Axes for residue series.
        /// </summary>
        public DrawMarginFrame DrawMarginFrameResidue => axes.DrawMarginFrameResidue;

        /// <summary>
        /// Margin of charts.
        /// </summary>
        public LiveChartsCore.Measure.Margin DrawMargin => axes.DrawMargin;

        /// <summary>
        /// Flag, that allows call <see cref="UpdateChart"/> only, when flyout is on screen.
        /// </summary>
        protected bool IsSettingFlyoutEnabled;

        /// <summary>
        /// Flag whether residue is shown.
        /// </summary>
        protected bool showResidue;

        /// <summary>
        /// Object to sync thread to display sync. charts components.
        /// </summary>
        public object ToSyncThreadSafe { get; } = new();

        /// <summary>
        /// Collection of series to display chart with.
        /// </summary>
        public ObservableCollection<LiveChartsCore.ISeries> Series { get; set; } = [];

        /// <summary>
        /// Secondary collection of series to display residue with.
        /// </summary>
        public ObservableCollection<LiveChartsCore.ISeries> SeriesRe { get; protected set; }

        /// <summary>
        /// Secondary collection of series to display scroll bar.
        /// </summary>
        public ObservableCollection<LiveChartsCore.ISeries> SeriesScr { get; protected set; }

        /// <summary>
        /// List of visual thumb controls, that servers for scrolling.
        /// </summary>
        public RectangularSection[] ScrollThumbs => axes.ScrollThumbs;

        /// <summary>
        /// List of axes, that are displaying.
        /// </summary>
        public Axis[][] Axes => axes.Axes;

        /// <summary>
        /// Collection of series properties for display in flyout.
        /// </summary>
        protected ObservableCollection<SeriesInfoModel> SeriesProperties { get; } = [];
        // ============================================

        /// <inheritdoc cref="DiffractogramLiveChartsViewModelBase"/>
        public DiffractogramLiveChartsViewModelBase(IChartToMain mainToChart, BaseLibrary.IColorServices colorServices = null, TORRERENChartServices.IChartServices chartServices = null, BaseLibrary.IFileServices ifileServices = null, ElmeVex.IDialogService dialog = null, SolteLin.IGOSNotification notification = null, BaseLibrary.IExceptionServices exceptionServices = null, EvroMex.ICopyTextClipboard textClipboard = null) : base(mainToChart, ifileServices, dialog, notification, exceptionServices, textClipboard)
        {
            // Uses the injected service when one is given and otherwise resolves one from the
            // constant container; the constructor throws only if both are null.
            this.colorServices = colorServices ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<BaseLibrary.IColorServices>() ?? throw new ArgumentNullException(nameof(colorServices));
            this.chartServices = chartServices ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<TORRERENChartServices.IChartServices>() ?? throw new ArgumentNullException(nameof(chartServices));
        }

        protected override void SetInitialValues()
        {
            // The palettes must exist before any series is built or painted, because ChangeTheme
            // and the flyout handlers index ColorsDark and ColorsLight by series position.
            JustResetDefaultColorsArray();
            SetInitialValuesOfCharts();
        }

        protected async override Task AfterSetPool()
        {
            // Repaints on every colour-system change; the subscription goes into the disposable
            // pool so it ends together with the view model.
            AddPoolDisposable(AppState.ColorSystemChanges.Subscribe(_ => ChangeTheme()));
        }

        /// <summary>
        /// Refresh the chart when the view appears.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Redraws on each appearance so the view shows the collections as they are now, even
            // if they changed while it was hidden.
            UpdateChart();
        }

        /// <summary>
        /// Free the axes.
        /// </summary>
        public override void IsClosing()
        {
            // The axes are disposed before the base closing logic runs.
            axes.Dispose();
            base.IsClosing();
        }

        protected override void AfterSetInteractionInvoke()
        {
            if (HasLegend)
            {
                // The 'L' interaction takes the legend object, and the legend class follows the
                // current application theme.
                SKDefaultLegend legend = !AppState.IsDarkTheme ? new LiveLegendLigth() : new LiveLegendDark();
                InteractionInvoke?.Invoke('L', legend);
            }
        }

        protected override void ChangeTheme()
        {
            if (isFull)
            {
                // The full chart first sends a null legend and sends a fresh themed one at the end
                // of this method, so the legend is rebuilt with the new colours.
                InteractionInvoke?.Invoke('L', null);
            }

            axes.ApplyTheme(isDarkTheme, AppState.IsDarkTheme, isFull,
                AppState?.SystemAccentColorDark2, AppState?.SystemAccentColorLight2);

            // counterLike is the palette slot for the next series that is not paired with another;
            // counterSerie becomes non-zero once the palette has been used up, and from then on
            // each new colour is generated and appended.
            int counterLike = 0, counterSerie = 0;
            IList<ISeries> iserie = Series!;
            // Series[0] is always the experimental series: a scatter series in the full chart and
            // a line series in the compact one. The full scatter series has no fill, so its
            // markers are coloured through Stroke.
            if (iserie[0] is ScatterSeries<ObservablePoint> exps)
            {
                if (isFull)
                {
                    exps.Stroke = new SolidColorPaint(isDarkTheme ? ColorExpDark : ColorExpLight) { StrokeThickness = 0 };
                    exps.ZIndex = 0;
                }
                else
                {
                    exps.Fill = new SolidColorPaint(isDarkTheme ? ColorExpDark : ColorExpLight) { StrokeThickness = 0 };
                }
            }
            else if (iserie[0] is LineSeries<ObservablePoint> expls)
            {
                expls.Stroke = new SolidColorPaint(isDarkTheme ? ColorExpDark : ColorExpLight) { StrokeThickness = 1 };
            }

            for (int i = 0; i < iserie.Count; i++)
            {
                ISeries serie = iserie[i];
                // The series role is found by comparing its Values with the phase and reflection
                // collections; this only works while ReconcileOptionalSeries keeps those
                // collections bound to their series.
                bool isReflection = Reflections?.Contains(serie.Values) == true;
                bool isPhase = Phases?.Contains(serie.Values) == true;
                if (i != 0)
                {
                    SKColor phaseColor;
                    // Phases are laid out before reflections, so a reflection series takes the
                    // colour just given to the phase series at the same offset. Example: phases at
                    // 3 and 4 and reflections at 5 and 6; the series at 6 has reflection index 1
                    // and copies the paint of Series[3 + 1].
                    if (isReflection && ShowPhases && firstIndexReflections >= firstIndexPhases)
                    {
                        int index = Reflections.GetIndexOf(serie.Values);
                        phaseColor = PhaseSeriesPaint(Series[firstIndexPhases + index])?.Color ?? (isDarkTheme ? ColorsDark[counterLike] : ColorsLight[counterLike]);
                    }
                    else if (isPhase && ShowReflections && firstIndexPhases >= firstIndexReflections)
                    {
                        int index = Phases.GetIndexOf(serie.Values);
                        // This pairing branch only runs when reflections come before phases. It
                        // reads the reflection stroke and falls back to the palette slot if that
                        // stroke is not a solid paint.
                        phaseColor = ((Series[firstIndexReflections + index] as ScatterSeries<ObservableReflection, VariableSVGPathGeometry>)?.Stroke as SolidColorPaint)?.Color
                            ?? (isDarkTheme ? ColorsDark[counterLike] : ColorsLight[counterLike]);
                    }
                    else
                    {
                        // Once the palette is used up, counterLike goes back to 0 and every later
                        // series gets a colour from colorServices, built from the current palette
                        // and appended to it, so the palette grows with the series count.
                        if (counterLike >= (isDarkTheme ? ColorsDark.Count : ColorsLight.Count))
                        {
                            counterSerie++;
                            counterLike = 0;
                        }

                        if (counterSerie == 0)
                        {
                            phaseColor = isDarkTheme ? ColorsDark[counterLike] : ColorsLight[counterLike];
                        }
                        else
                        {
                            phaseColor = isDarkTheme ? ColorsDark[counterLike] : ColorsLight[counterLike];
                            byte red = phaseColor.Red, green = phaseColor.Green, blue = phaseColor.Blue;
                            (red, green, blue) = colorServices.GenerateNewColor(isDarkTheme ? ColorsDark.Select(x => new byte[] { x.Red, x.Green, x.Blue }).ToArray() : ColorsLight.Select(x => new byte[] { x.Red, x.Green, x.Blue }).ToArray());
                            phaseColor = new(red, green, blue);

                            if (isDarkTheme)
                            {
                                ColorsDark.Add(phaseColor);
                            }
                            else
                            {
                                ColorsLight.Add(phaseColor);
                            }
                        }
                        counterLike++;
                    }
                    if (serie is ScatterSeries<ObservablePoint> expss)
                    {
                        if (isFull)
                        {
                            expss.Stroke = new SolidColorPaint(phaseColor) { StrokeThickness = 0 };
                        }
                        else
                        {
                            expss.Fill = new SolidColorPaint(phaseColor) { StrokeThickness = 0 };
                        }
                    }
                    else if (serie is RangeLineSeries<ObservablePoint> phasesfillr)
                    {
                        // Range series are phase areas: they get only a translucent fill, with
                        // alpha phaseTransparency, and no outline or point markers.
                        phasesfillr.Fill = new SolidColorPaint(phaseColor.WithAlpha(phaseTransparency));
                        phasesfillr.Stroke = null;
                        phasesfillr.GeometryFill = null;
                        phasesfillr.GeometryStroke = null;
                    }
                    else if (serie is LineSeries<ObservablePoint> phasesfill)
                    {
                        // A phase stays a plain LineSeries when PhasesAsArea is off. Any other
                        // LineSeries, such as a background fit or white band, is drawn as a
                        // stroke, two pixels wide in the full chart and one in the compact chart.
                        if (isPhase && PhasesAsArea)
                        {
                            phasesfill.Fill = new SolidColorPaint(phaseColor.WithAlpha(phaseTransparency));
                            phasesfill.Stroke = null;
                            phasesfill.GeometryFill = null;
                            phasesfill.ZIndex = 1;
                        }
                        else
                        {
                            phasesfill.Fill = null;
                            phasesfill.GeometryFill = null;
                            phasesfill.GeometryStroke = null;
                            phasesfill.Stroke = new SolidColorPaint(phaseColor) { StrokeThickness = isFull ? 2 : 1 };
                            phasesfill.ZIndex = 1;
                        }
                    }
                    else if (serie is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> reflss)
                    {
                        // Reflection markers always use the fully opaque form of their colour,
                        // even when the paired phase fill is translucent.
                        reflss.Stroke = new SolidColorPaint(phaseColor.WithAlpha(255)) { StrokeThickness = 1.5f };
                    }
                }
                if (!isFull && i == 0)
                {
                    // In the compact chart, palette slot 0 is skipped for the experimental series,
                    // so the first phase or calculated series starts at slot 1.
                    counterLike++;
                }
            }

            // For full chart.
            if (isFull)
            {
                // In the full chart the residue series and the scroll-bar series are both drawn in
                // palette slot 2.
                int index = 2;
                if (SeriesRe != null)
                {
                    if (SeriesRe.First() is LineSeries<ObservablePoint> serieRel)
                    {
                        serieRel.Stroke = new SolidColorPaint(isDarkTheme ? ColorsDark[index] : ColorsLight[index]) { StrokeThickness = 1 };
                    }
                }
                if (SeriesScr != null)
                {
                    if (SeriesScr.First() is LineSeries<ObservablePoint> serieScr)
                    {
                        serieScr.Stroke = new SolidColorPaint(isDarkTheme ? ColorsDark[index] : ColorsLight[index]) { StrokeThickness = 1 };
                    }
                }
            }

            if (isFull)
            {
                // After every paint has been replaced, each flyout entry is asked to process its
                // colour again; then the legend is sent back.
                SeriesProperties.Foreach(x => x.ProcessColor());
                InteractionInvoke?.Invoke('L', !AppState.IsDarkTheme ? new LiveLegendLigth() : new LiveLegendDark());
            }
        }

        /// <summary>
        /// Set limits of both X and Y axes.
        /// </summary>
        protected virtual void SetInitialValuesOfCharts()
        {
            // The reset-zoom subject exists only for the full chart and is created only once, so
            // its subscribers survive a rebuild of the series.
            if (isFull && ChangeCanResetZoom is null)
            {
                ChangeCanResetZoom = new Subject<bool>();
            }

            // The axes get a check for whether any X data exists and the callback used when the
            // user changes the main axis limits.
            axes.Configure(isFull, () => X is not null, OnMainAxisLimitsChanged);

            if (isFull)
            {
                // Clearing Series also raises a Reset, which empties SeriesProperties if the
                // collection handler is already attached from an earlier run.
                Series.Clear();
                Series.Add(new ScatterSeries<ObservablePoint>
                {
                    Name = "Experimental",
                    Values = Exp ??= [],
                    Fill = null,
                    GeometrySize = 5,
                    DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries),
                    YToolTipLabelFormatter = (chartPoint) => null,
                    XToolTipLabelFormatter = (chartPoint) => null,
                });

                Series.Add(new LineSeries<ObservablePoint>
                {
                    Name = "Background",
                    Values = Back ??= [],
                    GeometryFill = null,
                    GeometryStroke = null,
                    Fill = null,
                    LineSmoothness = 0,
                    DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries),
                    YToolTipLabelFormatter = (chartPoint) => null,
                    XToolTipLabelFormatter = (chartPoint) => null,
                });

                Series.Add(new LineSeries<ObservablePoint>
                {
                    Name = "Calculated",
                    Values = Calc ??= [],
                    GeometryFill = null,
                    GeometryStroke = null,
                    Fill = null,
                    LineSmoothness = 0, // disable smoothing
                    DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries),
                    YToolTipLabelFormatter = (chartPoint) => null,
                    XToolTipLabelFormatter = (chartPoint) => null,
                });

                // Removing the handler before adding it keeps exactly one subscription when this
                // method runs more than once.
                Series.CollectionChanged -= Series_CollectionChanged;
                Series.CollectionChanged += Series_CollectionChanged;

                // Add properties to only if not already in.
                for (int index = 0; index < Series.Count; index++)
                {
                    ISeries series = Series[index];
                    // The guard stops duplicates: on a rebuild the attached collection handler has
                    // already added entries for the three new base series.
                    if (series is not null && !SeriesProperties.Any(x => x.IsSameSeries(series)))
                    {
                        SeriesProperties.Add(new(series));
                        series.PropertyChanged -= Series_PropertyChanged;
                        series.PropertyChanged += Series_PropertyChanged;
                    }
                }

                (SeriesRe ??= []).Clear();
                // The residue and scroll series live in their own collections for separate chart
                // controls. The scroll series shares the Exp collection, so it always shows the
                // measured curve.
                SeriesRe.Add(new LineSeries<ObservablePoint>
                {
                    Name = "Residue",
                    Values = Resid ??= [],
                    GeometryFill = null,
                    GeometryStroke = null,
                    Fill = null,
                    LineSmoothness = 0, // disable smoothing
                    DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries)
                });

                (SeriesScr ??= []).Clear();
                SeriesScr.Add(new LineSeries<ObservablePoint>
                {
                    Name = "Scroll",
                    Values = Exp ??= [],
                    GeometryFill = null,
                    GeometryStroke = null,
                    Fill = null,
                    LineSmoothness = 0, // disable smoothing
                    DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries)
                });
            }
            else
            {
                Series.Add(new LineSeries<ObservablePoint>
                {
                    Name = "Experimental",
                    Values = Exp ??= [],
                    GeometryFill = null,
                    GeometryStroke = null,
                    Fill = null,
                    LineSmoothness = 0, // disable smoothing
                    DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries)
                });

                Series.Add(new LineSeries<ObservablePoint>
                {
                    Name = "Calculated",
                    Values = Calc ??= [],
                    GeometryFill = null,
                    GeometryStroke = null,
                    Fill = null,
                    LineSmoothness = 0, // disable smoothing
                    DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries)
                });
            }

            // Fixed count of series required for auxiliary series
            baseSeriesCount = Series.Count;
            // Rebuilding the base series drops all optional series. The reconciler, the
            // first-index fields and the last counts return to zero until the next Prepare call.
            optionalSeriesReconciler.Reset();
            firstIndexPhases = firstIndexBackgrounds
                = firstIndexReflections = firstIndexWhite
                = 0;
            lastAmountPhases = lastAmountBackgrounds
                = lastAmountReflections = lastAmountWhite
                = 0;
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps SeriesProperties in step with Series: each added series gets a flyout entry
            // and a property subscription, each removed one loses both, and a reset only empties
            // the entries.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems is not null)
                    {
                        foreach (var item in e.NewItems)
                        {
                            if (item is ISeries series)
                            {
                                SeriesProperties.Add(new(series));
                                series.PropertyChanged += Series_PropertyChanged;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems is not null)
                    {
                        foreach (var item in e.OldItems)
                        {
                            if (item is ISeries series)
                            {
                                series.PropertyChanged -= Series_PropertyChanged;
                                if (item.IsNotNull())
                                {
                                    // The matching entry is found by reference to its series; if
                                    // none matches, Remove gets null.
                                    SeriesProperties.Remove(SeriesProperties.FirstOrDefault(x => x.GetSeries() == series));
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    SeriesProperties?.Clear();
                    break;
            }
        }

        /// <summary>
        /// Reacts to visibility and paint edits made through the flyout and ignores them at other
        /// times, so programmatic repaints in ChangeTheme do not write back into the palettes.
        /// </summary>
        private void Series_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If not setting flyout - do not continue.
            if (!IsSettingFlyoutEnabled)
            {
                return;
            }

            if (e.PropertyName == nameof(ISeries.IsVisible))
            {
                UpdateChart();
            }
            else if (e.PropertyName == "Stroke" || e.PropertyName == "Fill" || e.PropertyName == "Geometry")
            {
                // Determine color.
                SKColor color;
                ISeries series;
                int phaseIndex = -1;

                if (sender is ScatterSeries<ObservablePoint> scatter) // experimental
                {
                    series = scatter;
                    // Each series kind keeps its visible colour in a different paint: scatter
                    // markers in Stroke, range areas in Fill, and line series in Stroke or, for
                    // area-style lines, in Fill. Red is used when the paint is not solid.
                    color = (scatter.Stroke as SolidColorPaint)?.Color ?? SKColors.Red;
                }
                else if (sender is RangeLineSeries<ObservablePoint> rangeY)  // range line are of fill type
                {
                    series = rangeY;
                    color = (rangeY.Fill as SolidColorPaint)?.Color ?? SKColors.Red;
                }
                else if (sender is LineSeries<ObservablePoint> lineSeries) // phase when not range line can by fill or stroke
                {
                    series = lineSeries;
                    color = (lineSeries.Stroke is not null ? (lineSeries.Stroke as SolidColorPaint)?.Color : (lineSeries.Fill as SolidColorPaint)?.Color) ?? SKColors.Red;
                }
                else if (sender is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> reflection)
                {
                    series = reflection;
                    color = (reflection.Stroke as SolidColorPaint)?.Color ?? SKColors.Red;
                }
                else
                {
                    return;
                }

                if (ShowPhases && ShowReflections)
                {
                    // When both phases and reflections are shown, a colour edit on one side is
                    // copied to the flyout entry of its partner at the same index. The phase side
                    // gets translucency only when phases are areas.
                    if (Phases.Contains(series.Values))
                    {
                        phaseIndex = Phases.GetIndexOf(series.Values);
                        if (Series[firstIndexReflections + phaseIndex] is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> reflectionSeries)
                        {
                            SeriesProperties.FirstOrDefault(x => x.IsSameSeries(reflectionSeries))?.SetColor(color.WithAlpha(255));
                        }
                    }
                    else if (Reflections.Contains(series.Values))
                    {
                        phaseIndex = Reflections.GetIndexOf(series.Values);
                        if (Series[firstIndexPhases + phaseIndex] is ISeries phaseSeries)
                        {
                            SeriesProperties.FirstOrDefault(x => x.IsSameSeries(phaseSeries))?.SetColor(PhasesAsArea ? color.WithAlpha(phaseTransparency) : color.WithAlpha(255));
                        }
                    }
                }

                // Save changes to colors
                int series_index = Series.GetIndexOf(series);

                // Index 0 is the experimental series, whose colour is kept apart from the palette,
                // per theme.
                if (series_index == 0) // Experiment changing
                {
                    if (isDarkTheme)
                    {
                        ColorExpDark = color;
                    }
                    else
                    {
                        ColorExpLight = color;
                    }
                }
                // for phases - match color for changed reflection series
                else if (ShowPhases && ShowReflections && series_index > 2)
                {
                    // Reflection series sit after the phases in Series but share their phase's
                    // palette slot, so the phase count is subtracted. Example: base 3, two phases
                    // at 3 and 4, reflections at 5 and 6; editing 6 gives 6 − 2 = 4 and writes
                    // palette slot 3, the same slot phase 4 uses.
                    int adjusted_index = series_index;
                    // correctly set the phase index - since reflections has bigger index, they need to be be reduced by the amount of series a phase has for each phase
                    if (adjusted_index >= firstIndexPhases && adjusted_index >= firstIndexReflections)
                    {
                        adjusted_index -= lastAmountPhases;
                    }
                    // actual phases (experimental and background are straight forward)
                    if (adjusted_index > 2)
                    {
                        if (isDarkTheme)
                        {
                            // The palette slot is one less than the series index because the
                            // experimental series at index 0 has no slot; the slot is overwritten
                            // only when chartServices reports a different colour.
                            if (!chartServices.IsEqual(color, ColorsDark[adjusted_index - 1]))
                            {
                                ColorsDark[adjusted_index - 1] = color;
                            }
                        }
                        else
                        if (!chartServices.IsEqual(color, ColorsLight[adjusted_index - 1]))
                        {
                            ColorsLight[adjusted_index - 1] = color;
                        }
                    }
                }
                else
                {
                    // Without paired phases and reflections, the series index minus one is used
                    // directly as the palette slot, as in the compact chart's layout from
                    // ChangeTheme.
                    if (isDarkTheme)
                    {
                        if (!chartServices.IsEqual(color, ColorsDark[series_index - 1]))
                        {
                            ColorsDark[series_index - 1] = color;
                        }
                    }
                    else if (!chartServices.IsEqual(color, ColorsLight[series_index - 1]))
                    {
                        ColorsLight[series_index - 1] = color;
                    }
                }

                UpdateChart();
            }
        }

        /// <summary>
        /// Get default colors for theme and then reset theme.
        /// </summary>
        protected void ResetDefaultColors()
        {
            // Both theme palettes are rebuilt from the static defaults, which also drops the
            // colours generated for overflow series. Then the paints, the flyout entries and the
            // chart are refreshed in that order.
            JustResetDefaultColorsArray();

            ChangeTheme();
            SeriesProperties.Foreach(x => x.ProcessColor());
            UpdateChart();
        }

        protected void JustResetDefaultColorsArray()
        {
            // Each static colour entry is read as red, green and blue bytes at indexes 0 to 2, and
            // the alpha is always made fully opaque.
            ColorExpDark = new SKColor(Brivirel.Models.Basic.BrivirelStatic.DiffractogramExperimentalColorDark[0], Brivirel.Models.Basic.BrivirelStatic.DiffractogramExperimentalColorDark[1], Brivirel.Models.Basic.BrivirelStatic.DiffractogramExperimentalColorDark[2], 255);
            ColorsDark = [.. Brivirel.Models.Basic.BrivirelStatic.ChartColorsDark.Select(c => new SKColor(c[0], c[1], c[2], 255))];

            ColorExpLight = new SKColor(Brivirel.Models.Basic.BrivirelStatic.DiffractogramExperimentalColorLight[0], Brivirel.Models.Basic.BrivirelStatic.DiffractogramExperimentalColorLight[1], Brivirel.Models.Basic.BrivirelStatic.DiffractogramExperimentalColorLight[2], 255);
            ColorsLight = [.. Brivirel.Models.Basic.BrivirelStatic.ChartColorsLight.Select(c => new SKColor(c[0], c[1], c[2], 255))];
        }

        protected void ToDoShowCoordinates(bool? isShow)
        {
            // The chart is redrawn only when the axes controller reports that the crosshair state
            // changed.
            if (axes.SetCrosshair(isShow, AppState.IsDarkTheme, AppState.SystemAccentColorDark2, AppState.SystemAccentColorLight2))
            {
                UpdateChart();
            }
        }

        /// <summary>
        /// Set <see cref="Exp"/>, <see cref="Back"/>, <see cref="Calc"/>  and <see cref="Resid"/>
        /// to the <see cref="ChartViewModelBase.Xc"/> and <see cref="ChartViewModelBase.Yc"/> (<see cref="ChartViewModelBase.X"/> and <see cref="ChartViewModelBase.Y"/>) points.
        /// </summary>
        protected override void ProcessPoints()
        {
            // Returns early when the current data has already been turned into points or when
            // processing has to wait for the charts to sync.
            if (ReadPointProcessed())
            {
                return;
            }

            if (DeferProcessUntilChartsSync())
            {
                return;
            }

            try
            {
                // All five jagged arrays must have one row set per experiment, and X must not be
                // empty. Any missing or mismatched array empties the charts instead of drawing
                // partial data.
                if (X is null || X.Length == 0 || Y is null || Y.Length != X.Length || Xc is null || Xc.Length != X.Length || Yc is null || Yc.Length != X.Length || Yb is null || Yb.Length != X.Length)
                {
                    ClearDatas();
                    return;
                }
                for (int i = 0; i < X.Length; i++)
                {
                    // Each row of each array must be present. Rows are then checked only up to the
                    // length of X's rows.
                    if (X[i] is null || Y[i] is null || Xc[i] is null || Yc[i] is null || Yb[i] is null)
                    {
                        ClearDatas();
                        return;
                    }
                    for (int i2 = 0; i2 < X[i].Length; i2++)
                    {
                        if (X[i][i2] is null || Y[i][i2] is null || Xc[i][i2] is null || Yc[i][i2] is null || Yb[i][i2] is null)
                        {
                            ClearDatas();
                            return;
                        }
                    }
                }

                // The experiment index is resolved again here, so all later calls in this pass
                // read the same experiment.
                expIndex = ResolveExpIndex();

                // Measured points are rewritten only when the experiment changed. The calculated
                // and background curves are rewritten on every pass.
                if (isExpChange)
                {
                    ChangeDataToObservableCollection(X[expIndex], Y[expIndex], expIndex, Exp);
                }

                ChangeDataToObservableCollection(Xc[expIndex], Yc[expIndex], expIndex, Calc);

                if (Back is not null)
                {
                    // Need to set Yb values in a second run to keep correct X
                    ChangeDataToObservableCollection(Xc[expIndex], Yb[expIndex], expIndex, Back);
                }

                // The compact chart always fits its zoom to the new data. The full chart does so
                // only until the user changes the axis limits through OnMainAxisLimitsChanged.
                if (!isFull || isResetZoomWhenProcessPoints)
                {
                    ResetZoom();
                }
            }
            finally
            {
                // The finally block also runs after the ClearDatas returns, so invalid data still
                // clears the experiment-change flag and is marked processed; it is not retried
                // until ReadPointProcessed reports otherwise.
                if (isExpChange)
                {
                    isExpChange = false;
                }
                WritePointProcessed(true);
            }
        }

        /// <summary>
        /// Change data <see cref="Exp"/>, <see cref="Back"/>, <see cref="Calc"/> or <see cref="Resid"/>.
        /// </summary>
        /// <param name="x">Main values on axis X.</param>
        /// <param name="y">Main values on axis Y.</param>
        /// <param name="expInd">Index of measured data; Used for better recognition, whether data (<see cref="Back"/>) were added to background.</param>
        /// <param name="obs">Collection to change and finally assign to</param>
        /// <exception cref="ArgumentException">Given mainly for relict, since 2d matrix can not be different length.</exception>
        protected void ChangeDataToObservableCollection(double[][] x, double[][] y, int expInd, ObservableCollection<ObservablePoint> obs)
        {
            // Writes one experiment's rows into obs in place: each row's points in order, then a
            // null entry between rows so the line breaks. Entries that exist are reused, extra
            // ones are added, and the tail is trimmed.
            if (x != null && y != null && x.Length != y.Length)
            {
                throw new ArgumentException("x and y must have the same length");
            }

            // A null array, a null row or any NaN in either array empties obs instead of writing
            // partial data.
            bool Reset = x == null || y == null;
            if (!Reset)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    if (x[i] == null || x[i].Any(es => NumbersMethods.IsNaN(es)) || y[i] == null || y[i].Any(et => NumbersMethods.IsNaN(et)))
                    {
                        Reset = true;
                        break;
                    }
                }
            }

            if (Reset)
            {
                lock (ToSyncThreadSafe)
                {
                    obs.Clear();
                    return;
                }
            }

            // Find total size of ys values in all rows (arrays)
            int amount = 0;
            // The expected count is every point plus one null separator between rows, none after
            // the last. Example: rows of 3 and 2 points give 3 + 1 + 2 = 6 entries, with the null
            // at index 3.
            for (int i = 0; i < x.Length; i++)
            {
                amount += x[i].Length;
                if (i + 1 < x.Length)
                {
                    amount++;       // for the extra empty row in the end of each x[i] array
                }
            }

            // The per-experiment limit arrays are reallocated when the measured rows of a new
            // experiment are written, or when they are missing or no longer sized to X and Y.
            // MinValue and MaxValue starting points let the first point set each limit.
            if ((isExpChange && y != null && Y.Contains(y)) ||
                (XsMax == null || XsMin == null || YsMax == null || YsMin == null
                    || XsMax.Length != X.Length || XsMin.Length != X.Length || YsMax.Length != Y.Length || YsMin.Length != Y.Length))
            {
                // Allocate limits
                XsMax = new double[X.Length];
                XsMin = new double[X.Length];
                YsMax = new double[Y.Length];
                YsMin = new double[Y.Length];
                for (int i = 0; i < X.Length; i++)
                {
                    XsMax[i] = double.MinValue;
                    XsMin[i] = double.MaxValue;
                    YsMax[i] = double.MinValue;
                    YsMin[i] = double.MaxValue;
                }
            }

            // Index used for iteration over list by being increased by values 'i' of ys.Length, since it might have more values than 's'-ed.
            int n = 0;
            // index and amounts serve only phase collections, which drop zero values and so do not
            // follow the fixed layout used for the other series.
            int index = 0;
            int amounts = 0;

            // The collection's role is found by reference: phase collections are drawn on top of
            // the background and background fits also get X updates. The removal flag is read once
            // so the whole pass uses one value.
            bool isPhase = Phases?.Contains(obs) == true;
            bool isBack = Backgrounds?.Contains(obs) == true;
            bool removed = isBackgroundRemoved;

            if (isPhase)
            {
                // Counts the entries a phase collection will hold: every non-zero point plus one
                // null for each run of zeros. Example: y values 5, 0, 0, 3 give 3 entries: point,
                // null, point.
                bool zeroFound = false;
                for (int i = 0; i < x.Length; i++)
                {
                    for (int i2 = 0; i2 < x[i].Length; i2++)
                    {
                        if (y[i][i2] == 0)
                        {
                            if (!zeroFound)
                            {
                                amounts++;
                                zeroFound = true;
                            }
                        }
                        else
                        {
                            if (zeroFound)
                            {
                                zeroFound = false;
                            }

                            amounts++;
                        }
                    }
                }
            }

            lock (ToSyncThreadSafe)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    bool wasZero = false;
                    for (int i2 = 0; i2 < x[i].Length; i2++)
                    {
                        double neu_x = x[i][i2];
                        // Phases are shifted up by the background unless it is removed; other
                        // series are shifted down by it only when it is removed. Example: y 10 and
                        // background 4 give 14 for a phase and 10 for others, or, when removed, 10
                        // and 6.
                        double neu_y = isPhase ?
                            removed ? y[i][i2] : y[i][i2] + Yb[expInd][i][i2]
                            : removed ? y[i][i2] - Yb[expInd][i][i2] : y[i][i2];

                        if (!isPhase)
                        {
                            // Position i2 + n places the point after all earlier rows and their
                            // separators; it is added at the end, put into a null slot, or updated
                            // in place.
                            if (i2 + n > obs.Count - 1)
                                obs.Add(new ObservablePoint(neu_x, neu_y));
                            else if (obs[i2 + n] is null)
                                obs[i2 + n] = new ObservablePoint(neu_x, neu_y);
                            else
                            {
                                obs[i2 + n].Y = neu_y;
                                // X changes in place only when the experiment changed or for
                                // background fits; otherwise only Y is written.
                                if (isExpChange | isBack)
                                {
                                    obs[i2 + n].X = neu_x;
                                }
                            }
                        }
                        else
                        {
                            // In phase collections each run of zeros in a row becomes one null
                            // entry, so the phase line breaks where the phase contributes nothing.
                            if (y[i][i2] == 0)
                            {
                                if (!wasZero)
                                {
                                    if (index > obs.Count - 1)
                                        obs.Add(null);
                                    else
                                        obs[index] = null;
                                    index++;
                                    wasZero = true;
                                }
                                continue;
                            }
                            else
                            {
                                if (index > obs.Count - 1)
                                    obs.Add(new(neu_x, neu_y));
                                else
                                    obs[index] = new(neu_x, neu_y);
                                index++;
                            }

                            if (wasZero)
                            {
                                wasZero = false;
                            }

                            continue;
                        }

                        // In the full chart, writing the calculated curve also writes the residue
                        // at the same position: measured minus calculated from the raw arrays, so
                        // background removal does not change it. Example: measured 12 and
                        // calculated 9 give 3.
                        if (isFull && obs == Calc)
                        {
                            if (i2 + n > Resid.Count - 1)
                                Resid?.Add(new ObservablePoint(neu_x, Y[expInd][i][i2] - y[i][i2]));
                            else if (Resid[i2 + n] is null)
                                Resid[i2 + n] = new ObservablePoint(neu_x, Y[expInd][i][i2] - y[i][i2]);
                            else
                            {
                                Resid[i2 + n].Y = Y[expInd][i][i2] - y[i][i2];
                                if (isExpChange)
                                {
                                    Resid[i2 + n].X = neu_x;
                                }
                            }
                        }

                        // Get  max min of this array
                        if (neu_x > XsMax[expInd])
                        {
                            // The running X and Y limits are kept per experiment and cover only
                            // the series written through this path, since phases continue before
                            // reaching it.
                            XsMax[expInd] = neu_x;
                        }

                        if (neu_x < XsMin[expInd])
                        {
                            XsMin[expInd] = neu_x;
                        }

                        if (neu_y > YsMax[expInd])
                        {
                            YsMax[expInd] = neu_y;
                        }

                        if (neu_y < YsMin[expInd])
                        {
                            YsMin[expInd] = neu_y;
                        }
                    }

                    // The separator after each row except the last goes to the slot just past that
                    // row's points; in the full chart the residue gets the same break.
                    if (i < x.Length - 1)
                    {
                        // To see spaces between
                        if (x[i].Length + n > obs.Count - 1)
                            obs.Add(null);
                        else
                            obs[x[i].Length + n] = null;

                        if (isFull && obs == Calc)
                        {
                            if (x[i].Length + n > Resid.Count - 1)
                                Resid?.Add(null);
                            else
                                Resid[x[i].Length + n] = null;
                        }
                    }
                    // The offset moves past the row and its separator, so the next row starts one
                    // slot after the null.
                    n += x[i].Length + 1;
                }

                // The trim count is the number of entries this pass wrote: the zero-collapsed
                // count for phases and the row-plus-separator count for the rest.
                if (isPhase)
                {
                    obs.RemoveExtras(amounts);
                }
                else
                {
                    obs.RemoveExtras(amount);
                }

                if (isFull && obs == Calc)
                {
                    // The residue follows the same layout as the calculated curve, so it is cut
                    // back to the same count.
                    while (Resid.Count > amount)
                    {
                        Resid.RemoveAt(Resid.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Update chart components.
        /// </summary>
        protected override async void UpdateChart()
        {
            if (InteractionInvoke is not null)
            {
                // While updates are deferred, the request is held back instead of redrawing now.
                if (TryDeferUpdate())
                {
                    return;
                }

                // Both flags are set before the 'U' interaction is awaited; UpdatedChart clears
                // the updating flag once the view reports the redraw done.
                WriteIsUpdatingChart(true);
                WriteChartUpdatedIndexRunningAppeared(true);
                await InteractionInvoke('U', null);
            }
        }

        /// <summary>
        /// Update chart async to await full refresh of the chart.
        /// Used in moving data by axis.
        /// </summary>
        /// <returns></returns>
        public async Task UpdateChartLiveAsync()
        {
            // Same steps as UpdateChart, but it returns a task so callers that move data along the
            // axis can wait for the view's update.
            if (InteractionInvoke is not null)
            {
                if (TryDeferUpdate())
                {
                    return;
                }

                WriteIsUpdatingChart(true);
                WriteChartUpdatedIndexRunningAppeared(true);
                await InteractionInvoke('U', null);
            }
        }

        /// <summary>
        /// Called by UI when it is rendered.
        /// </summary>
        public void UpdatedChart()
        {
            WriteIsUpdatingChart(false);
        }

        /// <summary>
        /// Resolve an array row to the experimental currently in use; returns <see langword="null"/>
        /// when the array or its resolved index is unavailable.
        /// </summary>
        private T? CurrentExperimentalOf<T>(T[]? source) where T : class
        {
            // Also stores the resolved index in expIndex, so the Process methods called after a
            // Prepare read the same experiment.
            expIndex = ResolveExpIndex();
            return source is null || expIndex >= source.Length ? null : source[expIndex];
        }

        protected override void PrepareSeriesForPhases()
        {
            // One collection slot per phase row of the current experiment. Resizing keeps the
            // collections already present, and the array is dropped when that experiment has no
            // phase data.
            var source = CurrentExperimentalOf(Phas);
            if (source is null)
            {
                Phases = null;
            }
            else
            {
                // phases
                Phases ??= new ObservableCollection<ObservablePoint>[source.Length];
                if (Phases.Length != source.Length)
                {
                    Array.Resize(ref Phases, source.Length);
                }
            }

            // Every Prepare call reconciles all four optional groups, so the series order and
            // first indexes always match all four arrays together.
            ReconcileOptionalSeries();
        }

        /// <summary>
        /// Process <see cref="ChartViewModelBase.X"/> and <see cref="ChartViewModelBase.Y"/> in <see cref="Phases"/>, passing "null" (resp. 0) between multiply discrete arrays.
        /// </summary>
        protected override void ProcessPhasesData()
        {
            if (Phases is null || Phases.Length == 0)
            {
                return;
            }

            for (int i = 0; i < Phases.Length; i++)
            {
                if (PhasesAsArea)
                {
                    // Area mode builds baseline-and-top points across the background; line mode
                    // uses the same zero-splitting path as the other point collections.
                    ChangePhaseAreaData(Xc[expIndex], Phas[expIndex][i], Yb[expIndex], Phases[i]);
                }
                else
                {
                    ChangeDataToObservableCollection(Xc[expIndex], Phas[expIndex][i], expIndex, Phases[i]);
                }
            }
        }

        /// <summary>
        /// Rebuild phase rows and series from the current display state and current experimental rows.
        /// </summary>
        protected async Task RefreshPhaseRepresentationAsync()
        {
            // Series are reshaped on the UI thread under the data lock before the heavy point
            // filling, and only then are they painted and redrawn, since painting depends on the
            // new positions.
            await uiThreadServices.RunOnUIThreadAsync(() => RunUnderDataLock(PrepareSeriesForPhases));

            await RunHeavyUnderDataLockAsync(ProcessPhasesData);

            ChangeTheme();
            UpdateChart();
        }

        private void ChangePhaseAreaData(double[][] x, double[][] phase, double[][] background, ObservableCollection<ObservablePoint> points)
        {
            lock (ToSyncThreadSafe)
            {
                // Any null row or NaN in the grid, the phase or the background empties the area
                // instead of drawing part of it.
                if (x.Any(a => a is null || a.Any(double.IsNaN))
                    || phase.Any(a => a is null || a.Any(double.IsNaN))
                    || background.Any(a => a is null || a.Any(double.IsNaN)))
                {
                    points.Clear();
                    return;
                }

                int index = 0;
                bool removed = isBackgroundRemoved;

                for (int i = 0; i < x.Length; i++)
                {
                    // A null point between rows splits the area, because area series are created
                    // with null splitting on. Example: rows of 3 and 2 points give 6 entries, with
                    // the break at index 3.
                    if (i > 0)
                    {
                        AddPhasePointOrBreak(null);
                    }

                    for (int i2 = 0; i2 < x[i].Length; i2++)
                    {
                        // With the background removed the area sits on zero; otherwise it spans
                        // from the background up to background plus phase.
                        double neu_background = removed ? 0 : background[i][i2];
                        AddPhasePointOrBreak(new PhaseAreaPoint(x[i][i2], neu_background + phase[i][i2], neu_background));
                    }
                }

                while (points.Count > index)
                {
                    points.RemoveAt(points.Count - 1);
                }

                // Writes to the next slot or appends, and moves the shared index forward so the
                // trim above knows how many entries are valid.
                void AddPhasePointOrBreak(ObservablePoint point)
                {
                    if (index < points.Count)
                    {
                        points[index] = point;
                    }
                    else
                    {
                        points.Add(point);
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Point used for phase areas: it keeps the top value as its Y and stores the baseline
        /// beside it in its coordinate for the range series.
        /// </summary>
        private sealed class PhaseAreaPoint : ObservablePoint
        {
            public PhaseAreaPoint(double x, double high, double baseline) : base(x, high)
            {
                Coordinate = new LiveChartsCore.Kernel.Coordinate(x, high, baseline, 0, 0);
            }
        }

        private static SolidColorPaint PhaseSeriesPaint(ISeries series)
        {
            // Gives the solid paint that holds a phase's visible colour, the fill for area phases
            // and the stroke or else the fill for line phases, or null when none is solid;
            // ChangeTheme falls back to the palette in that case.
            return series switch
            {
                RangeLineSeries<ObservablePoint> range => range.Fill as SolidColorPaint,
                LineSeries<ObservablePoint> line => (line.Stroke ?? line.Fill) as SolidColorPaint,
                _ => null,
            };
        }

        protected override void PrepareSeriesForBackgrounds()
        {
            // Same sizing rule as for phases: one collection slot per background-fit row of the
            // current experiment, or null when there are none.
            var source = CurrentExperimentalOf(Backs);
            if (source is null)
            {
                Backgrounds = null;
            }
            else
            {
                // backgrounds
                Backgrounds ??= new ObservableCollection<ObservablePoint>[source.Length];
                if (Backgrounds.Length != source.Length)
                {
                    Array.Resize(ref Backgrounds, source.Length);
                }
            }

            ReconcileOptionalSeries();
        }

        protected override void ProcessBackgroundsData()
        {
            if (Backgrounds is null || Backgrounds.Length == 0)
            {
                return;
            }

            for (int i = 0; i < Backgrounds.Length; i++)
            {
                // Background fits use the calculated grid Xc and go through the shared writer,
                // which also updates their X values in place.
                ChangeDataToObservableCollection(Xc[expIndex], Backs[expIndex][i], expIndex, Backgrounds[i]);
            }
        }

        protected override void PrepareSeriesForWhite()
        {
            // One collection slot per white-band row of the current experiment, or null when there
            // are none.
            var source = CurrentExperimentalOf(Whites);
            if (source is null)
            {
                WhiteBands = null;
            }
            else
            {
                // white bands
                WhiteBands ??= new ObservableCollection<ObservablePoint>[source.Length];
                if (WhiteBands.Length != source.Length)
                {
                    Array.Resize(ref WhiteBands, source.Length);
                }
            }

            ReconcileOptionalSeries();
        }

        protected override void ProcessWhiteData()
        {
            if (WhiteBands is null || WhiteBands.Length == 0)
            {
                return;
            }

            for (int i = 0; i < WhiteBands.Length; i++)
            {
                // White bands use the calculated grid and the same shared writer.
                ChangeDataToObservableCollection(Xc[expIndex], Whites[expIndex][i], expIndex, WhiteBands[i]);
            }
        }

        protected override void PrepareSeriesForReflections()
        {
            // One reflection collection per reflection group of the current experiment, or null
            // when there are none.
            var source = CurrentExperimentalOf(Refs);
            if (source is null)
            {
                Reflections = null;
            }
            else
            {
                Reflections ??= new ObservableCollection<ObservableReflection>[source.Length];
                if (Reflections.Length != source.Length)
                {
                    Array.Resize(ref Reflections, source.Length);
                }
            }

            ReconcileOptionalSeries();
        }

        private void ReconcileOptionalSeries()
        {
            int phaseCount = Phases?.Length ?? 0;
            int backCount = Backgrounds?.Length ?? 0;
            int reflectionCount = Reflections?.Length ?? 0;
            int whiteCount = WhiteBands?.Length ?? 0;

            // Each slot has a stable key, a factory for a new series and a step that binds values
            // and a name. Phase keys include the area or line mode, so switching mode gives the
            // phase a different series kind.
            List<SeriesSlot<ISeries>> slots = new(phaseCount + backCount + reflectionCount + whiteCount);
            // When a phase gets a new series, it takes over the visibility of the previous one.
            List<(ISeries Target, bool Visible)> pendingVisibility = [];

            for (int i = 0; i < phaseCount; i++)
            {
                int index = i;
                // Before reconciling, the phase's current series is found by its Values, so that a
                // replacement can be recognised afterwards.
                ISeries previous = Series.FirstOrDefault(s => ReferenceEquals(s.Values, Phases[index]));
                slots.Add(new(
                    "phase:" + index + (PhasesAsArea ? ":area" : ":line"),
                    PhasesAsArea ? NewPhaseAreaSeries : NewLineOptionalSeries,
                    s =>
                    {
                        // When the reconciler supplies a different series for a phase, that phase
                        // gets a fresh empty collection, and the old series' visibility is queued
                        // to carry over.
                        if (previous is not null && !ReferenceEquals(previous, s))
                        {
                            Phases[index] = [];
                            pendingVisibility.Add((s, previous.IsVisible));
                        }

                        s.Values = Phases[index] ??= [];
                        // Names come from the label arrays of the current experiment, with a
                        // numbered default when a label is missing.
                        s.Name = PhaLabels?[expIndex]?[index] ?? "Phase " + index;
                    }));
            }

            for (int i = 0; i < backCount; i++)
            {
                int index = i;
                slots.Add(new(
                    "bgfit:" + index,
                    NewLineOptionalSeries,
                    s =>
                    {
                        s.Values = Backgrounds[index] ??= [];
                        s.Name = BackLabels?[expIndex]?[index] ?? "Backg " + index;
                    }));
            }

            for (int i = 0; i < reflectionCount; i++)
            {
                int index = i;
                slots.Add(new(
                    "refl:" + index,
                    NewReflectionOptionalSeries,
                    s =>
                    {
                        s.Values = Reflections[index] ??= [];
                        s.Name = RefLabels?[expIndex]?[index] ?? "Refl " + index;
                    }));
            }

            for (int i = 0; i < whiteCount; i++)
            {
                int index = i;
                slots.Add(new(
                    "white:" + index,
                    NewLineOptionalSeries,
                    s =>
                    {
                        s.Values = WhiteBands[index] ??= [];
                        s.Name = WhiteLabels?[expIndex]?[index] ?? "White " + index;
                    }));
            }

            optionalSeriesReconciler.Reconcile(Series, baseSeriesCount, slots);

            // Visibility is applied after reconciling, to both the flyout entry and the series, so
            // a phase the user had hidden stays hidden after changing mode.
            foreach ((ISeries series, bool visible) in pendingVisibility)
            {
                SeriesInfoModel info = SeriesProperties.FirstOrDefault(p => ReferenceEquals(p.GetSeries(), series));
                if (info is not null)
                {
                    info.IsVisible = visible;
                }

                series.IsVisible = visible;
            }

            // Slots are laid out experimental first, then phases, backgrounds, reflections, and white bands.
            firstIndexPhases = phaseCount > 0 ? baseSeriesCount : 0;
            // A group's first index is its offset after the base series and all earlier groups, or
            // 0 when the group is empty. Example: base 3, two phases and one background give
            // phases at 3, backgrounds at 5 and reflections at 6.
            firstIndexBackgrounds = backCount > 0 ? baseSeriesCount + phaseCount : 0;
            firstIndexReflections = reflectionCount > 0 ? baseSeriesCount + phaseCount + backCount : 0;
            firstIndexWhite = whiteCount > 0 ? baseSeriesCount + phaseCount + backCount + reflectionCount : 0;
            // The counts are kept for Series_PropertyChanged, which shifts reflection indexes back
            // by the phase count.
            lastAmountPhases = phaseCount;
            lastAmountBackgrounds = backCount;
            lastAmountReflections = reflectionCount;
            lastAmountWhite = whiteCount;
        }

        private static LineSeries<ObservablePoint> NewLineOptionalSeries()
        {
            // A plain polyline for phases, background fits and white bands, with no markers, fill
            // or smoothing; ChangeTheme supplies its paints.
            return new LineSeries<ObservablePoint>
            {
                GeometryFill = null,
                GeometryStroke = null,
                Fill = null,
                LineSmoothness = 0,
                DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries)
            };
        }

        private static RangeLineSeries<ObservablePoint> NewPhaseAreaSeries()
        {
            // Null splitting lets the null entries that ChangePhaseAreaData writes between rows
            // break the filled area.
            return new RangeLineSeries<ObservablePoint>
            {
                GeometryFill = null,
                GeometryStroke = null,
                Stroke = null,
                Fill = null,
                EnableNullSplitting = true,
                LineSmoothness = 0,
                DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries)
            };
        }

        private static ScatterSeries<ObservableReflection, VariableSVGPathGeometry> NewReflectionOptionalSeries()
        {
            // Reflection ticks are drawn with the shared reflection SVG path at size 20;
            // ChangeTheme supplies the stroke.
            return new ScatterSeries<ObservableReflection, VariableSVGPathGeometry>
            {
                Fill = null,
                GeometrySize = 20,
                DataPadding = new LvcPoint(paddingDataSeries, paddingDataSeries),
                GeometrySvg = ObservableReflection.ReflectionPointPath,
            };
        }

        /// <summary>
        /// Process <see cref="ChartViewModelBase.X"/> and <see cref="ChartViewModelBase.Y"/> in <see cref="Reflections"/>.
        /// </summary>
        protected override void ProcessReflectionsData()
        {
            if (Reflections is null || Reflections.Length == 0)
            {
                return;
            }

            lock (ToSyncThreadSafe)
            {
                for (int i = 0; i < Refs?[expIndex].Length; i++)
                {
                    for (int i2 = 0; i2 < Refs?[expIndex]?[i].Length; i2++)
                    {
                        // Each reflection is placed at its X and 1% of the visible Y span below
                        // the lower Y limit, so ticks sit under the curves. Example: limits 0 and
                        // 200 place it at -2.
                        ObservableReflection obs = new(Refs[expIndex][i][i2][0], yMinLimit - ((yMaxLimit - yMinLimit) * 0.01), RefMillers[expIndex][i][i2], RefLabels[expIndex][i]);
                        if (i2 > Reflections[i].Count - 1)
                        {
                            Reflections[i].Add(obs);
                        }
                        else
                        {
                            Reflections[i][i2] = obs;
                        }
                    }

                    // Entries past the current group's reflection count are removed so reflections
                    // from a longer earlier set do not remain.
                    while (Reflections[i].Count > Refs[expIndex][i].Length)
                    {
                        Reflections[i].RemoveAt(Reflections[i].Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Remove background from diffractograms.
        /// </summary>
        /// <param name="removed">Flag</param>
        /// <returns></returns>
        protected async Task RemoveBackground(bool removed)
        {
            // With points already shown, only the curves are rewritten with the new flag.
            // Reflections are left as they are.
            if (Exp.Count != 0)
            {
                await RunHeavyUnderDataLockAsync(() =>
                {
                    isBackgroundRemoved = removed;
                    ChangeDataToObservableCollection(X[expIndex], Y[expIndex], expIndex, Exp);
                    ChangeDataToObservableCollection(Xc[expIndex], Yc[expIndex], expIndex, Calc);
                    if (Back is not null)
                    {
                        ChangeDataToObservableCollection(Xc[expIndex], Yb[expIndex], expIndex, Back);
                    }
                    if (ShowPhases)
                    {
                        ProcessPhasesData();
                    }
                    if (ShowBackgrounds)
                    {
                        ProcessBackgroundsData();
                    }
                    if (ShowWhite)
                    {
                        ProcessWhiteData();
                    }
                });
            }
            else
            {
                // With no measured points shown, a full point pass runs and the optional series
                // are rebuilt afterwards.
                await RunHeavyUnderDataLockAsync(() =>
                {
                    isBackgroundRemoved = removed;
                    ProcessPoints();
                });

                await RebuildOptionalSeriesAsync();
            }
        }

        protected override void ClearDatas()
        {
            // Only collections of ObservablePoint are cleared, so reflection collections keep
            // their entries. The scroll series is emptied through the shared Exp collection.
            lock (ToSyncThreadSafe)
            {
                // Main experimental data
                for (int i = 0; i < Series?.Count; i++)
                {
                    (Series[i].Values as ObservableCollection<ObservablePoint>)?.Clear();
                }

                for (int i = 0; i < SeriesRe?.Count; i++)
                {
                    (SeriesRe[i].Values as ObservableCollection<ObservablePoint>)?.Clear();
                }
            }
        }

        /// <summary>
        /// Used for setting charts limits.
        /// </summary>
        /// <param name="xminTemp"></param>
        /// <param name="xmaxTemp"></param>
        private void OnMainAxisLimitsChanged(double? xminTemp, double? xmaxTemp)
        {
            // Once real data exists and the user has changed the limits, new data no longer resets
            // the full chart's zoom.
            if (isResetZoomWhenProcessPoints && X is not null)
            {
                isResetZoomWhenProcessPoints = false;
            }
            UpdateChart();

            // Reports true whenever either limit is set, telling subscribers that a zoom reset is
            // now possible.
            ChangeCanResetZoom.OnNext(xminTemp.HasValue || xmaxTemp.HasValue);
        }

        /// <summary>
        /// Overriding behavior for true zoom reset to initialize full zoom.
        /// </summary>
        protected override void ResetZoom() => axes.ResetZoom();

        void IRunChartTarget.BeginDeferUpdate()
        {
            // The explicit interface members let an outside run controller defer and flush chart
            // updates through the base class logic.
            base.BeginDeferUpdate();
        }

        void IRunChartTarget.EndDeferUpdateAndFlush()
        {
            base.EndDeferUpdateAndFlush();
        }
    }
}
