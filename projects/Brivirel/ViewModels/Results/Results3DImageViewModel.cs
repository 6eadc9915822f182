/*
 * Backs one result image that shows a three-dimensional function as a level map: the function is
 * projected onto a chosen lattice plane and drawn as one LiveCharts line per level, and it can
 * also be shown as a coloured 3D mesh. User inputs (the plane triple H K L, the side, the angular
 * and intensity resolutions, and the argument) feed reactive pipelines that throttle them and then
 * call ProcessProjectionCurve. That method snapshots the inputs and builds a ProjectionCurveState
 * on the thread pool under _projectionProcessingLock; the state is published on the UI thread only
 * if its request id is still the latest. ChangeTheme then colours the series and the level scale
 * from one gradient and recolours any 3D meshes. 3D mode builds a coarse (n = 90) and a fine (n =
 * 360) mesh in Build3DAsync, which shares that lock but keeps its own request id. Ensure3DScenes
 * and Release3DScenes count the attached views, while axis extents and cameras can be shared with
 * other images.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BaseLibrary;
using BaseLibrary.Math;
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using static SolteLin.TORRERENChartsBusiness;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.VisualElements;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Viewer3D;
using Pelrenia.Results;
using SkiaSharp;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results
{
    public partial class Results3DImageViewModel : ResultsViewModelBase<Results3DData>
    {
        /// <summary>
        /// Null while no result is set; DisplayTitle and the 3D error notification use it.
        /// </summary>
        public string Label => this.Results?.Label;

        /// <summary>
        /// Chart export service; ExecuteSaveToFile calls SaveToTextCartesianChart and
        /// SaveToImageCartesianChart through it.
        /// </summary>
        private SolteLin.IGOSChartsBusiness _chartBusiness;
        public DrawnLabelVisual Description { get; set; }

        /// <summary>
        /// Both services can be passed in; otherwise they come from the locator's constant
        /// container, and colour services fall back to a new ColorServices when none is registered.
        /// Axes holds one X axis and one Y axis, each in its own array, because the chart binds to
        /// arrays.
        /// </summary>
        public Results3DImageViewModel(IColorServices? colorServices = null, SolteLin.IGOSChartsBusiness? chartBusiness = null)
        {
            this.colorServices = colorServices
                                 ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<IColorServices>()
                                 ?? new ColorServices();
            _chartBusiness = chartBusiness ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<SolteLin.IGOSChartsBusiness>();
            Description = new DrawnLabelVisual();
            Series = [];
            Axes = [[new Axis()], [new Axis()]];
            DrawMarginFrame = new DrawMarginFrame();
            // The image's own camera, until a view shares its camera with it (ShareCamera).
            Camera3D = new Camera();

            // The image's own buttons ask the stage it stands on to focus, detach or take it back.
            var onStage = this.WhenAnyValue(x => x.StageContext).Select(c => c is not null);
            // Focus and Detach are enabled only while a StageContext is set, since both
            // dereference it; BringBack is enabled only while the image is hosted in a window.
            FocusCommand = TrackCommand(ReactiveCommand.Create(() => StageContext.Stage.Focus(this, StageContext), onStage));
            DetachCommand = TrackCommand(ReactiveCommand.Create(() => StageContext.Stage.Detach(this), onStage));
            BringBackCommand = TrackCommand(ReactiveCommand.Create(() => StageContext.Stage.BringBack(this), this.WhenAnyValue(x => x.IsInWindow)));
            // The 3D commands are created in the constructor, so they exist before any binding
            // reads them.
            Create3DCommands();
        }

        /// <summary>
        /// Mirror of the chart description label text, raised as a property so the view can bind
        /// it; set together with Description.Label.Text when a projection is published.
        /// </summary>
        [Reactive] public partial string? DescriptionText { get; private set; }
        public ObservableCollection<ISeries> Series { get; set; }
        /// <summary>
        /// Index 0 holds the X axes and index 1 the Y axes; every method here uses only element [0]
        /// of each.
        /// </summary>
        private Axis[][] Axes { get; }
        public Axis[] AxisX => Axes[0];
        public Axis[] AxisY => Axes[1];
        public DrawMarginFrame DrawMarginFrame { get; protected set; }
        public LiveChartsCore.Measure.Margin DrawMargin { get; protected set; }

        /// <summary>
        /// One point collection per non-empty projection level, in the same order as the curve
        /// series; null until the first projection is published and again after ClearResults.
        /// </summary>
        private ObservableCollection<ObservablePoint>[] LineLevel = null;



        /// <summary>
        /// The four projection extents are written when a projection is published; a failed
        /// projection stores MaxValue as each minimum and MinValue as each maximum.
        /// </summary>
        private double _projectionXMin;
        private double ProjectionXMin
        {
            set => _projectionXMin = value;
        }

        private double _projectionXMax;
        private double ProjectionXMax
        {
            set => _projectionXMax = value;
        }

        private double _projectionYMin;
        private double ProjectionYMin
        {
            set => _projectionYMin = value;
        }

        private double _projectionYMax;

        private double ProjectionYMax
        {
            set => _projectionYMax = value;
        }

        /// <summary>
        /// Extent of the current result, copied from Results.MaxDistance in AfterSetResult and on
        /// each publication; a change moves the 3D frame radius through UpdateFrameRadius.
        /// </summary>
        [Reactive] public partial double MaxDistance { get; private set; }


        // Figure size shared across a scale group by ImageScaleLock; null = own extent.
        public double? SharedMaxDistance { get; private set; }

        [Reactive] public partial bool IsParametersOpen { get; set; }

        /// <summary>
        /// Empty when no result is set.
        /// </summary>
        public string TypeText => this.Results?.TypeData.ToString() ?? string.Empty;

        /// <summary>
        /// Entries shown next to the chart, one per level, rebuilt by ChangeTheme in the same order
        /// as the curve series.
        /// </summary>
        public ObservableCollection<LevelScaleEntry> LevelScale { get; } = [];

        /// <summary>
        /// Levels of the non-empty projections, in series order; they also drive the level
        /// colouring of the 3D meshes.
        /// </summary>
        [Reactive] public partial IReadOnlyList<double> Levels { get; internal set; }

        /// <summary>
        /// When set, colours come from a fixed 64-step gradient positioned by this range rather
        /// than one colour per level; changing it restyles through ChangeTheme.
        /// </summary>
        [Reactive] public partial (double Low, double High)? LevelRangeOverride { get; internal set; }

        /// <summary>
        /// Overrides the direction read from the levels themselves when a value is mapped onto the
        /// gradient.
        /// </summary>
        [Reactive] public partial bool? LevelDescendingOverride { get; internal set; }

        /// <summary>
        /// Outline of the outermost projected curve; another image can draw it over its own chart
        /// with SetOverlayContour.
        /// </summary>
        [Reactive] public partial IReadOnlyList<(double X, double Y)> OuterContour { get; internal set; }

        [Reactive] public partial bool ShowLevelScale { get; internal set; }

        /// <summary>
        /// Angular resolution used for sampling; it is halved when passed to
        /// ProcessSphericalFunction.
        /// </summary>
        [Reactive] public partial int AngularResolution { get; set; }

        /// <summary>
        /// True when the result carries an ArgumentLabel, which enables the argument input.
        /// </summary>
        [Reactive] public partial bool HasArgument { get; private set; }

        [Reactive] public partial string ArgumentLabel { get; private set; }

        [Reactive] public partial double ArgumentValue { get; set; }

        /// <summary>
        /// Set while AfterSetResult loads the argument from the result, so the ArgumentValue
        /// pipeline does not treat that load as a user edit.
        /// </summary>
        private bool _argumentFromResults = false;

        [Reactive] public partial int IntensityResolution { get; set; }

        [Reactive] public partial double H { get; set; }
        [Reactive] public partial double K { get; set; }
        [Reactive] public partial double L { get; set; }
        /// <summary>
        /// Side of the projection: true for positive, false for negative, null for both. It is
        /// derived from SelectedSide and snapshotted by each projection request.
        /// </summary>
        [Reactive] private partial bool? positiveSide { get; set; }

        /// <summary>
        /// SelectedSide as it was before 3D mode forced "Both"; null when nothing is saved.
        /// </summary>
        private object? sideBefore3D;
        /// <summary>
        /// Count of projections that actually started building; it is incremented with Interlocked
        /// from the async path and read with Volatile.
        /// </summary>
        private int _projectionBuilds;

        public string[] Side { get => new[] { "Positive", "Negative", "Both" }; }
        [Reactive] public partial object SelectedSide { get; set; }
        /// <summary>
        /// Only the first call saves the side, so repeated entries into 3D mode keep the user's
        /// original choice. Example: Negative is saved, the selection becomes Both, and
        /// RestoreSideBefore3D later puts Negative back.
        /// </summary>
        internal void EnterBothSide()
        {
            if (sideBefore3D != null) return;
            sideBefore3D = SelectedSide ?? Side[0];
            SelectedSide = Side[2];   // programmatic level-map change; the projection chain follows
        }
        /// <summary>
        /// Clears the saved value before assigning, so the side handler that runs on the assignment
        /// finds nothing saved.
        /// </summary>
        internal void RestoreSideBefore3D()
        {
            var before = sideBefore3D;
            if (before == null) return;
            sideBefore3D = null;
            SelectedSide = before;
        }
        internal int ProjectionBuilds => System.Threading.Volatile.Read(ref _projectionBuilds);

        // Projected matches SelectedSide: "Positive" = true, "Negative" = false, "Both" = null.
        private bool? LastProjectionSide { set => lastProjectionSide = value; }

        /// <summary>
        /// Labels that the SelectedPlane handler maps to H K L triples and that SelectAPlane maps
        /// back; the order matters because both compare by index.
        /// </summary>
        public string[] Planes { get => ["(1 0 0)", "(0 1 0)", "(0 0 1)", "(1 1 0)", "(1 0 1)", "(0 1 1)", "(1 1 1)"]; }
        [Reactive] public partial object SelectedPlane { get; set; }

        /// <summary>
        /// Angular resolutions offered in the list; picking one sets AngularResolution directly and
        /// rebuilds at once.
        /// </summary>
        public string[] ResolutionList { get => ["90", "180", "360", "720", "1440"]; }
        [Reactive] public partial object SelectedResolution { get; set; }

        // Suggested intensity resolutions (voxels per side of the selection cube).
        // Every value is odd, so the centre of the cube falls on an exact voxel centre;
        // other values are clamped to [IntensityResolutionMin, IntensityResolutionMax].
        public string[] IntensityResolutionList { get => ["5", "9", "11", "21", "31", "51", "71", "91", "131", "171"]; }
        public int IntensityResolutionMin => 3;
        public int IntensityResolutionMax => 199;
        /// <summary>
        /// Holds a list string; a value typed into IntensityResolution selects the matching entry
        /// only when one exists.
        /// </summary>
        [Reactive] public partial object SelectedIntensityResolution { get; set; }

        /// <summary>
        /// Driven by ChangeIsProcessingData: each projection request raises it to true on start,
        /// and only the latest request lowers it to false.
        /// </summary>
        public bool IsProcessingData => isProcessingData.Value;

        private Subject<bool> ChangeIsProcessingData = new();
        private ObservableAsPropertyHelper<bool> isProcessingData;

        /// <summary>
        /// Set while a list selection writes AngularResolution, so the throttled AngularResolution
        /// pipeline skips that write and the rebuild happens only once.
        /// </summary>
        private bool _angularResolutionFromList = false;
        private bool _intensityResolutionFromList = false;
        /// <summary>
        /// Set while a clamped value is written back, so that write does not re-enter the throttled
        /// pipeline.
        /// </summary>
        private bool _isUpdatingIntensityResolution = false;
        /// <summary>
        /// Tells ChartAxesUpdate to recompute the axis limits; it is cleared once limits are
        /// applied and stays set while there is no positive extent to apply.
        /// </summary>
        private bool needProcessAxisSize;

        /// <summary>
        /// Returns a fresh array on each read; ProcessProjectionCurveAsync copies it again so each
        /// request holds its own triple.
        /// </summary>
        private double[] planeProjection => [H, K, L];

        /// <summary>
        /// Path of the active work folder joined with the work title, or null when no work folder
        /// is active; CanExecuteSaveToFile and ExportFilePath depend on it.
        /// </summary>
        private string? _filePathToSaveChart
        {
            get
            {
                return AppState?.FolderWorkActive != null
                ? Path.Combine(AppState.FolderWorkActive, AppState.WorkActiveTitle ?? "")
                : null;
            }
        }

        [Reactive] public partial ImageHost Host { get; private set; }
        [Reactive] public partial bool IsOnPage { get; private set; }
        [Reactive] public partial bool IsInFocusA { get; private set; }
        [Reactive] public partial bool IsInFocusB { get; private set; }
        [Reactive] public partial bool IsInWindow { get; private set; }
        [Reactive] public partial ImageStageContext StageContext { get; private set; }
        [Reactive] public partial string DisplayTitle { get; private set; }
        public ReactiveCommand<Unit, Unit> FocusCommand { get; }
        public ReactiveCommand<Unit, Unit> DetachCommand { get; }
        public ReactiveCommand<Unit, Unit> BringBackCommand { get; }

        /// <summary>
        /// Side of the last projection that started building, written through LastProjectionSide.
        /// </summary>
        private bool? lastProjectionSide;

        /// <summary>
        /// The four flags are set before Host, so anything reacting to Host sees them already
        /// consistent; setting the same host again changes nothing.
        /// </summary>
        internal void SetHost(ImageHost host)
        {
            if (Host == host) return;
            IsOnPage = host == ImageHost.Page;
            IsInFocusA = host == ImageHost.FocusA;
            IsInFocusB = host == ImageHost.FocusB;
            IsInWindow = host == ImageHost.Window;
            Host = host;
        }

        /// <summary>
        /// Example: phase label "Phase A" and label "Sample" give "Phase A: Sample"; without a
        /// stage context the title is the label alone, or empty.
        /// </summary>
        internal void SetStageContext(ImageStageContext stageContext)
        {
            StageContext = stageContext;
            DisplayTitle = stageContext is { } s ? s.PhaseLabel + ": " + Label : Label ?? string.Empty;
        }

        /// <summary>
        /// Starts on the plane triple (1 0 0), the positive side, 360 angular steps and an
        /// intensity resolution of 31.
        /// </summary>
        protected override void SetInitialValues()
        {
            this.H = 1.0;
            this.K = 0.0;
            this.L = 0.0;
            this.positiveSide = true;
            this.SelectedSide = Side[0];
            this.SelectedPlane = Planes[1];
            this.SelectedResolution = ResolutionList[2];
            this.SelectedIntensityResolution = IntensityResolutionList[4];
        }

        /// <summary>
        /// Every pipeline skips its initial value, so only later changes trigger work; each handler
        /// runs on the main thread because it touches UI-bound collections.
        /// </summary>
        protected override void ReactiveCreate()
        {
            // Guard shared by the H K L and SelectedPlane pipelines, so that updating the plane
            // label does not write H K L back.
            bool hklChanging = false;

            // Changes to H, K or L are bundled: the last triple is used after 250 ms without a
            // change, and a triple equal to the previous one is ignored.
            this.WhenAnyValue(x => x.H, x => x.K, x => x.L)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250), System.Reactive.Concurrency.TaskPoolScheduler.Default)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                hklChanging = true;
                SelectAPlane();
                hklChanging = false;
                // The plane label is synced even without a result, but a projection needs one.
                if (this.Results != null)
                    ProcessProjectionCurve();
            });

            this.WhenAnyValue(x => x.SelectedSide)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (SelectedSide is string selectedSide)
                    {
                        // Compared against the Side entries: "Positive" gives true, "Negative"
                        // gives false, and anything else, including "Both", gives null.
                        if (selectedSide == this.Side[0])
                            this.positiveSide = true;
                        else if (selectedSide == this.Side[1])
                            this.positiveSide = false;
                        else
                            this.positiveSide = null;
                        ProcessProjectionCurve();
                    }

                });

            // Writes made by SelectAPlane are filtered out by hklChanging. A user's pick sets H K
            // L, and the H K L pipeline then rebuilds the projection.
            this.WhenAnyValue(x => x.SelectedPlane)
                .Skip(1)
                .Where(_ => !hklChanging)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (this.SelectedPlane is string selectedString)
                    {
                        if (selectedString == Planes[0])
                        {
                            this.H = 1.0;
                            this.K = 0.0;
                            this.L = 0.0;
                            return;
                        }

                        if (selectedString == Planes[1])
                        {
                            this.H = 0.0;
                            this.K = 1.0;
                            this.L = 0.0;
                            return;
                        }

                        if (selectedString == Planes[2])
                        {
                            this.H = 0.0;
                            this.K = 0.0;
                            this.L = 1.0;
                            return;
                        }

                        if (selectedString == Planes[3])
                        {
                            this.H = 1.0;
                            this.K = 1.0;
                            this.L = 0.0;
                            return;
                        }

                        if (selectedString == Planes[4])
                        {
                            this.H = 1.0;
                            this.K = 0.0;
                            this.L = 1.0;
                            return;
                        }

                        if (selectedString == Planes[5])
                        {
                            this.H = 0.0;
                            this.K = 1.0;
                            this.L = 1.0;
                            return;
                        }

                        if (selectedString == Planes[6])
                        {
                            this.H = 1.0;
                            this.K = 1.0;
                            this.L = 1.0;
                            return;
                        }
                    }
                });

            this.WhenAnyValue(x => x.SelectedResolution)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // Non-string or unparsable selections are ignored, and so is a value equal to
                    // the current resolution.
                    if (SelectedResolution is string resolutionText && int.TryParse(resolutionText, out var angularResolution))
                    {
                        if (AngularResolution == angularResolution)
                            return;
                        _angularResolutionFromList = true;
                        AngularResolution = angularResolution;
                        _angularResolutionFromList = false;
                        // The cached spherical data was sampled at the old resolution, so it is
                        // discarded before rebuilding.
                        this.Results?.ClearDataSpherical();
                        ProcessProjectionCurve();
                    }
                });


            // Follows the same pattern as the angular list, except that the spherical data is
            // kept.
            this.WhenAnyValue(x => x.SelectedIntensityResolution)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (SelectedIntensityResolution is string resolutionText && int.TryParse(resolutionText, out var intensityResolution))
                    {
                        if (IntensityResolution == intensityResolution)
                            return;
                        _intensityResolutionFromList = true;
                        IntensityResolution = intensityResolution;
                        _intensityResolutionFromList = false;
                        ProcessProjectionCurve();
                    }
                });

            // Hops to the main thread before IsProcessingData changes, because the subject is fed
            // from async code.
            ChangeIsProcessingData
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, x => x.IsProcessingData, out isProcessingData);

            // Only user edits count: loads from the result are skipped, and all changes are
            // skipped when the result has no argument. The pipeline waits three seconds without a
            // change before the argument is applied and the data rebuilt.
            this.WhenAnyValue(x => x.ArgumentValue)
                .Skip(1)
                .Where(x => !_argumentFromResults && HasArgument)
                .Throttle(TimeSpan.FromMilliseconds(3000), System.Reactive.Concurrency.TaskPoolScheduler.Default)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    if (this.Results?.ArgumentLabel == null)
                        return;
                    // The new argument is written into the result itself, which makes its cached
                    // spherical data stale, so that data is cleared.
                    this.Results.Argument = x;
                    this.Results.ClearDataSpherical();
                    ProcessProjectionCurve();

                    // The 3D meshes were built for the previous argument; rebuild them.
                    Invalidate3D(false);
                });

            // Manual edits of the angular resolution wait three seconds, then the matching list
            // entry, if any, is selected. For example, 720 selects "720" and the list handler
            // returns because the value is already equal, while 500 leaves the selection
            // unchanged.
            this.WhenAnyValue(x => x.AngularResolution)
                .Skip(1)
                .Where(_ => !_angularResolutionFromList)
                .Throttle(TimeSpan.FromMilliseconds(3000), System.Reactive.Concurrency.TaskPoolScheduler.Default)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    var resolution = x.ToString();
                    var match = ResolutionList.FirstOrDefault(r => r == resolution);
                    if (match != null && !Equals(SelectedResolution, match))
                        SelectedResolution = match;

                    if (this.Results == null)
                        return;
                    this.Results.ClearDataSpherical();
                    ProcessProjectionCurve();
                });

            // Typed values wait three seconds and are then clamped to 3..199. For example, 250 is
            // written back as 199 under _isUpdatingIntensityResolution, and 51 selects the list
            // entry "51".
            this.WhenAnyValue(x => x.IntensityResolution)
                .Skip(1)
                .Where(_ => !_isUpdatingIntensityResolution && !_intensityResolutionFromList)
                .Throttle(TimeSpan.FromMilliseconds(3000), System.Reactive.Concurrency.TaskPoolScheduler.Default)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(x =>
                {
                    var clamped = System.Math.Clamp(x, IntensityResolutionMin, IntensityResolutionMax);
                    if (x != clamped)
                    {
                        _isUpdatingIntensityResolution = true;
                        IntensityResolution = clamped;
                        _isUpdatingIntensityResolution = false;
                    }

                    var resolution = x.ToString();
                    var match = IntensityResolutionList.FirstOrDefault(r => r == resolution);
                    if (match != null && !Equals(SelectedIntensityResolution, match))
                        SelectedIntensityResolution = match;

                    // Projection requests also clamp the value themselves.
                    if (this.Results == null)
                        return;
                    ProcessProjectionCurve();
                });

            // Changing the range or direction override only recolours; no projection is rebuilt.
            this.WhenAnyValue(x => x.LevelRangeOverride, x => x.LevelDescendingOverride)
                .Skip(1)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => ChangeTheme());

            // The 3D pipelines are registered last, after the 2D ones.
            Reactive3DCreate();
        }

        /// <summary>
        /// Builds the projection the first time the view shows a result that has no spherical data,
        /// and restyles if the theme changed while the view was hidden.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();
            if (this.Results != null && this.Results.DataSpherical == null)
                ProcessProjectionCurve();
            if (AppState != null && AppState.IsDarkTheme != isDarkTheme)
            {
                isDarkTheme = AppState.IsDarkTheme;
                ChangeTheme();
            }
        }

        internal override void ChangeTheme(bool isDark)
        {
            isDarkTheme = isDark;
            ChangeTheme();
        }

        /// <summary>
        /// Both axes are wired to this class's handler; removing before adding keeps a single
        /// subscription when a result is set again.
        /// </summary>
        protected override void AfterSetResult()
        {
            this.Axes[0][0].Position = AxisPosition.Start;
            this.Axes[0][0].Name = "";
            this.Axes[0][0].PropertyChanged -= Results3DImageViewModel_PropertyChanged;
            this.Axes[0][0].PropertyChanged += Results3DImageViewModel_PropertyChanged;

            this.Axes[1][0].Position = AxisPosition.Start;
            this.Axes[1][0].Name = "";
            this.Axes[1][0].PropertyChanged -= Results3DImageViewModel_PropertyChanged;
            this.Axes[1][0].PropertyChanged += Results3DImageViewModel_PropertyChanged;

            _argumentFromResults = true;
            HasArgument = this.Results?.ArgumentLabel != null;
            ArgumentLabel = this.Results?.ArgumentLabel ?? string.Empty;
            // An argument that cannot be converted is shown as 0.
            ArgumentValue = Results3DData.TryArgumentToDouble(this.Results?.Argument, out var value) ? value : 0;
            _argumentFromResults = false;

            MaxDistance = this.Results?.MaxDistance ?? 0;
            // The extent changed, so the axis limits must be recomputed.
            needProcessAxisSize = true;

            ChartAxesUpdate();

            SetQuantity();
            // Passing true means a new result: camera framing is reset and the basis plane is
            // taken from the result.
            Invalidate3D(true);
        }

        /// <summary>
        /// Called with the scale group's common extent, or with null to use the image's own extent;
        /// both the axes and the 3D frame radius follow it.
        /// </summary>
        internal void SetSharedMaxDistance(double? value)
        {
            if (SharedMaxDistance == value) return;
            SharedMaxDistance = value;
            needProcessAxisSize = true;
            ChartAxesUpdate();
            UpdateFrameRadius();
        }

        /// <summary>
        /// Detaches the axis handlers before the base class closes.
        /// </summary>
        public override void IsClosing()
        {
            this.Axes[0][0].PropertyChanged -= Results3DImageViewModel_PropertyChanged;
            this.Axes[1][0].PropertyChanged -= Results3DImageViewModel_PropertyChanged;
            base.IsClosing();
        }

        protected override void ClearResults()
        {
            // ClearResults may be called off the UI thread; UI collections may
            // be changed only on the UI thread.
            if (!uiThreadServices.IsOnUIThread)
            {
                uiThreadServices.RunOnUIThreadAsync(ClearResults);
                return;
            }

            // Besides the series, this drops the level entries, the curve points, the overlay and
            // the outline, so an overlay taken from another image does not outlive the result.
            Series.Clear();
            LevelScale.Clear();
            LineLevel = null;
            overlaySeries = null;
            OuterContour = [];
        }

        /// <summary>
        /// Uses exact comparisons, so only the seven listed triples select a label. For example, (0
        /// 1 1) selects "(0 1 1)", while (2 0 0) or (1 0.5 0) clears the selection.
        /// </summary>
        private void SelectAPlane()
        {
            if (H == 1.0 && K == 0.0 && L == 0.0)
            {
                SelectedPlane = Planes[0];
                return;
            }

            if (H == 0.0 && K == 1.0 && L == 0.0)
            {
                SelectedPlane = Planes[1];
                return;
            }

            if (H == 0.0 && K == 0.0 && L == 1.0)
            {
                SelectedPlane = Planes[2];
                return;
            }

            if (H == 1.0 && K == 1.0 && L == 0.0)
            {
                SelectedPlane = Planes[3];
                return;
            }

            if (H == 1.0 && K == 0.0 && L == 1.0)
            {
                SelectedPlane = Planes[4];
                return;
            }

            if (H == 0.0 && K == 1.0 && L == 1.0)
            {
                SelectedPlane = Planes[5];
                return;
            }

            if (H == 1.0 && K == 1.0 && L == 1.0)
            {
                SelectedPlane = Planes[6];
                return;
            }

            SelectedPlane = null;
        }

        /// <summary>
        /// Limit changes raised by the chart are counted: the first four are only counted, and the
        /// fifth resets the count and reruns ChartAxesUpdate. changingLimits is set meanwhile, so
        /// the limit changes that rerun causes are ignored. ChartAxesUpdate acts only while
        /// needProcessAxisSize is set.
        /// </summary>
        private void Results3DImageViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Axis.MaxLimit) || e.PropertyName == nameof(Axis.MinLimit))
            {
                if (changingLimits)
                    return;
                else if (changedLimits < 4)
                {
                    changedLimits++;
                    return;
                }
                else
                {
                    changedLimits = 0;
                    changingLimits = true;
                }

                ChartAxesUpdate();

                changingLimits = false;
            }
        }
        /// <summary>
        /// Number of limit changes seen since the last rerun.
        /// </summary>
        private int changedLimits = 0;
        private bool changingLimits = false;

        /// <summary>
        /// Centres both axes on 0 with the same span, 1.04 times the extent, using the shared
        /// extent when a scale group sets one. For example, an extent of 5 shows -2.6..2.6 on both
        /// axes, with a step of 0.52 before rounding.
        /// </summary>
        private void ChartAxesUpdate()
        {
            if (!needProcessAxisSize)
                return;

            var maximumDistance = SharedMaxDistance is { } shared ? shared : (this.Results?.MaxDistance ?? 0);
            // With no result or no positive extent yet, the flag stays set so that a later call
            // applies the limits.
            if (this.Results is null || maximumDistance <= 0)
            {
                needProcessAxisSize = true;
                return;
            }

            var axisX = this.Axes[0][0];
            var axisY = this.Axes[1][0];

            var minX = maximumDistance;
            var maxX = maximumDistance;

            var maxXY = NumbersMethods.Bigger(minX, maxX) * 1.04;
            var midX = 0;
            var rangeX = maxXY;
            var minLimitX = midX - rangeX / 2;
            var maxLimitX = midX + rangeX / 2;
            var midY = 0;
            var rangeY = maxXY;
            var minLimitY = midY - rangeY / 2;
            var maxLimitY = midY + rangeY / 2;

            // Ten steps across the span, rounded to as many decimals as the absolute value of the
            // order ScaleOrderNumber returns.
            var step = rangeX / 10;
            var order = NumbersMethods.ScaleOrderNumber(step);
            step = Math.Round(step, Math.Abs(order));

            axisX.SetLimits(minLimitX, maxLimitX, step, true, false);
            axisY.SetLimits(minLimitY, maxLimitY, step, true, false);

            if (needProcessAxisSize)
            {
                needProcessAxisSize = false;
            }

        }

        /// <summary>
        /// Last projection task started; EnsureProjectionAsync hands it out so callers can await
        /// the published result.
        /// </summary>
        internal Task? ProjectionTask { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Starts the first projection only when none has begun building and none is running;
        /// otherwise it returns the current task, which may already be complete.
        /// </summary>
        internal Task EnsureProjectionAsync()
        {
            if (this.Results != null && ProjectionBuilds == 0 && ProjectionTask.IsCompleted)
                ProcessProjectionCurve();
            return ProjectionTask;
        }

        // Serializes the asynchronous projection rebuilds; a request that is no longer
        // the latest one, or that belongs to another result, is dropped.
        private readonly SemaphoreSlim _projectionProcessingLock = new(initialCount: 1, maxCount: 1);
        /// <summary>
        /// Incremented for each request; only the request holding the latest id may publish.
        /// </summary>
        private int _projectionRequestId;

        /// <summary>
        /// Fire-and-forget entry used by the reactive handlers; storing the task before awaiting it
        /// lets EnsureProjectionAsync see the request at once.
        /// </summary>
        private async void ProcessProjectionCurve()
        {
            var task = ProcessProjectionCurveAsync();
            ProjectionTask = task;
            await task;
        }

        private async Task ProcessProjectionCurveAsync()
        {
            // The result is captured now, so a result replaced during the wait can be detected
            // with ReferenceEquals.
            Results3DData? pendingResult = this.Results;
            if (pendingResult is null)
            {
                ClearResults();
                return;
            }

            // Inputs are copied before waiting on the lock, so later edits issue a new request
            // instead of changing this one. The intensity resolution is clamped here too, so
            // out-of-range values never reach ProjectionInPlane.
            var requestId = Interlocked.Increment(ref _projectionRequestId);
            double[] currentPlaneProjection = planeProjection.ToArray();
            var currentPositiveSide = this.positiveSide;
            var currentIntensityResolution = Math.Clamp(IntensityResolution, IntensityResolutionMin, IntensityResolutionMax);
            var currentAngularResolution = AngularResolution;

            // The busy flag goes up before waiting, so the view shows work while requests queue.
            ChangeIsProcessingData.OnNext(true);
            await _projectionProcessingLock.WaitAsync();

            try
            {
                // An old request could also be awaiting the same SemaphoreSlim; compare the request
                // id and the results object.
                if (requestId != Volatile.Read(ref _projectionRequestId) || !ReferenceEquals(this.Results, pendingResult))
                    return;

                // Counted only after the staleness check, so ProjectionBuilds counts only builds
                // that actually started.
                Interlocked.Increment(ref _projectionBuilds);
                LastProjectionSide = currentPositiveSide;
                // Sampling and projecting run on the thread pool and write into the result object;
                // holding the lock keeps the 3D sampling, which takes the same lock, away from the
                // result meanwhile.
                var state = await Task.Run(() => BuildProjectionCurveState(
                    pendingResult,
                    currentPlaneProjection,
                    currentPositiveSide,
                    currentIntensityResolution,
                    currentAngularResolution));
                // Checked again after the long build, and once more on the UI thread below,
                // because a newer request or result may arrive at any await.
                if (requestId != Volatile.Read(ref _projectionRequestId) || !ReferenceEquals(this.Results, pendingResult))
                    return;

                await uiThreadServices.RunOnUIThreadAsync(() =>
                {
                    if (requestId != Volatile.Read(ref _projectionRequestId) || !ReferenceEquals(this.Results, pendingResult))
                        return;

                    this.Axes[0][0].Name = state.AxisXName;
                    this.Axes[1][0].Name = state.AxisYName;
                    LineLevel = state.LineLevel;
                    this.Description.Label.Text = state.DescriptionText;
                    DescriptionText = state.DescriptionText;
                    ProjectionXMin = state.ProjectionXMin;
                    ProjectionXMax = state.ProjectionXMax;
                    ProjectionYMin = state.ProjectionYMin;
                    ProjectionYMax = state.ProjectionYMax;
                    MaxDistance = pendingResult.MaxDistance;
                    needProcessAxisSize = true;

                    // The series are replaced wholesale, and the overlay outline is re-added last,
                    // so ChangeTheme's index-by-index recolouring lines up with the levels.
                    Series.Clear();
                    foreach (var line in state.Series)
                        Series.Add(line);
                    if (overlaySeries != null)
                        Series.Add(overlaySeries);
                    OuterContour = state.OuterContour;
                    // Passes the fresh levels, so the colours follow this projection and not the
                    // result's earlier state.
                    ChangeTheme(state.ProjectionLevels);
                    // A failed projection keeps the previous basis plane.
                    if (state.Projected)
                        _basisPlane = currentPlaneProjection;
                    // Turns the 3D camera only if the projection succeeded and H K L still equal
                    // the projected triple.
                    TurnToProjectedPlane(currentPlaneProjection, state.Projected);
                });
            }
            finally
            {
                // The lock is released first. A newer queued request keeps the busy flag raised,
                // so only the latest request lowers it.
                _projectionProcessingLock.Release();
                if (requestId == Volatile.Read(ref _projectionRequestId))
                    ChangeIsProcessingData.OnNext(false);
            }
        }

        /// <summary>
        /// Everything the UI needs from one projection, built off the UI thread and applied in one
        /// step. Projected is false for failures, which carry an explanatory message, empty
        /// collections and an empty extent.
        /// </summary>
        private sealed record ProjectionCurveState(
            string AxisXName,
            string AxisYName,
            string DescriptionText,
            double ProjectionXMin,
            double ProjectionXMax,
            double ProjectionYMin,
            double ProjectionYMax,
            ObservableCollection<ObservablePoint>[] LineLevel,
            List<ISeries> Series,
            List<double> ProjectionLevels,
            IReadOnlyList<(double X, double Y)> OuterContour,
            bool Projected = true);

        /// <summary>
        /// Runs on the thread pool and touches no UI state; all inputs arrive as arguments.
        /// </summary>
        private ProjectionCurveState BuildProjectionCurveState(
            Results3DData results,
            double[] currentPlaneProjection,
            bool? currentPositiveSide,
            int currentIntensityResolution,
            int currentAngularResolution)
        {
            // Missing spherical data is sampled first, at half the angular resolution; for
            // example, 360 gives 180.
            if (results.DataSpherical == null || results.DataSpherical.Length == 0)
                results.ProcessSphericalFunction(currentAngularResolution / 2, true);

            try
            {
                // Only ArgumentException and NotImplementedException become a message; other
                // exceptions propagate and fault the projection task.
                results.ProjectionInPlane(currentPlaneProjection, currentIntensityResolution, currentPositiveSide);
            }
            catch (Exception e) when (e is ArgumentException or NotImplementedException)
            {
                var message = e is NotImplementedException
                    ? "Projection is not supported for this crystal lattice yet."
                    : "Unable to compute projection: plane geometry is invalid (colinear or nearly colinear points).";
                // The minima are MaxValue and the maxima MinValue, which makes an empty extent.
                return new ProjectionCurveState(
                    "Not available",
                    "Not available",
                    message,
                    double.MaxValue,
                    double.MinValue,
                    double.MaxValue,
                    double.MinValue,
                    [],
                    [],
                    [],
                    [],
                    Projected: false);
            }

            // A projection that produced nothing is reported the same way, without an exception.
            if (results.Projections == null || results.Projections.Length == 0)
            {
                return new ProjectionCurveState(
                    "No projection",
                    "No projection",
                    "Unable to compute projection: no data available for the selected plane.",
                    double.MaxValue,
                    double.MinValue,
                    double.MaxValue,
                    double.MinValue,
                    [],
                    [],
                    [],
                    [],
                    Projected: false);
            }

            // Tolerance for treating a lattice component as zero; (int)|Log10(epslon)| = 12 is the
            // number of decimals used when rounding the components below.
            var epslon = 0.000000000001;

            // When exactly two components are within epslon, the axis is named after the remaining
            // one; for example, (0 1 0) gives "Lattice direction (b)". Otherwise the three rounded
            // components are printed, with G2 formatting on the X axis and G4 on the Y axis.
            var axisXName = results.AxisXLattice.PointToArray().Count(x => Math.Abs(x) < epslon) == 2
                ? results.AxisXLattice is { X: var ax } && Math.Abs(ax) > epslon ? "Lattice direction (a)"
                : results.AxisXLattice is { Y: var ay } && Math.Abs(ay) > epslon ? "Lattice direction (b)"
                : results.AxisXLattice is { Z: var az } && Math.Abs(az) > epslon ? "Lattice direction (c)"
                : string.Empty
                : $"Lattice direction ({Math.Round(results.AxisXLattice.X, (int)Math.Abs(Math.Log10(epslon))):G2} {Math.Round(results.AxisXLattice.Y, (int)Math.Abs(Math.Log10(epslon))):G2} {Math.Round(results.AxisXLattice.Z, (int)Math.Abs(Math.Log10(epslon))):G2})";

            var axisYName = results.AxisYLattice.PointToArray().Count(x => Math.Abs(x) < epslon) == 2
                ? results.AxisYLattice is { X: var bx } && Math.Abs(bx) > epslon ? "Lattice direction (a)"
                : results.AxisYLattice is { Y: var by } && Math.Abs(by) > epslon ? "Lattice direction (b)"
                : results.AxisYLattice is { Z: var bz } && Math.Abs(bz) > epslon ? "Lattice direction (c)"
                : string.Empty
                : $"Lattice direction ({Math.Round(results.AxisYLattice.X, (int)Math.Abs(Math.Log10(epslon))):G4} {Math.Round(results.AxisYLattice.Y, (int)Math.Abs(Math.Log10(epslon))):G4} {Math.Round(results.AxisYLattice.Z, (int)Math.Abs(Math.Log10(epslon))):G4})";

            // Curves with no points are left out, so series index i corresponds to projections[i]
            // and to projectionLevels[i].
            var lineLevel = new ObservableCollection<ObservablePoint>[results.Projections.Count(x => x.Points.Length > 0)];

            var projections = results.Projections
                .Where(x => x.Points.Length > 0)
                .ToArray();

            List<ISeries> series = new();
            List<double> projectionLevels = new();

            for (int i = 0; i < projections.Length; i++)
            {
                lineLevel[i] = new ObservableCollection<ObservablePoint>();
                for (int j = 0; j < projections[i].Points.Length; j++)
                {
                    // A NaN X becomes a null entry, which leaves a gap in the line instead of
                    // joining across it.
                    if (NumbersMethods.IsNotNaN(projections[i].Points[j].X))
                        lineLevel[i].Add(new ObservablePoint(projections[i].Points[j].X, projections[i].Points[j].Y));
                    else
                        lineLevel[i].Add(null);
                }

                projectionLevels.Add(projections[i].Level);

                // Plain lines with no fill, no point markers and no smoothing; ChangeTheme sets
                // the stroke later.
                series.Add(new LineSeries<ObservablePoint>
                {
                    Values = lineLevel[i],
                    Name = $"{projections[i].Level:G5}",
                    Fill = null,
                    GeometryFill = null,
                    GeometryStroke = null,
                    LineSmoothness = 0
                });
            }

            // Adds ". <label> = <value>" when the result has an argument that converts to a
            // number, for example ". T = 300".
            var lineArgument = results.ArgumentLabel != null && Results3DData.TryArgumentToDouble(results.Argument, out var lineArgumentValue)
                ? $". {results.ArgumentLabel} = {lineArgumentValue:G4}"
                : string.Empty;

            // Example: description "Density", the positive side and plane (1 0 0) give "Density.
            // Projection (positive) on lattice plane (1 0 0)".
            var descriptionText =
                $"{results.Description}{lineArgument}" +
                $". Projection{(currentPositiveSide is { } sign ? (sign ? " (positive)" : " (negative)") : string.Empty)}" +
                $" on lattice plane ({currentPlaneProjection[0]} {currentPlaneProjection[1]} {currentPlaneProjection[2]})";

            // Extents are taken over all points whose coordinate is not NaN. Empty curves and NaN
            // points contribute MaxValue to minima and MinValue to maxima, so they never win.
            var projectionXMin = results.Projections.Length != 0
                ? results.Projections.Min(proj => proj.Points.Length == 0 ? double.MaxValue : proj.Points.Min(p => NumbersMethods.IsNotNaN(p.X) ? p.X : double.MaxValue))
                : double.MaxValue;
            var projectionXMax = results.Projections.Length != 0
                ? results.Projections.Max(proj => proj.Points.Length == 0 ? double.MinValue : proj.Points.Max(p => NumbersMethods.IsNotNaN(p.X) ? p.X : double.MinValue))
                : double.MinValue;
            var projectionYMin = results.Projections.Length != 0
                ? results.Projections.Min(proj => proj.Points.Length == 0 ? double.MaxValue : proj.Points.Min(p => NumbersMethods.IsNotNaN(p.Y) ? p.Y : double.MaxValue))
                : double.MaxValue;
            var projectionYMax = results.Projections.Length != 0
                ? results.Projections.Max(proj => proj.Points.Length == 0 ? double.MinValue : proj.Points.Max(p => NumbersMethods.IsNotNaN(p.Y) ? p.Y : double.MinValue))
                : double.MinValue;

            // The outline is taken from the non-empty curves only.
            return new ProjectionCurveState(
                axisXName,
                axisYName,
                descriptionText,
                projectionXMin,
                projectionXMax,
                projectionYMin,
                projectionYMax,
                lineLevel,
                series,
                projectionLevels,
                OuterContourOf(projections.Select(p => p.Points.Select(q => (q.X, q.Y))))
            );
        }

        // The curve with the largest maximal radius is the outermost one; a deeper
        // level is always contained within a shallower one.
        internal static IReadOnlyList<(double X, double Y)> OuterContourOf(IEnumerable<IEnumerable<(double X, double Y)>> curves)
        {
            (double X, double Y)[] best = [];
            // A curve with no point where both coordinates are numbers keeps the radius MinValue
            // and is never chosen. On equal radius the first curve is kept, and no curves give an
            // empty list. Example: a curve reaching (3, 4) has radius 5 and beats one whose
            // largest radius is 4.
            var bestRadius = double.MinValue;
            foreach (var curve in curves)
            {
                var points = curve.ToArray();
                var radius = double.MinValue;
                foreach (var (x, y) in points)
                    if (NumbersMethods.IsNotNaN(x) && NumbersMethods.IsNotNaN(y))
                        radius = Math.Max(radius, Math.Sqrt(x * x + y * y));
                if (radius > bestRadius)
                {
                    bestRadius = radius;
                    best = points;
                }
            }
            return best;
        }
        /// <summary>
        /// Reads the theme from the application state and restyles.
        /// </summary>
        protected override async Task ThemeChanged()
        {
            isDarkTheme = AppState.IsDarkTheme;
            ChangeTheme();
        }

        /// <summary>
        /// Incremented on every recolouring; an in-flight 3D build compares it to learn whether its
        /// colours are stale.
        /// </summary>
        private int _colorVersion;

        /// <summary>
        /// May be called from any thread, since it reposts itself to the UI thread. The steps run
        /// in order: axis limits, frame, axis and label paints, level list, series strokes, level
        /// scale, then 3D colours.
        /// </summary>
        protected void ChangeTheme(IReadOnlyList<double>? projectionLevels = null)
        {
            if (!uiThreadServices.IsOnUIThread)
            {
                uiThreadServices.RunOnUIThreadAsync(() => ChangeTheme(projectionLevels));
                return;
            }

            if (Series.Count == 0)
            {
                // No chart series to restyle, but the 3D meshes still carry the old colours.
                Recolor3D();
                return;
            }

            ChartAxesUpdate();

            this.DrawMarginFrame.Stroke = new SolidColorPaint() { Color = isDarkTheme ? SKColors.White : SKColors.Black };

            foreach (var axisX in this.Axes)
            {
                foreach (var x in axisX)
                {
                    if (x is { })
                    {
                        x.NamePaint = new SolidColorPaint() { Color = isDarkTheme ? SKColors.White : SKColors.Black };
                        x.LabelsPaint = new SolidColorPaint() { Color = isDarkTheme ? SKColors.White : SKColors.Black };
                        x.SeparatorsPaint = new SolidColorPaint() { Color = isDarkTheme ? new SKColor(100, 100, 100) : new SKColor(210, 210, 210) };
                    }
                }
            }

            this.Description.Label.Paint = new SolidColorPaint() { Color = isDarkTheme ? SKColors.White : SKColors.Black };

            // Levels come from the given list, else from the result's non-empty projections, else
            // an empty list.
            var levels = (projectionLevels?.ToList()
                          ?? Results?.Projections?
                              .Where(x => x.Points.Length > 0)
                              .Select(x => x.Level).ToList())
                         ?? new List<double>();
            Levels = levels;

            // entries holds either one entry per level or none, so the loop below never indexes
            // past levels.
            var entries = BuildLevelScale(levels);

            // Recolour the curve series to match the level scale, index by index;
            // negative levels are drawn dashed.
            for (int i = 0; i < this.Series.Count && i < entries.Count; i++)
            {
                // The overlay and any non-line series keep their own look.
                if (this.Series[i] is not LineSeries<ObservablePoint> line || line == overlaySeries)
                    continue;
                var color = SKColor.Parse(entries[i].ColorHex);
                // Keeps an existing stroke thickness, with 2 as the default.
                var thickness = line.Stroke?.StrokeThickness ?? 2f;
                line.Stroke = new SolidColorPaint(color)
                {
                    StrokeThickness = thickness,
                    PathEffect = levels[i] >= 0 ? null : new DashEffect([3, 3], 0)
                };
            }

            // Replaced rather than updated, so the scale always matches the recoloured series.
            LevelScale.Clear();
            foreach (var entry in entries)
                LevelScale.Add(entry);

            // Runs on every path, so the 3D colours follow the theme and the level scale.
            Recolor3D();
        }

        /// <summary>
        /// Without an override, each level gets its own step of a gradient that has as many steps
        /// as there are levels. With LevelRangeOverride, the gradient has 64 steps, and each
        /// level's step comes from LevelScaleMath.IndexFor within the range, clamped to the last
        /// step. An empty level list or a missing colour service yields no entries.
        /// </summary>
        internal IReadOnlyList<LevelScaleEntry> BuildLevelScale(IReadOnlyList<double> levels)
        {
            if (levels.Count == 0 || colorServices is null)
                return [];

            var range = LevelRangeOverride;
            var gradientMax = 64;
            var gradient = Gradient(range is null ? levels.Count : gradientMax);
            if (gradient is null || gradient.Count == 0)
                return [];

            // The direction comes from the override, else from the levels themselves; an
            // undetermined order counts as ascending.
            var descending = LevelDescendingOverride ?? LevelScaleMath.IsDescending(levels) == true;

            var entries = new List<LevelScaleEntry>(levels.Count);
            for (int i = 0; i < levels.Count; i++)
            {
                var gradientIndex = range is { } r ? LevelScaleMath.IndexFor(levels[i], r.Low, r.High, gradientMax, descending) : i;
                var color = gradient[Math.Min(gradientIndex, gradient.Count - 1)];
                // Each entry has a label with five significant digits in the invariant culture, a
                // colour as "#RRGGBB" in upper-case hex, and a flag set for negative levels.
                entries.Add(new LevelScaleEntry(
                    levels[i].ToString("G5", CultureInfo.InvariantCulture),
                    $"#{color.r:X2}{color.g:X2}{color.b:X2}",
                    levels[i] < 0));
            }
            return entries;
        }

        /// <summary>
        /// Colours come from stopColorGradient and are then desaturated and darkened: by -0.10 and
        /// -0.10 in the dark theme, and by -0.05 and -0.16 in the light theme.
        /// </summary>
        private IList<(Byte r, Byte g, Byte b)>? Gradient(Int32 count)
        {
            return colorServices.GenerateGradient(stopColorGradient, count, 0)
                .Select(x => colorServices.RGBSaturationChange(x.r, x.g, x.b, this.isDarkTheme ? -0.1 : -0.05))
                .Select(x => colorServices.RGBLightnessChange(x.r, x.g, x.b, this.isDarkTheme ? -0.1 : -0.16))
                .ToList();
        }
        /// <summary>
        /// Set by ViewAppeared, ChangeTheme(bool) and ThemeChanged; read whenever paints or
        /// gradients are made.
        /// </summary>
        private bool isDarkTheme = false;
        private (byte r, byte g, byte b)[] stopColorGradient = [];

        private IColorServices colorServices;

        /// <summary>
        /// The outline drawn from another image; it is excluded from exports and from level
        /// recolouring.
        /// </summary>
        private LineSeries<ObservablePoint>? overlaySeries;

        // Draws another image's outline over this chart as a dashed grey curve.
        // A null/empty contour removes the overlay.
        internal void SetOverlayContour(IReadOnlyList<(double X, double Y)>? contour, string sourceLabel)
        {
            // Any previous overlay is removed first, so at most one is drawn.
            if (overlaySeries != null)
            {
                Series.Remove(overlaySeries);
                overlaySeries = null;
            }
            if (contour == null || contour.Count == 0)
                return;
            // NaN points become null entries, leaving gaps as in the level curves.
            ObservableCollection<ObservablePoint> points = new();
            foreach (var (x, y) in contour)
            {
                if (NumbersMethods.IsNotNaN(x) && NumbersMethods.IsNotNaN(y))
                    points.Add(new ObservablePoint(x, y));
                else
                    points.Add(null);
            }
            this.overlaySeries = new LineSeries<ObservablePoint>
            {
                Values = points,
                Name = "Outline of " + sourceLabel,
                Fill = null,
                GeometryFill = null,
                GeometryStroke = null,
                LineSmoothness = 0,
                Stroke = new SolidColorPaint(new SKColor(140, 140, 140)) { StrokeThickness = 2, PathEffect = new DashEffect([6, 4], 0) },
            };
            // Added last, after the level curves.
            Series.Add(overlaySeries);
        }

        // The chart's series without the overlay outline.
        private List<ISeries> ExportedSeries() =>
            Series.Where(s => s != overlaySeries).ToList();

        // Snapshot of the chart for export; curves keep their own colours, black being
        // the default for series without one.
        internal ResultsChartSnapshot ExportSnapshot()
        {
            // Limits are read as currently shown; a missing limit triggers the fallback below.
            var axisX = Axes[0][0];
            var axisY = Axes[1][0];
            List<ResultsChartSnapshotCurve> curves = new();
            foreach (var serie in ExportedSeries())
            {
                // Series that FromSeries cannot convert are skipped.
                var curve = ResultsChartSnapshotCurve.FromSeries(serie, SKColors.Black);
                if (curve != null)
                    curves.Add(curve);
            }

            // The axis limits the view is showing, as set by ChartAxesUpdate.
            var minX = axisX.MinLimit;
            var maxX = axisX.MaxLimit;
            var minY = axisY.MinLimit;
            var maxY = axisY.MaxLimit;

            var maximumDistance = SharedMaxDistance is { } shared ? shared : (Results?.MaxDistance ?? 0);
            // The fallback half-extent is 0.52 times the extent; for example, 10 gives -5.2..5.2
            // on both axes. With no positive extent the limits stay null.
            if ((minX is null || maxX is null || minY is null || maxY is null) && maximumDistance > 0)
            {
                // Fallback when the axes have no limits yet: the same extent ChartAxesUpdate uses.
                var half = NumbersMethods.Bigger(maximumDistance, maximumDistance) * 1.04 / 2;
                minX = -half; maxX = half; minY = -half; maxY = half;
            }

            return new ResultsChartSnapshot(
                Description.Label.Text ?? string.Empty,
                string.Empty,
                axisX.Name ?? string.Empty,
                axisY.Name ?? string.Empty,
                minX, maxX, minY, maxY,
                curves, Array.Empty<ResultsChartSnapshotMark>());
        }
        /// <summary>
        /// param doubles as the file extension and the format: "txt" writes text data, "png" writes
        /// a PNG image, and any other value writes SVG.
        /// </summary>
        public void ExecuteSaveToFile(Object param)
        {
            if (param == null)
                return;

            // Without a work folder the save stops silently.
            var path = ExportFilePath(param.ToString()!);
            if (string.IsNullOrWhiteSpace(path))
                return;

            var format = param as string;

            if (format != null && format == "txt")
            {
                // Writes the data and the points separately; either path may be null.
                var (pathData, pathPoints) = _chartBusiness.SaveToTextCartesianChart(ExportedSeries(), null, path, null);

                // Example: two paths give "'a' and 'b'", and the message then uses the plural
                // "files".
                var folders = pathData != null
                    ? pathPoints != null ? $"'{pathData}' and '{pathPoints}'" : $"'{pathData}'"
                    : $"'{pathPoints}'";

                if (!string.IsNullOrWhiteSpace(folders))
                    AddNotification(GOSMessageType.Information, $"The chart data was saved in {folders} file{(folders.Contains(" and ") ? "s" : string.Empty)}.", true);
                else
                    AddNotification(GOSMessageType.Information, $"The chart data was not saved.", false);
            }
            else
            {
                // Renders a 1600 by 1600 image with the legend hidden, using the current axis
                // names and limits and the application theme.
                _chartBusiness.SaveToImageCartesianChart(ExportedSeries(), null, AppState.IsDarkTheme, Description.Label.Text,
                    this.Axes[0][0].Name, this.Axes[1][0].Name, path, format != null && format == "png" ? FormatImage.PNG : FormatImage.SVG, LegendPosition.Hidden, 1600, 1600,
                    this.Axes[0][0].MinLimit, this.Axes[0][0].MaxLimit, this.Axes[1][0].MinLimit, this.Axes[1][0].MaxLimit);
                AddNotification(GOSMessageType.Information, $"The chart image was saved in '{path}'.", true);
            }
        }

        /// <summary>
        /// Saving is enabled only while a work folder is active; param is not examined.
        /// </summary>
        public bool CanExecuteSaveToFile(Object param)
        {
            return this._filePathToSaveChart.IsNotNullOrWhiteSpace();
        }

        #region 3D mode

        /// <summary>
        /// Toggling starts or drops the 3D view through the pipeline in Reactive3DCreate;
        /// IsLevelMapMode is its negation.
        /// </summary>
        [Reactive] public partial bool Is3DMode { get; set; }

        public bool IsLevelMapMode
        {
            get => !Is3DMode;
            set => Is3DMode = !value;
        }

        /// <summary>
        /// The fine mesh once built, else the coarse one; null when no mesh exists.
        /// </summary>
        [Reactive] public partial Scene? Scene3D { get; private set; }

        // The 90° mesh, shown until the 360° one is ready; the same scene as Scene3D
        // when there is only one mesh.
        [Reactive] public partial Scene? Scene3DLow { get; private set; }
        public ReactiveCommand<Unit, Unit> LookAlongPlaneCommand { get; private set; }

        /// <summary>
        /// Both commands are enabled only in 3D mode.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Save3DPngCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> Copy3DImageCommand { get; private set; }

        // Renders the 3D view to PNG bytes at the given size; set by the view.
        public Func<int, byte[]?>? RenderPng { get; set; }
        // Puts a PNG on the system clipboard.
        public Func<byte[], Task>? CopyPngToClipboard { get; set; }

        // Animates the shown camera to a new state; set by the view.
        public Action<CameraState>? AnimateCameraTo { get; set; }

        // Sampling and meshing are CPU-heavy, so both run on the thread pool and only
        // invalidation/publication hops to the UI thread.
        internal Func<Results3DData, object?, int, PointSpherical[][]>? SampleGrid => _sampleGrid;
        /// <summary>
        /// Read-only views of the delegates below, which sample, write and measure.
        /// </summary>
        internal Func<string, byte[], Task>? WriteImageFile => _writeImageFile;
        internal Func<Results3DData, object?, double>? MeasureAxesExtent => _measureAxesExtent;

        /// <summary>
        /// Samples the function at the given argument on a spherical grid of resolution n.
        /// </summary>
        private Func<Results3DData, object?, int, PointSpherical[][]> _sampleGrid =
            (results, argument, n) => Results3DData.ProcessSphericalFunction(n, results.GetSphericalFunctionWithArgument(), argument, true);
        private Func<string, byte[], Task> _writeImageFile =
            (path, bytes) => File.WriteAllBytesAsync(path, bytes);
        private Func<Results3DData, object?, double> _measureAxesExtent =
            (results, argument) => Results3DScale.MaxAbsCoordinate(results, argument, true);

        /// <summary>
        /// Set by SetCell; used for plane normals and for the screen basis of projected planes.
        /// </summary>
        private CrystalFrame _crystalFrame;
        /// <summary>
        /// Serialises whole 3D builds, so two builds never write the meshes at the same time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _sceneLock = new(1);
        /// <summary>
        /// Incremented by every invalidation and every new build; only the holder of the latest id
        /// may publish or report.
        /// </summary>
        private int _scene3DRequestId;
        /// <summary>
        /// Id of the last build started; it is compared with the request id so that a duplicate
        /// build is not started.
        /// </summary>
        private int _active3DBuildId;
        /// <summary>
        /// Number of views that asked for the scenes; the meshes are dropped when it reaches 0.
        /// </summary>
        private int _attachedViews;
        /// <summary>
        /// Whether the camera has been framed by a publication since the last new result.
        /// </summary>
        private bool _cameraFramed;
        private double[]? _lookedPlane;   // plane the current camera is turned onto; null = start view
        private double[]? _basisPlane;    // plane the current axes are built in; null = projection failed

        private MeshItem? _mesh3DCoarse;  // n = 90, shown while the fine mesh is built
        private MeshItem? _mesh3DFine;    // n = 360
        /// <summary>
        /// Task of the last build started; the export commands await it.
        /// </summary>
        private Task? _build3DTask;

        [Reactive] public partial string? HoverText { get; private set; }
        /// <summary>
        /// True while a 3D build runs; only the latest build clears it.
        /// </summary>
        [Reactive] public partial bool Is3DBuilding { get; private set; }

        // Polar and azimuthal angles of a vertex of the spherical mesh of resolution n;
        // the first and the last vertex are the poles.
        internal static (double Theta, double Phi) SphericalAngles(int vertex, int n)
        {
            var count = SurfaceBuilder.SphericalVertexCount(n);
            var last = count - 1;
            // Each ring holds 2n vertices, and φ advances by π/n per vertex. For n = 90: vertex 1
            // is ring 0 with θ = 2° and φ = 0; vertex 180 has φ = 358° on the same ring; vertex
            // 181 starts the next ring at θ = 4°.
            if (vertex <= 0) return (0, 0);
            if (vertex >= last) return (Math.PI, 0);

            var ring = vertex - 1;
            var iTheta = 1 + ring / (2 * n);
            var iPhi = ring % (2 * n);
            return (iTheta * Math.PI / n, iPhi * Math.PI / n);
        }

        /// <summary>
        /// Angles are shown in degrees with one decimal and the value with five significant digits,
        /// in the invariant culture, for example "θ = 45.0°, φ = 90.0°, value = 1.25".
        /// </summary>
        internal static string FormatHover(double theta, double phi, double value) =>
            string.Format(CultureInfo.InvariantCulture, "θ = {0:F1}°, φ = {1:F1}°, value = {2:G5}",
                theta * 180 / Math.PI, phi * 180 / Math.PI, value);

        /// <summary>
        /// Each command is enabled only while Is3DMode is true.
        /// </summary>
        private void Create3DCommands()
        {
            var is3D = this.WhenAnyValue(x => x.Is3DMode);
            LookAlongPlaneCommand = TrackCommand(ReactiveCommand.Create(LookAlongPlane, is3D));
            Save3DPngCommand = TrackCommand(ReactiveCommand.CreateFromTask(Save3DPngAsync, is3D));
            Copy3DImageCommand = TrackCommand(ReactiveCommand.CreateFromTask(Copy3DImageAsync, is3D));
        }

        /// <summary>
        /// Entering 3D mode forces the "Both" side and starts a build; leaving it restores the side
        /// and drops the meshes.
        /// </summary>
        private void Reactive3DCreate()
        {
            this.WhenAnyValue(x => x.Is3DMode)
                .Skip(1)
                .Subscribe(on =>
                {
                    this.RaisePropertyChanged(nameof(IsLevelMapMode));
                    if (on)
                    {
                        EnterBothSide();
                        Start3DBuildIfNeeded();
                    }
                    else
                    {
                        RestoreSideBefore3D();
                        Drop3D();
                    }
                });

            // There is no Skip here, so the frame radius is also set from the initial MaxDistance.
            this.WhenAnyValue(x => x.MaxDistance)
                .Subscribe(_ => UpdateFrameRadius());

            this.WhenAnyValue(x => x.ShowAxesFrame, x => x.AxesMaxAbs)
                .Skip(1)
                .Subscribe(_ => UpdateAxesFrame());
        }

        // Shows the lettered axes frame around the 3D scene.
        [Reactive] public partial bool ShowAxesFrame { get; set; }

        /// <summary>
        /// Null hides the frame; set by UpdateAxesFrame.
        /// </summary>
        [Reactive] public partial AxesFrameOptions? AxesFrame3D { get; private set; }

        [Reactive] public partial string? QuantityTitle { get; private set; }

        // Half-extent of the shared symmetric axes; 0 or less = nothing known, frame hidden.
        [Reactive] public partial double AxesMaxAbs { get; private set; }

        // Figure size shared across a scale group; null = own AxesMaxAbs.
        public double? SharedAxesMaxAbs { get; private set; }

        /// <summary>
        /// Group key that ImageScaleLock gives for the current result.
        /// </summary>
        internal string? ScaleGroup => ImageScaleLock.Group(Results);

        /// <summary>
        /// Called with the group's common half-extent, or with null to use the image's own.
        /// </summary>
        internal void SetSharedAxesMaxAbs(double? value)
        {
            if (SharedAxesMaxAbs == value) return;
            SharedAxesMaxAbs = value;
            UpdateAxesFrame();
        }

        /// <summary>
        /// Resets the half-extent to 0, which hides the frame until the next 3D build measures the
        /// function.
        /// </summary>
        private void SetQuantity()
        {
            QuantityTitle = this.Results?.Quantity.Title ?? string.Empty;
            AxesMaxAbs = 0;
            UpdateAxesFrame();
        }

        /// <summary>
        /// The frame is hidden when switched off, when there is no result, or when the extent is
        /// not a positive finite number. Otherwise the symmetric limits and step come from
        /// SymmetricLimits, and the axes are titled x, y and z with the quantity's unit.
        /// </summary>
        private void UpdateAxesFrame()
        {
            var extent = SharedAxesMaxAbs ?? AxesMaxAbs;
            if (!ShowAxesFrame || this.Results is not { } results || !double.IsFinite(extent) || extent <= 0)
            {
                AxesFrame3D = null;
            }
            else
            {
                var (max, step) = Results3DScale.SymmetricLimits(extent);
                var unit = results.Quantity.Unit;
                AxesFrame3D = new AxesFrameOptions(
                    new[] { Results3DScale.AxisTitle("x", unit), Results3DScale.AxisTitle("y", unit), Results3DScale.AxisTitle("z", unit) },
                    new AxesFrameLimits(-max, max, step),
                    true,
                    5,
                    null,
                    QuantityTitle?.Length > 0 ? QuantityTitle : null);
            }

            // The radius just changed with the frame; keep a framed camera framing the scene.
            if (_cameraFramed)
            {
                var radius = CameraRadius();
                if (radius > 0)
                    Camera3D.Frame(System.Numerics.Vector3.Zero, radius);
            }
        }

        // The radius a camera framing this image must use: the label margin included,
        // so the lettering is visible.
        private float CameraRadius()
        {
            if (AxesFrame3D is not { Limits: { } limits })
                return (float)FrameRadius;
            // With a frame, the radius includes room for the frame's lettering.
            return AxesFrame.FrameRadius(ref limits);
        }

        /// <summary>
        /// Either this image's own camera or one shared through ShareCamera; on detach it is
        /// replaced by a copy, not mutated.
        /// </summary>
        [Reactive] public partial Camera Camera3D { get; private set; }
        [Reactive] public partial IReadOnlyList<AxisDirection> AxisDirections3D { get; private set; }
        /// <summary>
        /// Radius a camera frames when no axes frame is shown; it follows SharedMaxDistance or
        /// MaxDistance.
        /// </summary>
        [Reactive] public partial double FrameRadius { get; private set; }

        /// <summary>
        /// Resolves the crystal frame for the cell, which all plane normals and camera turns use,
        /// and the axis directions shown in 3D.
        /// </summary>
        internal void SetCell(ResultsCell cell)
        {
            _crystalFrame = CrystalAxesResolver.Resolve(cell);
            AxisDirections3D = CrystalAxesResolver.AxisDirections(_crystalFrame);
        }

        // Called by the page, the focus overlay and the non-modal window independently:
        // an image shared with the focus must survive the page leaving, and vice versa.
        public void Ensure3DScenes()
        {
            // Each call is matched by one Release3DScenes; a build starts if the image is in 3D
            // mode with a result.
            _attachedViews++;
            Start3DBuildIfNeeded();
        }

        public void Release3DScenes()
        {
            // Extra releases never take the count below 0.
            if (_attachedViews > 0) _attachedViews--;
            if (_attachedViews == 0) Drop3D();
        }

        // Shares the main view's camera with this image.
        internal void ShareCamera(Camera camera)
        {
            ArgumentNullException.ThrowIfNull(camera);
            Camera3D = camera;
            UpdateFrameRadius();
        }

        /// <summary>
        /// A copy with the same state, so later moves no longer affect the view that shared its
        /// camera.
        /// </summary>
        internal void DetachCamera()
        {
            Camera3D = Camera3D.Clone();
        }

        /// <summary>
        /// Only meshes of resolution 90 or 360 are recognised, by their vertex count; anything else
        /// clears the text. The value shown is the vertex's distance from the origin.
        /// </summary>
        public void UpdateHover(SceneItem item, int vertex)
        {
            if (item is not MeshItem mesh || vertex < 0 || vertex >= mesh.Positions.Length)
            {
                HoverText = null;
                return;
            }

            var vertexCount = mesh.Positions.Length;
            var n = vertexCount == SurfaceBuilder.SphericalVertexCount(360) ? 360
                : vertexCount == SurfaceBuilder.SphericalVertexCount(90) ? 90 : 0;
            if (n == 0)
            {
                HoverText = null;
                return;
            }

            var (theta, phi) = SphericalAngles(vertex, n);
            HoverText = FormatHover(theta, phi, mesh.Positions[vertex].Length());
        }

        private void Invalidate3D(bool newResults)
        {
            // Making the id stale stops any running build from publishing.
            Interlocked.Increment(ref _scene3DRequestId);
            _mesh3DCoarse = null;
            _mesh3DFine = null;

            // A new result reframes the camera on its next publication and takes its basis plane
            // from the result's PlaneProjectionHKL when that has three components.
            if (newResults)
            {
                _cameraFramed = false;
                _lookedPlane = null;
                _basisPlane = this.Results?.PlaneProjectionHKL is { Length: 3 } basis ? basis.ToArray() : null;
            }

            if (this.Results is null)
                Drop3D();

            // Rebuilds when a view is attached and 3D mode is on.
            Start3DBuildIfNeeded();
        }

        /// <summary>
        /// Also increments the id, so a running build discards what it produces.
        /// </summary>
        private void Drop3D()
        {
            Interlocked.Increment(ref _scene3DRequestId);
            _mesh3DCoarse = null;
            _mesh3DFine = null;
            Scene3D = null;
            Scene3DLow = null;
            HoverText = null;
            Is3DBuilding = false;
        }

        private void Start3DBuildIfNeeded()
        {
            // There is nothing to do outside 3D mode, with no attached view, with no result, or
            // when the coarse mesh already exists.
            if (!Is3DMode || _attachedViews == 0 || this.Results is not { } results || _mesh3DCoarse is not null)
                return;

            // If the last build is still the latest request and is running, it is left to finish.
            var build = _active3DBuildId;
            if (build == Volatile.Read(ref _scene3DRequestId) && !_build3DTask!.IsCompleted)
                return;

            // A new id makes any older build stale.
            var requestId = Interlocked.Increment(ref _scene3DRequestId);
            _active3DBuildId = requestId;
            _build3DTask = Build3DAsync(requestId, results);
        }

        private async Task Build3DAsync(int requestId, Results3DData results)
        {
            // The argument is captured once, so both meshes and the extent use the same value.
            var argument = results.Argument;
            Is3DBuilding = true;
            try
            {
                // Waits for the previous build to release the scene.
                await _sceneLock.WaitAsync();
                try
                {
                    // The axes frame needs the extent of the whole function, measured
                    // before any mesh is built.
                    await _projectionProcessingLock.WaitAsync();
                    double extent;
                    try
                    {
                        // The extent is measured under _projectionProcessingLock, like each
                        // sampling below, so it never runs alongside a projection rebuild of the
                        // same result.
                        extent = await Task.Run(() => MeasureAxesExtent!(results, argument));
                    }
                    finally
                    {
                        _projectionProcessingLock.Release();
                    }
                    // AxesMaxAbs is UI state and is written only if this build is still current.
                    await uiThreadServices.RunOnUIThreadAsync(() =>
                    {
                        if (Is3DCurrent(requestId, results))
                            AxesMaxAbs = extent;
                    });

                    // The 90 mesh is published first so something shows quickly; the 360 mesh
                    // replaces it when ready.
                    foreach (var n in new[] { 90, 360 })
                    {
                        if (!Is3DCurrent(requestId, results))
                            return;

                        await _projectionProcessingLock.WaitAsync();
                        PointSpherical[][] grid;
                        try
                        {
                            grid = await Task.Run(() => SampleGrid!(results, argument, n));
                        }
                        finally
                        {
                            _projectionProcessingLock.Release();
                        }
                        if (!Is3DCurrent(requestId, results))
                            return;

                        // The plane normal, levels and colours are read on the UI thread together
                        // with the colour version, which later shows whether a theme change
                        // happened during meshing.
                        var (input, colorVersion) = await uiThreadServices.RunOnUIThreadAsync(() =>
                            (new Surface3DInput(grid, n, CurrentPlaneNormal(), [.. Levels], LevelColors()), Volatile.Read(ref _colorVersion)));

                        // Meshing runs on the thread pool.
                        var mesh = await Task.Run(() => Results3DSurfaceBuilder.Build(input, 0));
                        await uiThreadServices.RunOnUIThreadAsync(() =>
                        {
                            if (!Is3DCurrent(requestId, results))
                                return;
                            // A palette change during meshing is applied by recolouring, which
                            // reuses the geometry.
                            if (colorVersion != Volatile.Read(ref _colorVersion))
                                mesh = Results3DSurfaceBuilder.Recolor(mesh, CurrentPlaneNormal(), Levels, LevelColors());
                            if (n == 90) _mesh3DCoarse = mesh; else _mesh3DFine = mesh;
                            Publish3DScenes();
                        });
                    }
                }
                finally
                {
                    _sceneLock.Release();
                }
            }
            catch (Exception)
            {
                // Failures are reported only for the current build; stale builds fail silently.
                if (Is3DCurrent(requestId, results))
                    AddNotification(GOSMessageType.Information, $"The 3D view of '{Label}' could not be built.", false);
            }
            finally
            {
                // Only the latest request clears the building flag, and only if it is still the
                // latest once on the UI thread.
                if (requestId == Volatile.Read(ref _scene3DRequestId))
                    await uiThreadServices.RunOnUIThreadAsync(() =>
                    {
                        if (requestId == Volatile.Read(ref _scene3DRequestId))
                            Is3DBuilding = false;
                    });
            }
        }

        /// <summary>
        /// A build stays current while no newer request has been made and the same result object is
        /// still set.
        /// </summary>
        private bool Is3DCurrent(int requestId, Results3DData results) =>
            requestId == Volatile.Read(ref _scene3DRequestId) && ReferenceEquals(this.Results, results);

        // Colours are theme-dependent and carried by the mesh, so a palette change is
        // picked up by recolouring; geometry and normals are reused.
        private void Recolor3D()
        {
            // Counted even without meshes, so a build in flight sees the change.
            Interlocked.Increment(ref _colorVersion);
            if (_mesh3DCoarse is null && _mesh3DFine is null)
                return;

            var normal = CurrentPlaneNormal();
            var levels = Levels;
            var colors = LevelColors();
            if (_mesh3DCoarse is not null)
                _mesh3DCoarse = Results3DSurfaceBuilder.Recolor(_mesh3DCoarse, normal, levels, colors);
            if (_mesh3DFine is not null)
                _mesh3DFine = Results3DSurfaceBuilder.Recolor(_mesh3DFine, normal, levels, colors);
            Publish3DScenes();
        }

        // The normal to the currently selected plane (not the basis plane the axes are
        // projected into).
        private Point3D? CurrentPlaneNormal() =>
            CrystalAxesResolver.PlaneNormal(_crystalFrame, [H, K, L]);

        // The colours of the level scale, one per level.
        private IReadOnlyList<string?> LevelColors() =>
            [.. BuildLevelScale(Levels).Select(e => e.ColorHex)];

        private void Publish3DScenes()
        {
            // The coarse mesh stands in while the fine one is not built yet.
            var fine = _mesh3DFine ?? _mesh3DCoarse;
            if (fine is null)
            {
                Scene3D = null;
                Scene3DLow = null;
                return;
            }

            var scene = new Scene([fine]);
            // One scene serves both properties when there is only one mesh.
            var low = _mesh3DCoarse is null || ReferenceEquals(fine, _mesh3DCoarse) ? scene : new Scene([_mesh3DCoarse]);

            Scene3DLow = low;
            Scene3D = scene;

            if (!_cameraFramed)
            {
                // First publication: turn the camera onto the projected plane and frame the scene.
                _cameraFramed = true;
                // When a basis plane exists, the camera looks along it, and that plane is recorded
                // as the one looked at.
                if (PlaneBasis() is (var right, var up) && _basisPlane is { } plane)
                {
                    CrystalAxesResolver.LookAlongPlane(Camera3D, right, up, PlaneNormal(plane));
                    _lookedPlane = plane;
                }
                // Frames to the axes-frame radius, falling back to the scene's own radius.
                var radius = CameraRadius();
                Camera3D.Frame(System.Numerics.Vector3.Zero, radius > 0 ? radius : scene.Radius);
            }
        }

        /// <summary>
        /// Null when the crystal frame gives no normal for the plane.
        /// </summary>
        private System.Numerics.Vector3? PlaneNormal(double[] plane)
        {
            var normal = CrystalAxesResolver.PlaneNormal(_crystalFrame, plane);
            return normal is { } n ? CrystalAxesResolver.ToVector(n) : null;
        }

        // The screen basis of the projected plane: the axes belong with the meshes being displayed.
        private (System.Numerics.Vector3 Right, System.Numerics.Vector3 Up)? PlaneBasis()
        {
            if (this.Results is not { } results)
                return null;
            return CrystalAxesResolver.PlaneBasis(_crystalFrame, results.AxisXLattice, results.AxisYLattice);
        }

        // Turns the camera to look along the selected plane.
        private void LookAlongPlane() => TurnToPlane([H, K, L]);

        // Turns to the plane the image has been projected onto, unless the selection has
        // moved on meanwhile or the camera already looks along it.
        private void TurnToProjectedPlane(double[] plane, bool projected)
        {
            // Example: projecting (1 1 0) turns the camera only if H K L are still (1 1 0) and the
            // camera is not already on (1 1 0).
            if (projected && new[] { H, K, L }.SequenceEqual(plane) && (_lookedPlane is null || !_lookedPlane.SequenceEqual(plane)))
                TurnToPlane(plane);
        }

        private void TurnToPlane(double[] plane)
        {
            if (PlaneBasis() is not (var right, var up))
                return;

            // Recorded only when turning onto the basis plane; any other plane clears it, so a
            // later projection turns the camera again.
            _lookedPlane = _basisPlane is { } b && b.SequenceEqual(plane) ? plane : null;

            // The turn is prepared on a copy; the view animates to its state when a scene is shown
            // and an animator is set, otherwise the state is applied at once.
            var turned = Camera3D.Clone();
            CrystalAxesResolver.LookAlongPlane(turned, right, up, PlaneNormal(plane));
            var radius = CameraRadius();
            if (radius > 0)
                turned.Frame(System.Numerics.Vector3.Zero, radius);

            if (Scene3D is not null && AnimateCameraTo is { } animate)
                animate(turned.State);
            else
            {
                var state = turned.State;
                Camera3D.Set(ref state);
            }
        }

        // Follows the data extent, or the one shared across the scale group.
        private void UpdateFrameRadius()
        {
            // Non-finite or non-positive radii are ignored, and the last radius is kept.
            var radius = SharedMaxDistance ?? MaxDistance;
            if (!double.IsFinite(radius) || radius <= 0)
                return;
            FrameRadius = radius;
            if (_cameraFramed)
                Camera3D.Frame(System.Numerics.Vector3.Zero, CameraRadius());
        }

        // Null when there is no active work folder.
        internal string? ExportFilePath(string extension)
        {
            // The file name is built from the description text and the extension.
            var folder = _filePathToSaveChart;
            return string.IsNullOrWhiteSpace(folder)
                ? null
                : ResultsExportFileName.For(folder, Description.Label.Text, extension);
        }

        /// <summary>
        /// Waits for the running 3D build, then renders at 1600 pixels and writes the bytes; an
        /// empty render is reported as not saved.
        /// </summary>
        private async Task Save3DPngAsync()
        {
            var path = ExportFilePath("png");
            if (path == null)
            {
                AddNotification(GOSMessageType.Information, "The 3D image was not saved: there is no active work.", false);
                return;
            }

            await _build3DTask!;
            var bytes = RenderPng?.Invoke(1600);
            if (bytes is not { Length: > 0 })
            {
                AddNotification(GOSMessageType.Information, "The 3D image was not saved.", false);
                return;
            }
            await WriteImageFile!(path, bytes);
            AddNotification(GOSMessageType.Information, $"The 3D image was saved in '{path}'.", true);
        }

        /// <summary>
        /// Renders the same way as saving; nothing is copied without a clipboard delegate.
        /// </summary>
        private async Task Copy3DImageAsync()
        {
            await _build3DTask!;
            var bytes = RenderPng?.Invoke(1600);
            if (bytes is not { Length: > 0 } || CopyPngToClipboard is not { } copy)
            {
                AddNotification(GOSMessageType.Information, "The 3D image was not copied.", false);
                return;
            }
            await copy(bytes);
        }
        #endregion

        /// <summary>
        /// Focus, detach and bring back go through the stage and do nothing without a stage
        /// context.
        /// </summary>
        private void NavigateFocus()
        {
            if (StageContext is { } context)
                context.Stage.Focus(this, context);
        }

        private void NavigateDetach()
        {
            StageContext?.Stage.Detach(this);
        }

        private void NavigateBringBack()
        {
            StageContext?.Stage.BringBack(this);
        }
    }
}
