/*
 * Maps view models to Avalonia controls as a data template. Match admits only ViewModelBase
 * instances, and Build then tests the object against a fixed chain of type checks to pick a view.
 * Some views are kept in fields and handed back on later calls, so returning to that page shows
 * the same control; every other view is created fresh on each call. When no check matches, the
 * type's full name is rewritten and resolved by reflection, with a "Not Found" text block as the
 * last resort. ResetAllViews and ResetDiffractogram clear cached fields so that the next Build
 * creates new instances.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.VisualTree;
using Brivirel.Business.Main;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Diffractogram;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.ViewModels.Files;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Main;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Results.Reflection;
using Brivirel.ViewModels.Results.Structure;
using Brivirel.ViewModels.Pelrenia;
using Brivirel.ViewModels.Tools;
using Brivirel.ViewModels.Tools.Crystallography;
using Brivirel.ViewModels.Tools.CrystalDefects;
using Brivirel.ViewModels.Tools.Diffractometer;
using Brivirel.ViewModels.Tools.Diffractometer.Options;
using Brivirel.ViewModels.Works;
using Brivirel.Views.Diffractogram;
using Brivirel.Views.DiffractogramProcessing;
using Brivirel.Views.Files;
using Brivirel.Views.Library;
using Brivirel.Views.Main;
using Brivirel.Views.ModelInsertion;
using Brivirel.Views.Results;
using Brivirel.Views.Results.Reflection;
using Brivirel.Views.Pelrenia;
using Brivirel.Views.Tools;
using Brivirel.Views.Tools.Diffractometer;
using Brivirel.Views.Works;
using System;


namespace Brivirel
{
    /// <summary>
    /// Locates the correct Views based ib the Datatype of the ViewModel implemented
    /// </summary>
    public class ViewLocator : IDataTemplate
    {
        #region Cached Views

        /// <summary>
        /// Each of these fields holds a view created on the first Build for its view model type and
        /// returned on later calls; null means nothing is cached yet.
        /// </summary>
        private HomeView HomeV;
        private LibraryView LibraryV;
        private LibraryWorksView LibraryWorksV;
        private LibraryMyCrystalsView LibraryMyCrystalsV;
        /// <summary>
        /// Besides Build's own caching, the charts branch can overwrite this with the host found
        /// above the cached charts view.
        /// </summary>
        private PelreniaView PelreniaV;
        /// <summary>
        /// Reused only while it still sits inside the cached PelreniaView; the charts branch drops
        /// it when its host no longer matches.
        /// </summary>
        private PelreniaChartsView PelreniaChartsV;
        private DiffractogramView DiffractogramV;
        private DiffractogramProcessingView DiffractogramProcessingV;
        private ToolsView ToolsV;
        private FilesView FilesV;
        private FilesListView FilesListV;
        private SettingsView SettingsV;
        private HelpPageView HelpPageV;
        /// <summary>
        /// Neither HomeV nor HelpPageV is cleared by ResetAllViews, so those two views outlive a
        /// reset.
        /// </summary>
        private MainView MainV;

        #endregion
        #region Methods

        /// <summary>
        /// Builds the view based on the view model values
        /// </summary>
        /// <param name="data">Object to be built</param>
        /// <returns>if it finds the View based on the ViewModel type it will return it otherwise it will give a "Not found message"</returns>
        public Control Build(object? data)
        {
            // Because "is" also matches derived types, the first matching check wins. A view model
            // deriving from another listed type goes to whichever check comes earlier, so
            // reordering these lines can change which view is built.
            if (data is TileViewModel) { return new TileView(); }

            if (data is TilePropertiesViewModel) { return new TilePropertiesView(); }

            if (data is FlyoutToMoveViewModel) { return new FlyoutToMoveView(); }

            if (data is LibraryMyCrystalsPropertiesViewModel) { return new LibraryMyCrystalsPropertiesView(); }

            if (data is ConfirmWorkToImportViewModel) { return new ConfirmWorkToImportView(); }

            if (data is AtomToShowViewModel) { return new AtomToShowView(); }

            // "??=" returns the stored LibraryView and creates and stores one only while the field
            // is null, so each call after the first gets the same instance.
            if (data is LibraryViewModel) { return LibraryV ??= new LibraryView(); }

            if (data is LibraryWorksViewModel) { return LibraryWorksV ??= new LibraryWorksView(); }

            if (data is LibraryMyCrystalsViewModel) { return LibraryMyCrystalsV ??= new LibraryMyCrystalsView(); }

            // Dialog, preview and trash views are not cached, so each Build gives a new control
            // with no state left from an earlier one.
            if (data is NewWorkDialogViewModel) { return new NewWorkDialogView(); }

            if (data is ModelInsertionPreviewViewModel) { return new ModelInsertionPreviewView(); }

            if (data is LibraryTrashViewModel) { return new LibraryTrashView(); }

            // The home view is cached like the library views, but no reset method clears it.
            if (data is HomeViewModel) { return HomeV ??= new HomeView(); }

            if (data is RunHistoryStripViewModel) { return new RunHistoryStripView(); }

            if (data is RunBarViewModel) { return new RunBarView(); }

            if (data is StatusBarViewModel) { return new StatusBarView(); }

            if (data is AgentActivityViewModel) { return new AgentActivityView(); }

            // This may return a host that the charts branch adopted from the visual tree rather
            // than one created here.
            if (data is PelreniaViewModel) { return PelreniaV ??= new PelreniaView(); }

            if (data is PelreniaEditorViewModel) { return new PelreniaEditorView(); }

            if (data is TelcharOptionsViewModel) { return new TelcharOptionsView(); }

            // The charts view is cached, but it must belong to the PelreniaView currently in use.
            if (data is PelreniaChartsViewModel)
            {
                // The host check runs only when a charts view was already cached; on the first
                // call it is skipped and a new charts view is created.
                if (PelreniaChartsV != null)
                {
                    // Walks up the visual parents; if the charts view is not attached to any
                    // PelreniaView, the result is null and the cache is left unchanged.
                    PelreniaView? ownerView = PelreniaChartsV.FindAncestorOfType<PelreniaView>();
                    if (ownerView != null)
                    {
                        // If no PelreniaView is cached yet, the host found in the tree is adopted.
                        // If the host differs from the cached one, the charts view is dropped so
                        // that a fresh one is created for the new host, and that host becomes the
                        // cached one.
                        if (PelreniaV == null) { PelreniaV = ownerView; }
                        else if (PelreniaV != ownerView) { PelreniaChartsV = null; PelreniaV = ownerView; }
                    }
                }
                // Example: the cached charts view sits in host A while PelreniaV holds host B. The
                // charts field is cleared and PelreniaV becomes A, so this line creates and caches
                // a new charts view.
                return PelreniaChartsV ??= new PelreniaChartsView();
            }

            if (data is PelreniaTerminalErrorViewModel) { return new PelreniaTerminalErrorView(); }

            if (data is DiffractogramViewModel) { return DiffractogramV ??= new DiffractogramView(); }

            if (data is DiffractogramProcessingViewModel) { return DiffractogramProcessingV ??= new DiffractogramProcessingView(); }

            if (data is ToolsViewModel) { return ToolsV ??= new ToolsView(); }

            if (data is DiffractometerToolViewModel) { return new DiffractometerToolView(); }

            if (data is CrystallographyToolViewModel) { return new CrystallographyToolView(); }

            if (data is CrystalDefectsToolViewModel) { return new CrystalDefectsToolView(); }

            // Type names are fully qualified here and are not taken from the using directives.
            if (data is Brivirel.ViewModels.Tools.DiffractionSimulator.DiffractionSimulatorViewModel) { return new Brivirel.Views.Tools.DiffractionSimulatorView(); }

            if (data is SpaceGroupPageViewModel) { return new SpaceGroupPageView(); }

            if (data is SymmetryOperationsPageViewModel) { return new SymmetryOperationsPageView(); }

            if (data is WyckoffPositionsPageViewModel) { return new WyckoffPositionsPageView(); }

            if (data is ReflectionConditionsPageViewModel) { return new ReflectionConditionsPageView(); }

            if (data is SettingTransformationsPageViewModel) { return new SettingTransformationsPageView(); }

            // The diffractometer option pages are created fresh each time; none is cached.
            if (data is GoniometerOptionsViewModel) { return new GoniometerOptionsView(); }

            if (data is SourceOptionsViewModel) { return new SourceOptionsView(); }

            if (data is IncidentOpticsOptionsViewModel) { return new IncidentOpticsOptionsView(); }

            if (data is SampleOptionsViewModel) { return new SampleOptionsView(); }

            if (data is DiffractedOpticsOptionsViewModel) { return new DiffractedOpticsOptionsView(); }

            if (data is DetectorOptionsViewModel) { return new DetectorOptionsView(); }

            if (data is ScanOptionsViewModel) { return new ScanOptionsView(); }

            if (data is SollerOptionsViewModel) { return new SollerOptionsView(); }

            if (data is MonochromatorOptionsViewModel) { return new MonochromatorOptionsView(); }

            if (data is InstrumentalToolViewModel) { return new InstrumentalToolView(); }

            if (data is DenoiseToolViewModel) { return new DenoiseToolView(); }

            if (data is BackgroundToolViewModel) { return new BackgroundToolView(); }

            if (data is KStripToolViewModel) { return new KStripToolView(); }

            if (data is PeakDetectionToolViewModel) { return new PeakDetectionToolView(); }

            if (data is ProfileFitToolViewModel) { return new ProfileFitToolView(); }

            if (data is SearchMatchToolViewModel) { return new SearchMatchToolView(); }

            // A processing step view model is shown by its header view, not by a view whose name
            // matches the type.
            if (data is ProcessingStepViewModel) { return new ProcessingStepHeaderView(); }

            // The files page and its list are cached, but the chart, image and text views below
            // are recreated on each call.
            if (data is FilesViewModel) { return FilesV ??= new FilesView(); }

            if (data is FilesListViewModel) { return FilesListV ??= new FilesListView(); }

            if (data is FilesChartViewModel) { return new FilesChartView(); }

            if (data is FilesImageViewModel) { return new FilesImageView(); }

            if (data is FilesTextViewModel) { return new FilesTextView(); }

            // Settings and help pages are cached; only SettingsV is cleared by ResetAllViews.
            if (data is SettingsViewModel) { return SettingsV ??= new SettingsView(); }

            if (data is HelpPageViewModel) { return HelpPageV ??= new HelpPageView(); }

            if (data is ResultsObjectsGeneralViewModel) { return new ResultsObjectsGeneralView(); }

            if (data is ResultsCellViewModel) { return new ResultsCellView(); }

            if (data is ResultsDataViewModel) { return new ResultsDataView(); }

            if (data is ResultsExperimentalViewModel) { return new ResultsExperimentalView(); }

            if (data is ResultsMainViewModel) { return new ResultsMainView(); }

            if (data is ResultsCorrelationViewModel) { return new ResultsCorrelationView(); }

            if (data is ResultsPlausibilityViewModel) { return new ResultsPlausibilityView(); }

            if (data is ResultsCompareViewModel) { return new ResultsCompareView(); }

            if (data is ResultsGainMapViewModel) { return new ResultsGainMapView(); }

            if (data is ResultsHistoryViewModel) { return new ResultsHistoryView(); }

            if (data is ResultsMicrostructureViewModel) { return new ResultsMicrostructureView(); }

            if (data is ResultsBondsViewModel) { return new ResultsBondsView(); }

            if (data is ResultsPhaseGeneralViewModel) { return new ResultsPhaseGeneralView(); }

            if (data is ResultsPhaseViewModel) { return new ResultsPhaseView(); }

            if (data is Results3DImageViewModel) { return new Results3DImageView(); }

            if (data is CrystalStructureViewModel) { return new CrystalStructureView(); }

            if (data is ResultsChartViewModel) { return new ResultsChartView(); }

            if (data is ReflectionExplorerViewModel) { return new ReflectionExplorerView(); }

            if (data is ResultsImageStageViewModel) { return new ResultsImageStageView(); }

            if (data is ResultsReflectionViewModel) { return new ResultsReflectionView(); }

            // This check comes after the more specific Results view models, so any of them
            // deriving from ResultsViewModel still reaches its own view first.
            if (data is ResultsViewModel) { return new ResultsView(); }

            if (data is FlyoutReflectionsToPelreniaViewModel) { return new FlyoutReflectionsToPelreniaView(); }

            if (data is CrystalInfoCardViewModel) { return new CrystalInfoCardView(); }

            // The main view is the last cached mapping; ResetAllViews clears it, so the next Build
            // creates a new one.
            if (data is MainViewModel) { return MainV ??= new MainView(); }

            // This is the fallback when no explicit mapping matches. Every "ViewModel" in the full
            // name is replaced, namespace included. For example, Brivirel.ViewModels.X.FooViewModel
            // becomes Brivirel.Views.X.FooView. Build relies on Match having admitted only
            // ViewModelBase instances, so data is not null here.
            string name = data.GetType().FullName!.Replace("ViewModel", "View");
            // This overload searches the calling assembly and the core library and returns null
            // rather than throwing when the name does not resolve.
            Type? type = Type.GetType(name);

            if (type != null)
            {
                // The resolved type needs a public parameterless constructor, and the cast throws
                // if it is not a Control.
                return (Control)Activator.CreateInstance(type)!;
            }
            // The text block shows the rewritten name that failed to resolve, which tells which
            // view class was looked for.
            return new TextBlock { Text = "Not Found: " + name };
        }

        /// <summary>
        /// Checks if the object implements the ViewModelBase class
        /// </summary>
        /// <param name="data">Object to check</param>
        /// <returns>True if it implements the ViewModelBase class, false otherwise</returns>
        public bool Match(object? data)
        {
            // Called by the template system to decide whether Build applies; a null object or any
            // non-ViewModelBase object yields false, so Build never sees either.
            return data is ViewModelBase;
        }


        /// <summary>
        /// After this, each cleared type gets a new view on its next Build. Clearing PelreniaV and
        /// PelreniaChartsV together avoids a stale host in the charts check.
        /// </summary>
        public void ResetAllViews()
        {
            LibraryV = null;
            LibraryWorksV = null;
            LibraryMyCrystalsV = null;
            PelreniaV = null;
            PelreniaChartsV = null;
            DiffractogramV = null;
            DiffractogramProcessingV = null;
            ToolsV = null;
            FilesV = null;
            FilesListV = null;
            SettingsV = null;
            MainV = null;
        }

        /// <summary>
        /// Only the diffractogram view is dropped; every other cached view is kept, so the next
        /// DiffractogramViewModel gets a new control while the rest of the UI stays as it was.
        /// </summary>
        public void ResetDiffractogram()
        {
            DiffractogramV = null;
        }

        #endregion
    }
}
