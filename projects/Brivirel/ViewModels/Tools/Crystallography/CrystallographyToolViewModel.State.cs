/*
 * Builds the tool in a fixed order: dependencies first, then the fault subject, disposables and
 * scheduler, then the pages and coordinators, starting values, commands, the Create methods, and
 * last the subscriptions that feed edits into StartRead. Each step uses what the steps before it
 * set, so moving a line up can reach a field or command that is still unset. The pages, the
 * symmetry coordinator, the animation coordinator and every read share one engine gate and one
 * fault subject. The ReadRequest record is compared against the last request started, which is how
 * a repeated typed request starts nothing.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BaseLibrary;
using Brivirel.Business.Crystals;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Library;
using ReactiveUI;
using UiThread = BaseLibrary.IUIThreadServices;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   using Brivirel.ViewModels.Results.Structure;

   public sealed partial class CrystallographyToolViewModel
   {
      /// <summary>
      /// Dependencies that are not supplied come from the container, then from a default instance; the UI thread
      /// service has no default.
      /// </summary>
      public CrystallographyToolViewModel(
         global::Pelrenia.CIF.ICellInscriptionReader? reader = null,
         ICrystalPresetCatalog? catalog = null,
         ICrystallographyStatePersistenceService? persistence = null,
         UiThread? ui = null,
         IScheduler? throttleScheduler = null,
         ElmeVex.IDialogService? dialog = null,
         EvroMex.ICopyTextClipboard? clipboard = null,
         IActiveWorkInscriptionHost? activeWork = null,
         CrystallographyEngineGate? engineGate = null,
         global::Pelrenia.CIF.ISpaceGroupExplorer? explorer = null,
         CrystalEntrySources? sources = null,
         Brivirel.ViewModels.Tools.Selection.ISelectionLoadFactory? selectionLoads = null,
         ICrystalPresetDisplacementInspector? displacementInspector = null)
      {
         var container = BaseLibrary.DependencyInjection.Locator.ConstantContainer;
         // The reader has no default; when neither the argument nor the container gives one, it
         // stays null and ReadAsync puts "The engine reader is not available." in the diagnostics
         // instead of reading.
         this.reader = reader ?? container.Resolve<global::Pelrenia.CIF.ICellInscriptionReader>();
         this.catalog = catalog ?? container.Resolve<ICrystalPresetCatalog>() ?? new CrystalPresetCatalog();
         this.persistence = persistence ?? container.Resolve<ICrystallographyStatePersistenceService>() ?? new CrystallographyStatePersistenceService();
         this.ui = ui ?? container.Resolve<UiThread>() ?? throw new ArgumentNullException(nameof(ui));
         this.dialog = dialog ?? container.Resolve<ElmeVex.IDialogService>();
         this.clipboard = clipboard ?? container.Resolve<EvroMex.ICopyTextClipboard>();
         // The active work has no container or default; null leaves LoadFromActiveWorkCommand
         // disabled and its tip saying there is no work.
         this.activeWork = activeWork;
         this.engineGate = engineGate ?? new CrystallographyEngineGate();
         this.sources = sources ?? new CrystalEntrySources();
         objOptions = Viewer3D.ObjReadOptions.Default;
         faults = new();
         disposables = [];
         stopSearch = new();

         // Typing, the selection loads and the saves all wait on this scheduler, so a test scheduler drives them.
         IScheduler scheduler = throttleScheduler ?? TaskPoolScheduler.Default;
         // CreateSelection passes ui, faults and ConfirmReplaceAsync on, so it must come after
         // they are assigned; adding it to disposables lets Closing stop its watchers.
         selection = CreateSelection(scheduler, selectionLoads);
         disposables.Add(selection);

         Diagnostics = [];
         Entries = [];
         Presets = this.catalog.Listing;
         Radiations = RadiationOption.All;
         Searcher = new CrystallographicSearcherViewModel();
         // FallbackExportFolder is a lambda, so ImagesFolder is read at export time, after
         // SetAppState may have given a user folder.
         Structure = new CrystalStructureViewModel { ExportName = Title, FallbackExportFolder = () => ImagesFolder };
         StructureWindow = new Brivirel.ViewModels.Base.DetachToWindowViewModel();

         // The symmetry pages see the same engine gate as the reads, so the engine runs one job at a time.
         explorer ??= container.Resolve<global::Pelrenia.CIF.ISpaceGroupExplorer>() ?? new global::Pelrenia.CIF.SpaceGroupExplorer(this.reader);
         SpaceGroupPage = new SpaceGroupPageViewModel(this.clipboard);
         OperationsPage = new SymmetryOperationsPageViewModel(this.clipboard);
         WyckoffPage = new WyckoffPositionsPageViewModel(this.clipboard);
         ConditionsPage = new ReflectionConditionsPageViewModel(explorer, this.engineGate, this.ui, scheduler, this.clipboard);
         // SettingsPage gets UseInEditorAsync, so its transformed Cell goes through
         // ConfirmReplaceAsync and SetText, with any earlier ", transformed to" suffix cut from
         // the label.
         SettingsPage = new SettingTransformationsPageViewModel(explorer, this.engineGate, this.ui, UseInEditorAsync, this.clipboard);
         // OnSymmetryShown fills the space group and setting boxes quietly each time a snapshot is
         // shown, so showing one loads nothing.
         symmetry = new CrystallographySymmetryCoordinator(explorer, this.engineGate, this.ui, faults.OnNext,
            [SpaceGroupPage, OperationsPage, WyckoffPage, ConditionsPage, SettingsPage], OnSymmetryShown);
         animation = new CrystallographyAnimationCoordinator(this.reader, this.engineGate, objOptions);

         BondRows = [];
         RowsSelectedInDrawing = [];
         // WorkCells and SettingChoices start empty, not null, so the bound combo boxes and the
         // Count checks always have a list.
         WorkCells = [];
         SettingChoices = [];
         PowderPackingFraction = 1;
         SelectedRadiation = RadiationOption.Default;
         // With 30, TwoThetasWith gives 20, 30, 40, 60, 80, 100, 120, 140 for the first read.
         TwoTheta = DefaultTwoTheta;
         SearchCod = SearchMyCrystals = true;
         // loadedText starts empty, so this empty text compares equal to it and the first
         // UpdateEdited marks nothing edited.
         CellText = string.Empty;
         SourceLabel = string.Empty;
         UpdateEdited();

         LoadPresetCommand = ReactiveCommand.CreateFromTask(LoadSelectedPresetAsync, this.WhenAnyValue(x => x.SelectedPreset).Select(p => p is not null));
         // These search one source without filters and with no cancellation token; Stop cannot
         // cancel them, but it raises the ticket, so their results are dropped.
         SearchMyCrystalsCommand = ReactiveCommand.CreateFromTask(() => SearchAsync(CrystalSourceKind.MyCrystals));
         SearchCodCommand = ReactiveCommand.CreateFromTask(() => SearchAsync(CrystalSourceKind.Cod));
         LoadEntryCommand = ReactiveCommand.CreateFromTask(LoadSelectedEntryAsync, this.WhenAnyValue(x => x.SelectedEntry).Select(e => e is not null));
         ResetCommand = ReactiveCommand.CreateFromTask(ResetAsync);
         RestoreDefaultViewCommand = ReactiveCommand.Create(RestoreDefaultView);
         CopyInscriptionCommand = ReactiveCommand.Create(CopyInscription);
         FocusStructureCommand = ReactiveCommand.Create(() => { StructureFocused = true; });
         ExitStructureFocusCommand = ReactiveCommand.Create(() => { StructureFocused = false; });
         // SelectedRows expands the chosen rows to every row of the same bond, so removing or
         // restoring acts on the whole bond.
         DeleteFromDrawingCommand = ReactiveCommand.Create(() => Drawing.RemoveBondRows([.. SelectedRows()]), this.WhenAnyValue(x => x.CanDeleteFromDrawing));
         RestoreToDrawingCommand = ReactiveCommand.Create(() => Drawing.RestoreBondRows([.. SelectedRows()]), this.WhenAnyValue(x => x.CanRestoreToDrawing));
         OpenModelCommand = ReactiveCommand.CreateFromTask(OpenModelAsync);
         CancelModelCommand = ReactiveCommand.Create(CancelModelRead, this.WhenAnyValue(x => x.IsReadingModel));
         CloseModelCommand = ReactiveCommand.Create(CloseModel);
         OpenAnimationCommand = ReactiveCommand.CreateFromTask(OpenAnimationAsync);
         OpenAnimationFolderCommand = ReactiveCommand.CreateFromTask(OpenAnimationFolderAsync);

         // These calls set SearchCommand, StopSearchCommand, ClearSearchCommand,
         // LoadFromActiveWorkCommand and PresetChoices, which Faults and the view need; nothing
         // may read them before the constructor ends.
         CreateSearch();
         CreateActiveWork();
         CreateSelectionLoad();
         CreateSpaceGroupChoice(scheduler);
         CreateCustomizationPersistence(scheduler);
         // CreatePresetChoices subscribes to SelectedPreset, which reports its current value at
         // once, so the choice list is synced before the first load.
         CreatePresetChoices(displacementInspector ?? container.Resolve<ICrystalPresetDisplacementInspector>());

         // The drawing answers removals and selections in its own time; the rows follow it.
         disposables.Add(Drawing.BondDrawingChanged.Subscribe(_ => RefreshDrawn()));
         disposables.Add(Drawing.SelectedBondRows.Subscribe(rows => RowsSelectedInDrawing = rows));

         // Typing marks the text edited at once and reads it once it has been quiet for ReadDelay; the powder,
         // radiation and angle read it again at once. Reads that repeat the last request start nothing.
         disposables.Add(this.WhenAnyValue(x => x.CellText).Skip(1).Subscribe(_ => UpdateEdited()));
         // After SetText reads a preset with fromTyping false, this throttled change arrives half
         // a second later with the same text and settings, equals lastStarted and starts nothing;
         // the fraction, radiation and angle are taken on the UI thread when the read starts.
         disposables.Add(this.WhenAnyValue(x => x.CellText).Skip(1).Throttle(ReadDelay, scheduler)
            .Subscribe(text => _ = this.ui.RunOnUIThreadAsync(() => StartRead(text, PowderPackingFraction, SelectedRadiation, TwoTheta, fromTyping: true))));
         // A change of fraction, radiation or angle reads the current text at once, without the
         // throttle; Skip(1) drops the values present at subscription, set just above.
         disposables.Add(this.WhenAnyValue(x => x.PowderPackingFraction, x => x.SelectedRadiation, x => x.TwoTheta, (fraction, radiation, angle) => (fraction, radiation, angle)).Skip(1)
            .Subscribe(v => StartRead(CellText, v.fraction, v.radiation, v.angle, fromTyping: true)));
      }

      // What a read was started with, so typing that repeats it starts no new read.
      private sealed record ReadRequest(string Text, double Fraction, RadiationOption Radiation, double TwoTheta);

      // What a newly read structure restores: its identity, the general view, its own view and the startup state.
      private sealed record CustomizationRestore(string Identity, CrystallographyViewChoices View, CrystallographyStructureCustomization? Specific, CrystallographyCustomizations? Startup);
   }
}
