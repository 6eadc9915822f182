/*
 * Builds the chart for a size comparison result: one series per experiment from its
 * per-measurement sizes, plus two one-point best-fit series when a Williamson-Hall node exists.
 * UpdateOperations places the legend on the right and runs Update through Operation, which leads
 * to UpdateProtected and then UpdateSizeComparisonProtected. The comparison data come from the
 * output result, or from the profile's capacity operation when the Update flag is set or the
 * output holds none. Manual curves added to ManualCurves receive the profile's sum curves and
 * measurement count, and are watched so that edits raise a change notice for the whole collection.
 * Selecting a results list node in the data grid resets the highlighted nodes to that node.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using DynamicData;
using Brivirel.Business.Results.Analysis;
using Brivirel.Models.Results.Result.Analysis.Reports.Capacity;
using Brivirel.Models.Results.Result.Analysis.Reports.Capacity.CsizeComparison;
using Brivirel.Models.Results.Result.Base;
using Brivirel.ViewModels.Base.DataVisualization;
using Brivirel.ViewModels.Base.DataVisualization.LiveChartsAdapter;
using Brivirel.ViewModels.Base.GraphConfiguration;
using Brivirel.ViewModels.Results.Analysis.Result.Capacity;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;
using ResultsListNode = Brivirel.Models.Results.Result.Analysis.Reports.Capacity.SizeComparison.ResultsListNode;
using SizeComparison = Brivirel.Models.Results.Result.Analysis.Reports.Capacity.SizeComparison.SizeComparison;
using SizeComparisonNode = Brivirel.Models.Results.Result.Analysis.Reports.Capacity.SizeComparison.SizeComparisonNode;
using SizeManualNode = Brivirel.Models.Results.Result.Analysis.Reports.Capacity.CsizeComparison.SizeManualNode;
using SizeWilliamsonHallNode = Brivirel.Models.Results.Result.Analysis.Reports.Capacity.SizeComparison.SizeWilliamsonHallNode;
using SizeWilliamsonHallSum = Brivirel.Models.Results.Result.Analysis.Reports.Capacity.CsizeComparison.SizeWilliamsonHallSum;

namespace Brivirel.ViewModels.Results.Analysis;

public partial class SizeComparisonViewModel : AnalysisResultViewModelBase
{
    /// <summary>
    /// Kept so that manual curve view models created later in UpdateSizeComparisonProtected share
    /// the constructor's service collection.
    /// </summary>
    private readonly IServicesView servicesView;

    /// <summary>List of manual given sizes.</summary>
    public ObservableCollection<SizeManualCurveViewModel> ManualCurves { get; } = new();

    /// <summary>Will the program calculate Williamson-Hall?</summary>
    public bool CalcWilliamsonHall { get; }

    /// <summary>Will the program calculate Stokes-Scherrer?</summary>
    public bool CalcStokesScherrer { get; }

    public SizeComparisonViewModel(BaseResult result, IServicesView servicesView) :
        base(result, servicesView)
    {
        this.servicesView = servicesView;
        // On every change, every curve gets its sum curves only if none are set yet, and its
        // measurement count is overwritten. Only newly added curves are then subscribed to.
        ManualCurves.CollectionChanged += (_, e) =>
        {
            foreach (var curveVM in ManualCurves)
            {
                curveVM.ManualCurve.SourceSumCurvesSet ??= GetSourceSumCurves();
                curveVM.ManualCurve.SourceNoOfMeasurements = Profile.NumOfMeasurements;
            }

            // A removal or reset has no new items, so it ends after the loop above.
            if (e.NewItems is null)
            {
                return;
            }

            foreach (SizeManualCurveViewModel curveVM in e.NewItems)
            {
                this.ObserveManualCurve(curveVM);
            }
        };
        // Keeps HighLightedNodes in step with the data grid selection.
        DataGridNodeSelectionChanged += UpdateHighLighted;

        CalcWilliamsonHall = Profile.CalcWilliamsonHall;
        CalcStokesScherrer = Profile.CalcStokesScherrer;

        this.HighLightedNodes.CollectionChanged += this.GcmHighLightedNodes;
    }

    /// <summary>Deep copy constructor.</summary>
    /// <param name="result">Source Node.</param>
    /// <param name="servicesView">Service collection.</param>
    /// <param name="variant">Deep copy variant.</param>
    public SizeComparisonViewModel(SizeComparisonViewModel result, IServicesView servicesView, DeepCopyVariant variant = DeepCopyVariant.Full)
        : base(result, servicesView, variant)
    {
        // The new collection starts empty, so the Empty variant copies no curves.
        this.servicesView = servicesView;
        ManualCurves = new ObservableCollection<SizeManualCurveViewModel>();
        if (variant != DeepCopyVariant.Empty)
        {
            // Each copied view model wraps the same SizeManualCurve model object, because that
            // constructor stores the node it is given.
            ManualCurves = new ObservableCollection<SizeManualCurveViewModel>(result.ManualCurves.Select(item => new SizeManualCurveViewModel(item.ManualCurve, servicesView, variant)));
        }

        CalcWilliamsonHall = result.CalcWilliamsonHall;
        CalcStokesScherrer = result.CalcStokesScherrer;
    }

    /// <summary>Provide all necessary updates for selectedNodeCollections (manual).</summary>
    /// <returns>Source XSum curves.</returns>
    public async Task<SumCurvesSetXViewModel> GetSourceSumCurves()
    {
        // First throws InvalidOperationException if the grid has no ResultsList node. The node's
        // selection is refreshed before its filters are stored and its sum curves returned.
        ResultsListNodeViewModel rlvm =
            (ResultsListNodeViewModel)DataGridNodes.Nodes.First(x => x.DataType == DataGridNodeType.ResultsList);
        await rlvm.UpdateSumCurvesSelectedNodes();
        SelectedNodes.StoreFilters(rlvm.Label, SelectedNodes);
        return rlvm.AssignedSumCurves;
    }

    /// <inheritdoc/>
    public override async void UpdateOperations()
    {
        // Returns without updating while IsProgress(false) reports true.
        if (IsProgress(false))
        {
            return;
        }

        // Sets the legend position before the base update and the chart update run.
        ChartViewModel.LegendOrientation = LegendOrientation.Right;
        ChartViewModel.ChartSettingsSec.OnLegendPositionChanged();
        base.UpdateOperations();
        await Operation(Update);
    }

    /// <inheritdoc/>
    protected override async Task UpdateProtected()
    {
        // The base update runs first, then this chart is drawn, then the view scrolls to it.
        await base.UpdateProtected();
        this.UpdateSizeComparisonProtected();
        MainWindow.Singleton.ScrollIntoResultsListView(this);
    }

    /// <summary>
    /// Internal method, which is actually performing the display updating.
    /// </summary>
    protected void UpdateSizeComparisonProtected()
    {
        // Example: if Update is true, the profile's comparison is used even when the output result
        // holds one.
        SizeComparisonNode? sizeComparison = this.OutputResult.SizeComparison ;
        if ((this.Update) || (sizeComparison is null))
        {
            sizeComparison = this.Profile.ProfileOperation.Capacity!.SizeComparison;
        }

        // Nothing is drawn when neither source holds a comparison.
        if (sizeComparison is null)
        {
            return;
        }

        // Cleared only once a comparison was found, so the flag stays set when there is nothing to
        // draw.
        this.Update = false;

        // The added curves pass through the CollectionChanged handler set in the main constructor.
        var sizeManual = this.OutputResult.SdecaSizeManual;
        if (sizeManual != null)
        {
            this.ManualCurves.AddRange(from manualCurve in sizeManual.ManualCurves
                                       select new SizeManualCurveViewModel(manualCurve, this.servicesView));
        }

        SizeWilliamsonHallNode? wilhalNode = sizeComparison.WilliamsonHallNode;

        // Get the sum curves for the selected experiments.
            ((ResultsListNodeViewModel)this.DataGridNodes.Nodes.First(x => x.DataType == DataGridNodeType.ResultsList)).UpdateSumCurvesSelectedNodes().GetAwaiter().GetResult();

        // Maximally required number of data series is |Experiments|
        for (var idx = 0; idx < this.NumberOfExperiments; ++idx)
        {
            // If both nodes exist, the Williamson-Hall label replaces the variance label. Example:
            // labels "V" and "WH" with peak "P1" give "WH P1".
            string lbl1 = string.Empty;
            if (sizeComparison.VarianceNode != null)
            {
                lbl1 = sizeComparison.VarianceNode.Label;
            }

            if (sizeComparison.WilliamsonHallNode != null)
            {
                lbl1 = sizeComparison.WilliamsonHallNode.Label;
            }

            string lbl = lbl1 + " " + sizeComparison.PeakNames[idx];
            var series = new ObservableCollection<Coordinate>();
            // PeakNames, DataCoordinate1 and DataCoordinate2 are indexed by experiment, so each
            // needs at least NumberOfExperiments entries.
            string str = sizeComparison.DataCoordinate1[idx];
            if (sizeComparison.VarianceNode != null)
            {
                // X runs from 1 to NumberOfMeasurements. With 3 measurements the points sit at x =
                // 1, 2, 3, and the Williamson-Hall point at x = 0 is added after them, giving 4
                // points.
                for (var k = 0; k < this.NumberOfMeasurements; ++k)
                {
                    series.Add(new Coordinate(k + 1, sizeComparison.VarianceNode.VSize[idx, k]));
                }
            }

            if (sizeComparison.WilliamsonHallNode != null)
            {
                series.Add(new Coordinate(0, sizeComparison.WilliamsonHallNode.V0Size[idx]));
            }

            // The single series is wrapped in a one-element collection for the transformer.
            Tuple<ObservableCollection<Coordinate>, ObservableCollection<Coordinate>, string, string>?
                coordinates = ModelToViewModelTransformator.TransformCoordinateObjectSeriesToCoordinateSeries(
                    [series],
                    null,
                    ChartViewModel.Settings.ChartType.LinearCartesianChart);
            string sinPeakPos = GetCoordinatesText(sizeComparison.DataCoordinate2[idx]);
            LabeledSeries ls = LabeledSeries.Create(lbl, str, sinPeakPos, false, coordinates);
            ls.StrokeThickness = 3;

            // The color is picked by experiment index, so series keep their color across updates.
            // The fill uses that color and the stroke uses the font color.
            var tmpColor = SettingsGraphsConfigurationViewModel.GetColor(idx);
            ls.GeometrySize = 8;
            ls.Color = tmpColor;
            ls.Fill = new SolidColorPaint(tmpColor);
            ls.Stroke = new SolidColorPaint(SettingsGraphsConfigurationViewModel.GetFontColor());
            this.ChartViewModel.AddSeriesElement(ls);
        }

        if (wilhalNode != null)
        {
            // Each end of the Williamson-Hall best fit becomes its own one-point series.
            Coordinate? minX = wilhalNode.WilliamsonHallCurve.MinXCoordinate;
            Coordinate? maxX = wilhalNode.WilliamsonHallCurve.MaxXCoordinate;
            ObservableCollection<Coordinate>? coordinatesBestFitMinX = new () { new Coordinate(minX.X, minX.Y) };
            ObservableCollection<Coordinate>? bestFitMaxX = new () { new Coordinate(maxX.X, maxX.Y) };

            Tuple<ObservableCollection<Coordinate>, ObservableCollection<Coordinate>, string, string>? minCoordinates = ModelToViewModelTransformator.TransformCoordinateObjectSeriesToCoordinateSeries([coordinatesBestFitMinX], null, ChartViewModel.Settings.ChartType.LinearCartesianChart);
            Tuple<ObservableCollection<Coordinate>, ObservableCollection<Coordinate>, string, string>? maxCoordinates = ModelToViewModelTransformator.TransformCoordinateObjectSeriesToCoordinateSeries([bestFitMaxX], null, ChartViewModel.Settings.ChartType.LinearCartesianChart);

            /* no style settings because of min extrapolation point */
            var lsRegressionPart1 = LabeledSeries.Create(
                wilhalNode.WilliamsonHallCurve.Label,
                wilhalNode.WilliamsonHallCurve.BestFitPartMin.Label,
                string.Empty,
                false,
                minCoordinates);
            /* no style settings because of max extrapolation point */
            var lsRegressionPart2 = LabeledSeries.Create(
                wilhalNode.WilliamsonHallCurve.Label,
                wilhalNode.WilliamsonHallCurve.BestFitPartMax.Label,
                string.Empty,
                false,
                maxCoordinates);

            /* set style settings for best fit series */
            lsRegressionPart1.Fill = new SolidColorPaint(new SKColor(0, 0, 0, 0));
            // A fully transparent fill, with alpha 0, leaves only the stroke visible.
            lsRegressionPart2.Fill = new SolidColorPaint(new SKColor(0, 0, 0, 0));
            lsRegressionPart1.Stroke.ContrastColor = SettingsGraphsConfigurationViewModel.GetFontColor();
            lsRegressionPart2.Stroke.ContrastColor = SettingsGraphsConfigurationViewModel.GetFontColor();
            lsRegressionPart1.GeometryStroke.ContrastColor = SettingsGraphsConfigurationViewModel.GetFontColor();
            lsRegressionPart2.GeometryStroke.ContrastColor = SettingsGraphsConfigurationViewModel.GetFontColor();
            // A geometry size of 0 draws no marker at these extrapolation points.
            lsRegressionPart1.GeometrySize = 0.0;
            lsRegressionPart2.GeometrySize = 0.0;

            this.ChartViewModel.AddSeriesElement(lsRegressionPart1);
            this.ChartViewModel.AddSeriesElement(lsRegressionPart2);

            /* change y-axis and add y-axis label */
            this.ChartViewModel.ChartSettingsPrim.UsePrimAxisLimit = true;
            // Both flags are needed for the y-axis limits and the axis name set below to be
            // applied.
            this.ChartViewModel.ChartSettingsPrim.UsePrimAxesLabel = true;

            /* set y-axis interval */
            Coordinate? minX0 = wilhalNode.WilliamsonHallCurve.MinYInterceptCoordinate;
            // The lower limit is floored and the upper limit is ceiled, so the rounded range still
            // covers both y-intercept values.
            Coordinate? maxX0 = wilhalNode.WilliamsonHallCurve.MaxYInterceptCoordinate;
            ((LinearAxis)this.ChartViewModel.ChartSettingsPrim.PrimYAxes).MinLimit = RoundingHelper.FloorToTwoSignificantDecimalPlaces(minX0.Y);
            ((LinearAxis)this.ChartViewModel.ChartSettingsPrim.PrimYAxes).MaxLimit = RoundingHelper.CeilingToTwoSignificantDecimalPlaces(maxX0.Y);
            ((LinearAxis)this.ChartViewModel.ChartSettingsPrim.PrimYAxes).Name = "FWHM∙cosθ";
        }
    }

    /// <summary>
    /// Refreshes the list of manual curves whenever the input or the result of a curve changes.
    /// </summary>
    /// <param name="curveVM">Newly added manual curve.</param>
    private void ObserveManualCurve(SizeManualCurveViewModel curveVM)
    {
        // WhenAnyValue emits the current values as soon as it subscribes, so one notice is raised
        // at once. Any later change to the curve's result values raises another.
        curveVM.WhenAnyValue(
            x => x.Label,
            x => x.Type,
            x => x.Mean,
            x => x.Sd)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(this.ManualCurves)));

        // Changes to the input choices also re-notify ManualCurves, so the view refreshes the
        // list.
        curveVM.WhenAnyValue(
            x => x.UnitChoice,
            x => x.Weighting,
            x => x.GivenAsChoice)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(this.ManualCurves)));
    }

    /// <summary>
    /// internal method.
    /// </summary>
    private void UpdateHighLighted()
    {
        // The list is cleared first, so any selection other than a results list node leaves it
        // empty.
        this.HighLightedNodes.Clear();
        if (this.SelectedDataGridNode?.DataType == DataGridNodeType.ResultsListNode)
        {
            var srlvm = (ResultsListNodeViewModel)this.SelectedDataGridNode;
            var srln = (ResultsListNode)srlvm.Node;
            this.HighLightedNodes.Add(srln);
            srlvm.UpdateHighLightedNodes(this.HighLightedNodes);
        }
    }
}
