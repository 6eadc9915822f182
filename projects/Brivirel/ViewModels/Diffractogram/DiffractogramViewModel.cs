/*
 * View model for a diffractogram chart. It ties reactive display flags to a persisted
 * DiffractogramChartToXML object and to a settings dialog. It fetches overlay data (phases,
 * backgrounds, reflections, white) through mainToDiffractogram and rebuilds the matching series
 * whenever a flag changes. Text and image exports convert Series and SeriesRe and hand them to
 * chartsBusiness, reporting the outcome as notifications. Pointer handlers share ScrollThumbs,
 * Axes and the pending _minLimit/_maxLimit values: the scroll chart moves a thumb, and a one-shot
 * timer later applies the thumb range to the main X axis.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Extensions;

using ReactiveUI.Binding;
using ReactiveUI.Binding;
using ReactiveUI;

using Pelrenia;

using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;

using EvroMex;

using SolteLin;

using ElmeVex;

using TORRERENChartServices;

using Brivirel.Models.ToXML;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.LiveCharts;

namespace Brivirel.ViewModels.Diffractogram
{
    public partial class DiffractogramViewModel : DiffractogramLiveChartsViewModelBase, IRunDiffractogramTarget
    {
        /// <summary>
        /// Source of the overlay data; each Get*Data override awaits one call on it when the
        /// matching Show flag is true.
        /// </summary>
        private IDiffractogramToMain mainToDiffractogram;
        
        /// <summary>
        /// Writes the text and image exports; set in the constructor from the argument or the
        /// container, so it is never null afterwards.
        /// </summary>
        private IGOSChartsBusiness chartsBusiness;
        /// <summary>
        /// Converts Series and SeriesRe into point series before either export is written.
        /// </summary>
        private IReflectionSeriesConverter reflectionSeriesConverter;

        /// <summary>
        /// Host for a detached chart window; it is brought back both when the active work folder
        /// changes and when the view model closes.
        /// </summary>
        public DetachToWindowViewModel ChartWindow { get; } = new();

        /// <summary>
        /// Fixed at true, so every isFull guard in this class passes.
        /// </summary>
        protected override bool isFull => true;
        /// <summary>
        /// Typed view over ToXMLBase; the `as` cast yields null if ToXMLBase holds another type, so
        /// SetInitialValues must assign a DiffractogramChartToXML before any handler writes through
        /// it.
        /// </summary>
        protected DiffractogramChartToXML ToXML { get => ToXMLBase as DiffractogramChartToXML; set => ToXMLBase = value; }

        /// <summary>
        /// Generated change-notifying properties; the WhenAnyValue chains in ReactiveCreate react
        /// to them.
        /// </summary>
        [Reactive] public partial bool IsYZoomAuto { get; set; }
        [Reactive] public partial bool ShowResidue { get; set;  }
        [Reactive] public partial bool ShowScrollChart { get; set; }
        [Reactive] public partial bool IsAnimated { get; set; }
        /// <summary>
        /// Derived from IsYZoomAuto in ReactiveCreate rather than set on its own.
        /// </summary>
        [Reactive] public partial ZoomAndPanMode ZoomMode { get; set; }
        [Reactive] public partial bool IsBackgroundRemoved { get; set; }
        [Reactive] public partial bool ShowCoordinates { get; set; }

        /// <summary>
        /// Interval used whenever animation is on and no Pelrenia run is active.
        /// </summary>
        public static readonly TimeSpan AnimatedInterval = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Until ReactiveCreate binds animationInterval, the Default helper returns
        /// default(TimeSpan), which is zero.
        /// </summary>
        public TimeSpan AnimationInterval
            => animationInterval.Value;

        /// <summary>
        /// Every new interval goes through this subject; ReactiveCreate turns it into the
        /// AnimationInterval property.
        /// </summary>
        private Subject<TimeSpan> ChangeAnimationInterval = new();
        private ObservableAsPropertyHelper<TimeSpan> animationInterval
            = ObservableAsPropertyHelper<TimeSpan>.Default();
        /// <summary>
        /// The interval is zero whenever animation is off or a Pelrenia run is in progress, so
        /// charts never animate while a run is updating them. Any value other than true for
        /// IsPelreniaRunning, including a missing AppState, counts as not running.
        /// </summary>
        private void PushAnimationInterval()
            => ChangeAnimationInterval.OnNext(IsAnimated && AppState?.IsPelreniaRunning != true ? AnimatedInterval : TimeSpan.Zero);
        /// <summary>
        /// Recomputes the interval before the base handler runs, so animation switches off as soon
        /// as a run starts and comes back once it ends.
        /// </summary>
        protected override async Task PelreniaRunningChanged()
        {
            if (isFull) 
                PushAnimationInterval();
            await base.PelreniaRunningChanged();
        }

        public ReactiveCommand<Unit, Unit> ExportToTextFileCommand { get; }
        public ReactiveCommand<string, Unit> ExportToImageFileCommand { get; }

        public ReactiveCommand<Unit, Unit> ResetZoomCommand { get; }
        public ReactiveCommand<Unit, Unit> SettingsCommand { get; }

        public ReactiveCommand<LiveChartsCore.Kernel.Events.ChartCommandArgs, Unit> MainChartUpdatedCommand { get; private set; }
        public ReactiveCommand<LiveChartsCore.Kernel.Events.PointerCommandArgs, Unit> ScrollPointerDownCommand { get; private set; }
        public ReactiveCommand<LiveChartsCore.Kernel.Events.PointerCommandArgs, Unit> ScrollPointerMoveCommand { get; private set; }
        public ReactiveCommand<LiveChartsCore.Kernel.Events.PointerCommandArgs, Unit> ScrollPointerUpCommand { get; private set; }

        /// <summary>
        /// Optional services fall back to the container. chartBusiness and
        /// reflectionSeriesConverter throw ArgumentNullException if neither the argument nor the
        /// container supplies one; the other services are passed to the base unchanged.
        /// </summary>
        public DiffractogramViewModel(
            IDiffractogramToMain mainToDiffractogram,
            IColorServices colorServices = null,
            IChartServices chartServices = null,
            IGOSChartsBusiness chartBusiness = null,
            IReflectionSeriesConverter reflectionSeriesConverter = null,
            IFileServices ifileServices = null,
            IDialogService idialog = null
        ) : base(mainToDiffractogram, colorServices, chartServices, ifileServices, idialog)
        {
            chartsBusiness = chartBusiness
                ?? Locator.ConstantContainer.Resolve<IGOSChartsBusiness>()
                ?? throw new ArgumentNullException(nameof(chartsBusiness));

            this.reflectionSeriesConverter = reflectionSeriesConverter
                ?? Locator.ConstantContainer.Resolve<IReflectionSeriesConverter>()
                ?? throw new ArgumentNullException(nameof(reflectionSeriesConverter));

            this.mainToDiffractogram = mainToDiffractogram;

            // The image command's string parameter selects the format; see ExportToImageFile.
            ExportToTextFileCommand = ReactiveCommand.Create(ExportToTextFile);
            ExportToImageFileCommand = ReactiveCommand.Create<string>(image => ExportToImageFile(image));

            // The command can run only while the ChangeCanResetZoom observable allows it.
            ResetZoomCommand = ReactiveCommand.Create(ResetZoomPublic, ChangeCanResetZoom);
            SettingsCommand = ReactiveCommand.Create(OpenSettings);
            
            TrackCommand(ChartWindow.DetachCommand);
            TrackCommand(ChartWindow.BringBackCommand);

            // These wrap the protected chart handlers below so the view can bind LiveCharts
            // chart-updated and scroll-chart pointer events to commands.
            MainChartUpdatedCommand = ReactiveCommand.Create<LiveChartsCore.Kernel.Events.ChartCommandArgs>(
                arg => MainChartUpdated(arg)
            );
            ScrollPointerDownCommand = ReactiveCommand.Create<LiveChartsCore.Kernel.Events.PointerCommandArgs>(
                arg => ScrollPointerDown(arg)
            );
            ScrollPointerMoveCommand = ReactiveCommand.Create<LiveChartsCore.Kernel.Events.PointerCommandArgs>(
                arg => ScrollPointerMove(arg)
            );
            ScrollPointerUpCommand = ReactiveCommand.Create<LiveChartsCore.Kernel.Events.PointerCommandArgs>(
                arg => ScrollPointerUp(arg)
            );
        }

        /// <summary>
        /// Returns a detached chart to the main window before the base class handles the folder
        /// change.
        /// </summary>
        protected override Task WorkActiveChanged(string folderWorkActive)
        {
            ChartWindow.BringBack();
            return base.WorkActiveChanged(folderWorkActive);
        }

        /// <summary>
        /// To be called when the view model is closing
        /// </summary>
        public override void IsClosing()
        {
            // Brings a detached chart back before the base closing logic runs.
            ChartWindow.BringBack();
            base.IsClosing();
        }

        /// <summary>
        /// Base values come first; then a fresh XML object and a new settings view model are
        /// created. The settings view model gets ResetDefaultColors as its reset-colors action.
        /// </summary>
        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            ToXML = new DiffractogramChartToXML();
            ShowResidue = true;
            SettingsViewModel = new DiffractogramSettingsViewModel();
            SettingsViewModel.SetResetDefaultColorsCommand(ResetDefaultColors);
        }

        /// <summary>
        /// Assigning these four flags fires the ReactiveCreate handlers. Those handlers write the
        /// same values back into ToXML and, for IsAnimated, rebuild the series.
        /// </summary>
        protected override void UpdatePropertiesAfterLoadXML()
        {
            IsYZoomAuto = ToXML.IsYZoomAuto;
            ShowScrollChart = ToXML.ShowScrollChart;
            IsAnimated = ToXML.IsAnimated;
            PhasesAsArea = ToXML.PhasesAsArea;
        }

        protected override void ReactiveCreate()
        {
            base.ReactiveCreate();

            // Skip(1) drops the value WhenAnyValue emits on subscription, so only later user
            // changes are copied into the persisted object.
            this.WhenAnyValue(x => x.IsYZoomAuto).Skip(1).Subscribe(x => ToXML.IsYZoomAuto = x);
            this.WhenAnyValue(x => x.ShowScrollChart).Skip(1).Subscribe(x => ToXML.ShowScrollChart = x);
            this.WhenAnyValue(x => x.IsAnimated).Skip(1).Subscribe(x => ToXML.IsAnimated = x);
            this.WhenAnyValue(x => x.PhasesAsArea).Skip(1).Subscribe(x => ToXML.PhasesAsArea = x);

            // Values pushed from PelreniaRunningChanged or property handlers may arrive on any
            // thread. They are moved to the main thread before they reach the bound
            // AnimationInterval property.
            ChangeAnimationInterval
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToProperty(this, nameof(AnimationInterval), out animationInterval);

            // No Skip here, so the rebuild also runs once at subscription. Each IsAnimated change
            // pushes a new interval and rebuilds the phase, background and reflection series under
            // the data lock. Theme and chart are then refreshed outside the lock.
            if (isFull)
            {
                this.WhenAnyValue(x => x.IsAnimated).Subscribe(x => {
                    PushAnimationInterval();
                    RunUnderDataLock(() =>
                    {
                        SetInitialValuesOfCharts();

                        PrepareSeriesForPhases();
                        ProcessPhasesData();

                        PrepareSeriesForBackgrounds();
                        ProcessBackgroundsData();

                        PrepareSeriesForReflections();
                        ProcessReflectionsData();
                    });
                    ChangeTheme();
                    UpdateChart();
                });
            }

            // With auto Y zoom on, the mode becomes panning in X and Y only; with it off, the mode
            // is Both. The chart is updated each time, including at subscription.
            this.WhenAnyValue(x => x.IsYZoomAuto).Subscribe(x => {
                IsYZoomAuto = x;
                ZoomMode = x ? ZoomAndPanMode.PanX | ZoomAndPanMode.PanY : ZoomAndPanMode.Both;
                UpdateChart();
            });

            // Acts only after the first value and only once X data exists. True hides Series[1]
            // and false shows it again; the handler then awaits RemoveBackground with the flag
            // before updating the chart.
            this.WhenAnyValue(x => x.IsBackgroundRemoved).Skip(1).Where(x => X != null).Where(_ => isFull).Subscribe(async x =>
            {
                Series[1].IsVisible = !x;
                await RemoveBackground(x);
                UpdateChart();
            });

            this.WhenAnyValue(x => x.ShowCoordinates).Skip(1).Subscribe(x =>
            {
                ToDoShowCoordinates(x);
            });

            // Each overlay toggle refetches its data, rebuilds its series, reapplies the theme and
            // updates the chart. The subscriptions are added to RUIDisposables so they are
            // released with it.
            RUIDisposables.Add(this.SubscribeAsyncSwitch(this.WhenAnyValue(x => x.ShowPhases).Skip(1), async x =>
            {
                await GetPhasesData();
                PrepareSeriesForPhases();
                ProcessPhasesData();
                ChangeTheme();
                UpdateChart();
            }));
            // A change of area/line style only matters while phases are shown, so other changes
            // are filtered out.
            RUIDisposables.Add(this.SubscribeAsyncSwitch(this.WhenAnyValue(x => x.PhasesAsArea).Skip(1).Where(_ => ShowPhases), async _ =>
            {
                await RefreshPhaseRepresentationAsync();
            }));
            RUIDisposables.Add(this.SubscribeAsyncSwitch(this.WhenAnyValue(x => x.ShowBackgrounds).Skip(1), async x =>
            {
                await GetBackgroundsData();
                PrepareSeriesForBackgrounds();
                ProcessBackgroundsData();
                ChangeTheme();
                UpdateChart();
            }));
            RUIDisposables.Add(this.SubscribeAsyncSwitch(this.WhenAnyValue(x => x.ShowReflections).Skip(1), async x =>
            {
                await GetReflectionsData();
                PrepareSeriesForReflections();
                ProcessReflectionsData();
                ChangeTheme();
                UpdateChart();
            }));
            RUIDisposables.Add(this.SubscribeAsyncSwitch(this.WhenAnyValue(x => x.ShowWhite).Skip(1), async x =>
            {
                await GetWhiteData();
                PrepareSeriesForWhite();
                ProcessWhiteData();
                ChangeTheme();
                UpdateChart();
            }));

            // Mirrors ShowResidue into the showResidue field, starting with the initial value.
            this.WhenAnyValue(x => x.ShowResidue).Subscribe(x => showResidue = x);

            // Settings dialog values flow one way into this view model. After its first value,
            // each settings property is copied onto the matching property here, which then fires
            // the handlers above. Cancel in OpenSettings relies on this path when it restores the
            // clone.
            this
                .WhenAnyValue(x => x.SettingsViewModel.ShowScrollChart)
                .Skip(1)
                .Subscribe(x => ShowScrollChart = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.ShowCoordinates)
                .Skip(1)
                .Subscribe(x => ShowCoordinates = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.ShowPhases)
                .Skip(1)
                .Subscribe(x => ShowPhases = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.PhasesAsArea)
                .Skip(1)
                .Subscribe(x => PhasesAsArea = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.ShowBackgrounds)
                .Skip(1)
                .Subscribe(x => ShowBackgrounds = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.ShowReflections)
                .Skip(1)
                .Subscribe(x => ShowReflections = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.ShowWhite)
                .Skip(1)
                .Subscribe(x => ShowWhite = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.SubtractBackground)
                .Skip(1)
                .Subscribe(x => IsBackgroundRemoved = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.IsAnimated)
                .Skip(1)
                .Subscribe(x => IsAnimated = x);
            this
                .WhenAnyValue(x => x.SettingsViewModel.IsAutoYZoom)
                .Skip(1)
                .Subscribe(x => IsYZoomAuto = x);
        }

        /// <summary>
        /// Resets the zoom and redraws; the reset command and the main-chart double-click both use
        /// it.
        /// </summary>
        public void ResetZoomPublic()
        {
            ResetZoom();
            UpdateChart();
        }

        /// <summary>
        /// Only reapplies the theme through ChangeTheme.
        /// </summary>
        public void UpdateChartPublic()
        {
            ChangeTheme();
        }

        /// <summary>
        /// When shown, both fields come from one fetch, and a null result leaves both null through
        /// the `?.` operator. When hidden, both are cleared so the phase series are built empty.
        /// </summary>
        protected override async Task GetPhasesData()
        {
            if (ShowPhases)
            {
                var optData = await mainToDiffractogram.GetPhasesData();
                Phas = optData?.Phases;
                PhaLabels = optData?.PhaseLabels;
            }
            else
            {
                Phas = null;
                PhaLabels = null;
            }
        }

        /// <summary>
        /// Same pattern as GetPhasesData for background curves and their labels.
        /// </summary>
        protected override async Task GetBackgroundsData()
        {
            if (ShowBackgrounds)
            {
                var optData = await mainToDiffractogram.GetBackgroundsData();
                Backs = optData?.Backgrounds;
                BackLabels = optData?.BackgroundLabels;
            }
            else
            {
                Backs = null;
                BackLabels = null;
            }
        }

        /// <summary>
        /// Same pattern for reflections; the shown branch also sets RefMillers.
        /// </summary>
        protected override async Task GetReflectionsData()
        {
            if (ShowReflections)
            {
                var optData = await mainToDiffractogram.GetReflectionsData();
                Refs = optData?.Reflections;
                RefMillers = optData?.ReflectionMillers;
                RefLabels = optData?.ReflectionLabels;
            }
            else
            {
                Refs = null;
                RefLabels = null;
            }
        }
        
        protected override async Task GetWhiteData()
        {
            if (ShowWhite)
            {
                var optData = await mainToDiffractogram.GetWhiteData();
                Whites = optData?.White;
                WhiteLabels = optData?.WhiteLabels;
            }
            else
            {
                Whites = null;
                WhiteLabels = null;
            }
        }

        /// <summary>
        /// Created in SetInitialValues; OpenSettings and the settings subscriptions both assume it
        /// exists.
        /// </summary>
        private DiffractogramSettingsViewModel SettingsViewModel { get; set; }

        /// <summary>
        /// Copies the current state into the settings view model and snapshots the visibility and
        /// colour of each series along with a clone of the settings. It then shows the dialog. Only
        /// Ok keeps the edits; any other result restores the clone and the snapshot.
        /// </summary>
        private async void OpenSettings()
        {
            SettingsViewModel.SetSeries(SeriesProperties);
            SettingsViewModel.IsAutoYZoom = IsYZoomAuto;
            SettingsViewModel.IsAnimated = IsAnimated;
            SettingsViewModel.ShowScrollChart = ShowScrollChart;
            SettingsViewModel.ShowCoordinates = ShowCoordinates;
            SettingsViewModel.ShowPhases = ShowPhases;
            SettingsViewModel.PhasesAsArea = PhasesAsArea;
            SettingsViewModel.ShowBackgrounds = ShowBackgrounds;
            SettingsViewModel.ShowReflections = ShowReflections;
            SettingsViewModel.ShowWhite = ShowWhite;
            SettingsViewModel.SubtractBackground = IsBackgroundRemoved;

            // Snapshot taken before the dialog so a cancelled edit can restore series visibility
            // and colour by index.
            var oriValues = SeriesProperties.Select(x => (x.IsVisible, x.Color)).ToArray();
            var cloned = SettingsViewModel.CloneThis();

            // The flyout flag stays true for the whole dialog and is cleared in finally, even if
            // the dialog throws.
            bool? result = null;
            IsSettingFlyoutEnabled = true;

            try
            {
                result = await FromViewModelDialog(
                    SettingsViewModel,
                    "Diffractogram Settings",
                    ["Ok", "Cancel"]
                );

                // A result of true keeps the edited settings. False or null falls through to the
                // restore.
                if (result == true)
                    return;

                // Copying the clone back fires the settings subscriptions, which may rebuild
                // series; SeriesProperties can briefly hold a different count.
                cloned.CopyTo(SettingsViewModel);

                var seriesToUpdate = SeriesProperties;

                // Polls up to 50 times at 100 ms, about 5 s, for the series count to match the
                // snapshot. If it never matches, the restore loop below does not run.
                for (int wait = 0; seriesToUpdate.Count != oriValues.Length && wait < 50; wait++)
                    await Task.Delay(100);

                // The count is rechecked on every pass, so the restore stops if the series list
                // changes in the middle of it.
                for (int i = 0; seriesToUpdate.Count == oriValues.Length && i < oriValues.Length; i++)
                {
                    seriesToUpdate[i].IsVisible = oriValues[i].IsVisible;
                    seriesToUpdate[i].Color = oriValues[i].Color;
                }
            }
            finally
            {
                IsSettingFlyoutEnabled = false;
            }
        }

        /// <summary>
        /// Exports only when X holds at least one value at X[0][0] and an active work folder is
        /// set. The file name is the current experimental label, or "Experimental" when there are
        /// no labels, plus chartSufixFile and ".txt"; for a label "S1" that is "S1" +
        /// chartSufixFile + ".txt".
        /// </summary>
        protected async void ExportToTextFile()
        {
            if (X == null || X.Length == 0 || X[0] == null || X[0].Length == 0 || X[0][0] == null || X[0][0].Length == 0)
                return;

            if (AppState == null || string.IsNullOrWhiteSpace(AppState.FolderWorkActive))
                return;

            string pathFile = null;
            pathFile = Path.Combine(
                AppState.FolderWorkActive,
                (ExperimentalsLabel == null || ExperimentalsLabel.Count == 0 ? "Experimental" : ExperimentalsLabel[expIndex]) + chartSufixFile + ".txt"
            );

            string sharedXfilename = null;
            string otherFilename = null;

            try
            {
                // Conversion and writing run on the thread pool; the returned file names are
                // captured into the outer locals for the notification below.
                await Task.Run(() =>
                {
                    var xLabel = "2θ / °";

                    var transformedSeries = reflectionSeriesConverter.TransformObservableReflectionToObservablePointSeries(Series);
                    var transformedSeriesRe = reflectionSeriesConverter.TransformObservableReflectionToObservablePointSeries(SeriesRe);
                    (sharedXfilename, otherFilename) = chartsBusiness.SaveToTextCartesianChart(
                        transformedSeries,
                        transformedSeriesRe,
                        pathFile,
                        xLabel
                    );
                });
            }
            catch (Exception ex)
            {
                // On failure the user gets the message, and no success or warning notification
                // follows.
                await SendException(ex, userMessage: "The diffractogram could not be saved as a text file. Check that the folder exists and can be written, then try again.");
                return;
            }

            // A single returned name means one file holding the shared X column; two names mean
            // the X data and the other data were written separately. With no name, a Warning
            // notification is raised instead of a Success one.
            if (sharedXfilename != null && otherFilename == null)
                AddNotification(GOSMessageType.Success, "Diffractogram saved to text file: " + Path.GetFileName(sharedXfilename));
            else if (sharedXfilename != null && otherFilename != null)
                AddNotification(GOSMessageType.Success, "Diffractogram saved to text files: " + Path.GetFileName(sharedXfilename) + " and " + Path.GetFileName(otherFilename));
            else
                AddNotification(GOSMessageType.Warning, "Diffractogram could not be saved to text file.");
        }
        /// <summary>
        /// Same data and folder guards as the text export. The title is the work title, plus " - "
        /// and the experimental label when there is more than one label. For example, "Run A" with
        /// labels ["S1","S2"] and expIndex 1 gives "Run A - S2"; a single label gives "Run A"; an
        /// empty title and no labels give "Diffractogram".
        /// </summary>
        protected async void ExportToImageFile(string typeFile)
        {
            if (X == null || X.Length == 0 || X[0] == null || X[0].Length == 0 || X[0][0] == null || X[0][0].Length == 0)
                return;

            if (AppState == null || string.IsNullOrWhiteSpace(AppState.FolderWorkActive))
                return;

            string label = AppState.WorkActiveTitle.IsNullOrWhiteSpace() ? string.Empty : AppState.WorkActiveTitle;
            label += ExperimentalsLabel.IsNullOrEmpty() || ExperimentalsLabel.Count <= 1 || ExperimentalsLabel[expIndex].IsNullOrWhiteSpace() ? string.Empty : (label.IsNullOrWhiteSpace() ? string.Empty : " - ") + ExperimentalsLabel[expIndex];
            if (label.IsNullOrWhiteSpace())
                label = "Diffractogram";

            // Any value other than "PNG" or "SVG" falls back to PNG, and the file extension
            // follows the chosen format.
            var format = typeFile switch
            {
                "PNG" => TORRERENChartsBusiness.FormatImage.PNG,
                "SVG" => TORRERENChartsBusiness.FormatImage.SVG,
                _ => TORRERENChartsBusiness.FormatImage.PNG
            };

            string pathFile = Path.Combine(
                AppState.FolderWorkActive,
                label + chartSufixFile + format switch
                {
                    TORRERENChartsBusiness.FormatImage.PNG => ".png",
                    TORRERENChartsBusiness.FormatImage.SVG => ".svg",
                    _ => ".png"
                }
            );

            // Check that the file does not exist
            pathFile = fileServices.Name.FileNameAvailable(pathFile, null);

            // Unlike the text export, conversion happens on the calling thread before the
            // background save.
            var transformedSeries = reflectionSeriesConverter.TransformObservableReflectionToObservablePointSeries(Series);
            var transformedSeriesRe = reflectionSeriesConverter.TransformObservableReflectionToObservablePointSeries(SeriesRe);

            try
            {
                string xLabel = "2θ / °";
                string yLabel = "Intensity / a.u.";

                // Saves at 1600 × 900 with the legend on top, passing the current min/max limits
                // of Axes[0][0] and Axes[1][0], so the image shows the range currently on screen.
                await Task.Run(() =>
                {
                    chartsBusiness.SaveToImageCartesianChart(
                        transformedSeries,
                        transformedSeriesRe,
                        AppState.IsDarkTheme,
                        label,
                        xLabel,
                        yLabel,
                        pathFile,
                        format,
                        LiveChartsCore.Measure.LegendPosition.Top,
                        1600,
                        900,
                        Axes[0][0].MinLimit,
                        Axes[0][0].MaxLimit,
                        Axes[1][0].MinLimit,
                        Axes[1][0].MaxLimit
                    );
                });
            }
            catch (Exception ex)
            {
                await SendException(ex, userMessage: "The diffractogram could not be saved as an image. Check that the folder exists and can be written, then try again.");
                return;
            }

            AddNotification(GOSMessageType.Success, "Diffractogram saved to image file: " + Path.GetFileName(pathFile));
        }
        /// <summary>
        /// Keeps the scroll thumb in step with the main chart's first X axis. Because &amp;&amp;
        /// binds tighter than ||, the thumb turns transparent when there are no XsMin values, when
        /// the view covers the whole [XsMin, XsMax] range, or when both limits are null. For
        /// example, with XsMin 10 and XsMax 80, limits 5–90 give a transparent thumb, while 20–40
        /// give an accent-coloured one.
        /// </summary>
        protected void MainChartUpdated(LiveChartsCore.Kernel.Events.ChartCommandArgs args)
        {
            var axis = ((ICartesianChartView)args.Chart).XAxes.First();

            ScrollThumbs[0].Xi = axis.MinLimit;
            ScrollThumbs[0].Xj = axis.MaxLimit;

            if (XsMin == null || axis.MinLimit <= XsMin[expIndex] && axis.MaxLimit >= XsMax[expIndex] || axis.MinLimit == null && axis.MaxLimit == null)
                ScrollThumbs[0].Fill = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(SkiaSharp.SKColors.Transparent);
            else
            {
                if (ScrollThumbs[0].Fill is LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint fill)
                {
                    // The fill is replaced only when it is transparent or its RGB differs from
                    // entries 1–3 of SystemAccentColorDark2. The new colour uses the dark or light
                    // accent for the theme, with alpha AlphaThumb.
                    if (fill.Color == SkiaSharp.SKColors.Transparent || fill.Color.Red != AppState.SystemAccentColorDark2[1] || fill.Color.Green != AppState.SystemAccentColorDark2[2] || fill.Color.Blue != AppState.SystemAccentColorDark2[3])
                    {
                        ScrollThumbs[0].Fill = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(
                            AppState.IsDarkTheme ?
                                new SkiaSharp.SKColor(AppState.SystemAccentColorDark2[1], AppState.SystemAccentColorDark2[2], AppState.SystemAccentColorDark2[3], AlphaThumb)
                                : new SkiaSharp.SKColor(AppState.SystemAccentColorLight2[1], AppState.SystemAccentColorLight2[2], AppState.SystemAccentColorLight2[3], AlphaThumb)
                        );
                    }
                }
                // The stroke uses the same accent choice, fully opaque at alpha 255 and 2 pixels
                // thick.
                if (ScrollThumbs[0].Stroke is LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint stroke)
                {
                    if (stroke.Color == SkiaSharp.SKColors.Transparent || stroke.Color.Red != AppState.SystemAccentColorDark2[1] || stroke.Color.Green != AppState.SystemAccentColorDark2[2] || stroke.Color.Blue != AppState.SystemAccentColorDark2[3])
                        ScrollThumbs[0].Stroke = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(
                            AppState.IsDarkTheme ?
                                new SkiaSharp.SKColor(AppState.SystemAccentColorDark2[1], AppState.SystemAccentColorDark2[2], AppState.SystemAccentColorDark2[3], 255)
                                : new SkiaSharp.SKColor(AppState.SystemAccentColorLight2[1], AppState.SystemAccentColorLight2[2], AppState.SystemAccentColorLight2[3], 255)
                        )
                        {
                            StrokeThickness = 2
                        };
                }
            }
        }

        /// <summary>
        /// Type codes: 0 is down, 1 is move and 2 is up; any other value is ignored.
        /// </summary>
        public void MainPointerInput(byte type, LiveChartsCore.Kernel.Events.PointerCommandArgs args, bool isPrimaryButton, byte modifierKey)
        {
            if (type == 0)
                MainPointerDown(args, isPrimaryButton, modifierKey);
            else if (type == 1)
                MainPointerMove(args, isPrimaryButton, modifierKey);
            else if (type == 2)
                MainPointerUp(args, isPrimaryButton, modifierKey);
        }

        /// <summary>
        /// Set by a primary-button press on the main chart; lastMainClicked holds the time of day
        /// of the last such press.
        /// </summary>
        private bool _isMainDown = false;
        private TimeSpan lastMainClicked = TimeSpan.Zero;
        protected void MainPointerDown(LiveChartsCore.Kernel.Events.PointerCommandArgs args, bool isPrimaryButton, byte modifierKey)
        {
            if (!isPrimaryButton)
                return;

            _isMainDown = true;

            // Two primary presses less than 500 ms apart reset the zoom. For example, presses at
            // 10:00:00.100 and 10:00:00.450 are 350 ms apart, so the zoom is reset.
            if (DateTime.Now.TimeOfDay - lastMainClicked < TimeSpan.FromMilliseconds(500))
            {
                ResetZoomPublic();
            }
            lastMainClicked = DateTime.Now.TimeOfDay;
        }
        protected void MainPointerMove(LiveChartsCore.Kernel.Events.PointerCommandArgs args, bool isPrimaryButton, byte modifierKey)
        {
            if (!_isMainDown)
                return;
        }

        protected void MainPointerUp(LiveChartsCore.Kernel.Events.PointerCommandArgs args, bool isPrimaryButton, byte modifierKey)
        {

        }

        /// <summary>
        /// The scroll chart's drag state is shared by the three pointer handlers; _isScrollMoved
        /// separates a click from a drag.
        /// </summary>
        private bool _isScrollDown = false;
        private bool _isScrollMoved = false;
        protected void ScrollPointerDown(LiveChartsCore.Kernel.Events.PointerCommandArgs args)
        {
            _isScrollDown = true;
            _isScrollMoved = false;
        }
        /// <summary>
        /// While the button is down, every move recentres the thumb.
        /// </summary>
        protected void ScrollPointerMove(LiveChartsCore.Kernel.Events.PointerCommandArgs args)
        {
            if (!_isScrollDown)
                return;

            MoveScrollBarThumb(args);
            _isScrollMoved = true;
        }
        /// <summary>
        /// A click without any movement recentres the thumb at the release point; both flags are
        /// then cleared.
        /// </summary>
        protected void ScrollPointerUp(LiveChartsCore.Kernel.Events.PointerCommandArgs args)
        {
            if (!_isScrollDown)
                return;

            if (!_isScrollMoved)
                MoveScrollBarThumb(args);

            _isScrollDown = false;
            _isScrollMoved = false;
        }
        /// <summary>
        /// Clears the drag state without moving the thumb.
        /// </summary>
        public void ResetScrollPointerState()
        {
            _isScrollDown = false;
            _isScrollMoved = false;
        }

        /// <summary>
        /// Centres the thumb on the pointer's data X and keeps its width; for Xi 20, Xj 40 and
        /// pointer X 50 the thumb becomes 40–60. The axis itself is updated later by the timer.
        /// </summary>
        private void MoveScrollBarThumb(LiveChartsCore.Kernel.Events.PointerCommandArgs args)
        {
            var position = ((ICartesianChartView)args.Chart).ScalePixelsToData(args.PointerPosition);

            // Only x is accepted
            var width = ScrollThumbs[0].Xj - ScrollThumbs[0].Xi;
            ScrollThumbs[0].Xi = position.X - width / 2;
            ScrollThumbs[0].Xj = position.X + width / 2;

            _minLimit = ScrollThumbs[0].Xi;
            _maxLimit = ScrollThumbs[0].Xj;

            // Only one timer is pending at a time. Moves during the lapse just overwrite
            // _minLimit/_maxLimit, so a fast drag applies one axis update per lapse using the
            // latest range.
            if (timerScrool == null)
                timerScrool = new Timer(ToDoAfterScrollTimer, null, timeLapseToScroll, Timeout.Infinite);
        }
        private Timer timerScrool = null;
        /// <summary>
        /// Runs once on a timer thread after timeLapseToScroll. Clearing the field first lets the
        /// next thumb move start a new timer.
        /// </summary>
        private void ToDoAfterScrollTimer(object timerState)
        {
            timerScrool = null;

            Axes[0][0].MinLimit = _minLimit;
            Axes[0][0].MaxLimit = _maxLimit;
        }

        /// <summary>
        /// Latest thumb range waiting for the timer; null until the thumb is first moved.
        /// </summary>
        private double? _minLimit = null;
        private double? _maxLimit = null;

        // IRunDiffractogramTarget implementation
        bool IRunDiffractogramTarget.ShowPhases => ShowPhases;
        /// <summary>
        /// These explicit interface members expose the overlay flags read-only to
        /// IRunDiffractogramTarget callers.
        /// </summary>
        bool IRunDiffractogramTarget.ShowBackgrounds => ShowBackgrounds;
        bool IRunDiffractogramTarget.ShowReflections => ShowReflections;
        bool IRunDiffractogramTarget.ShowWhite => ShowWhite;
    }
}
