/*
 * Keeps an editor pane in step with a work's inscription file, whose path is the active work
 * folder joined with either the custom file name or the default one. When a work becomes active,
 * the file is read into the editor document. Typed changes are queued and written after two quiet
 * seconds. Changes the Pelrenia agent makes on disk arrive through an InscriptionSyncController
 * and are reloaded, held as a conflict for the user to settle, or ignored. Editing commands take
 * the selection or caret offset, run the text services over the document text, write the result
 * back through the editor document and then restore caret and focus. Display settings are mirrored
 * into a PelreniaEditToXML object, and the view hears about caret, selection, theme and focus
 * through single-letter InteractionInvoke codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Business.Files;
using Brivirel.Models.Basic;
using Brivirel.Models.Job;
using Brivirel.Models.ToXML;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.Binding;
using Pelrenia.Agent.Knowledge;
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic;
using Pelrenia.Workspace;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;

namespace Brivirel.ViewModels.Pelrenia;

[ReactiveClass]
public partial class PelreniaEditorViewModel : ViewModelPageBase, IRunEditor, IModelEditTarget
{
    /// <summary>
    /// Every read and write of the editor text goes through this document. It is set only by the
    /// full constructor, so members that dereference it with the null-forgiving operator assume
    /// that constructor ran.
    /// </summary>
    private IAvaloniaEditDocumentBusiness? documentEditor;
    private readonly IPelreniaTextServices? pelreniaTextServices;
    /// <summary>
    /// Assigned once in the constructor, where it is created and handed to the text services.
    /// </summary>
    private readonly CancelTextOperation? cancelPelreniaTextOperation;
    private readonly IRunStopper? runStopper;
    private readonly IObjectHelpService? objectHelp;
    private readonly IPelreniaManualOpener? manualOpener;
    private readonly IExperimentalDataFilesProvider? experimentalDataFilesProvider;
    private readonly ITelcharWorkOptionsService? telcharWorkOptionsService;
    private readonly IObjectsReloader? objectsReloader;
    /// <summary>
    /// Holds the path and text of the loaded inscription file. Its current path is the one every
    /// save request and save turn is checked against.
    /// </summary>
    private IFileTXTIO? SinFileManager;
    private IPelreniaEditorToPelrenia? pelreniaEditorToPelrenia;

    /// <summary>
    /// Shown in ExternalChangeNotice after the editor takes the agent's text from disk.
    /// </summary>
    public const string ReloadedNotice = "Inscription updated by the Pelrenia agent. Ctrl+Z brings back the previous text.";
    /// <summary>
    /// Shown in ExternalChangeNotice and raised as a warning while editor text and disk text are in
    /// conflict.
    /// </summary>
    public const string ConflictNotice = "The Pelrenia agent changed the model while you were editing it. Automatic saving is paused until you choose.";

    /// <summary>
    /// True while SetNewWorkActive loads a work. Meanwhile re-entry returns early, the autosave
    /// stream drops the text changes the load causes, external changes are skipped and agent
    /// highlights wait.
    /// </summary>
    private bool changingWorkActive;
    /// <summary>
    /// Set by SaveCurrentDocumentText before a synchronous save and cleared when PelreniaFileSave
    /// finishes. While it is set, the throttled autosave does not start its own save.
    /// </summary>
    private bool isSavingPelreniaTextSync;
    /// <summary>
    /// The FilePelrenia value recorded at the end of the last load. EnsureWorkDocumentAsync
    /// compares it, ignoring case, with the current path to decide whether a reload is needed.
    /// </summary>
    private string? loadedWorkFile;
    /// <summary>
    /// The document text right after ApplyModelEdit. TryUndoModelEdit undoes only while the
    /// document still equals it exactly.
    /// </summary>
    private string? lastModelEditResult;
    /// <summary>
    /// A highlight request that waits until the pane shows the inscription text the agent wrote.
    /// </summary>
    private (string Inscription, EditorLineRange Lines)? pendingAgentHighlight;
    /// <summary>
    /// The document text at the moment a highlight was applied. Text changes that stay the same
    /// text by InscriptionReloadPolicy.SameText keep the highlight.
    /// </summary>
    private string? lastAgentHighlightText;
    /// <summary>
    /// True only inside SaveBeforeLeavingWork. It lets a save go ahead during a conflict and is
    /// passed as force to the synchronous save turn.
    /// </summary>
    private bool leavingWork;
    /// <summary>
    /// The background save turn in flight. An autosave starts a new save loop only when this is
    /// null or completed.
    /// </summary>
    private Task<(InscriptionWriteOutcome? Outcome, InscriptionSaveRequest? Request)>? SaveSinTask;
    /// <summary>
    /// The line-ending-corrected text last loaded from disk. Text changes equal to it are treated
    /// as the echo of that reload and do not clear the notice or the highlight.
    /// </summary>
    private string? lastAppliedExternalText;

    /// <summary>
    /// Replaced in the full constructor with one built from the watcher, presence and write gate,
    /// so even the parameterless instance holds an object here.
    /// </summary>
    private InscriptionSyncController inscriptionSync = new(null, null, null);
    /// <summary>
    /// Carries changes replayed after Pelrenia stops. It is merged with live changes so both reach
    /// OnExternalInscriptionChange on the main thread.
    /// </summary>
    private readonly Subject<ExternalInscriptionChange> deferredInscriptionChanges = new();
    /// <summary>
    /// Tracks what is requested and what is saved: Request records text and path, TakeTurn hands
    /// out the next write for a path, and Reset is called with the text just placed in the editor
    /// after a load or reload.
    /// </summary>
    private readonly InscriptionSaveQueue saveQueue = new();
    /// <summary>
    /// Serializes RunSaveTurn between thread-pool turns and synchronous saves, so a request is
    /// taken and written by one turn at a time.
    /// </summary>
    private readonly System.Threading.Lock turnLock = new();

    /// <summary>
    /// Null when there is no AppState or the work folder is blank. For example, folder "C:\w" with
    /// no custom file gives Path.Combine("C:\w", BrivirelStatic.PelreniaFileName).
    /// </summary>
    private string? FilePelrenia =>
        AppState != null && !string.IsNullOrWhiteSpace(AppState.FolderWorkActive)
            ? System.IO.Path.Combine(AppState.FolderWorkActive,
                string.IsNullOrWhiteSpace(AppState.CustomFileActive)
                    ? BrivirelStatic.PelreniaFileName
                    : AppState.CustomFileActive)
            : null;

    /// <summary>
    /// Fed only by the document's text callback set in the constructor. It drives command
    /// enablement and the autosave pipeline.
    /// </summary>
    private readonly Subject<string?> ChangeDocumentText = new();

    /// <summary>
    /// A typed view of the base's ToXMLBase. The as cast yields null if the base holds another
    /// type.
    /// </summary>
    protected PelreniaEditToXML? ToXML { get => ToXMLBase as PelreniaEditToXML; set => ToXMLBase = value; }

    [Reactive]
    public partial bool IsWordWrap { get; set; }

    [Reactive]
    public partial bool IsShowLineNumbers { get; set; }

    [Reactive]
    public partial bool IsShowTextSigns { get; set; }

    [Reactive]
    public partial bool IsShowCharts { get; set; }

    [Reactive]
    public partial bool IsShowTerminal { get; set; }

    [Reactive]
    public partial bool IsAutoAdjustFormat { get; set; }

    [Reactive]
    public partial int SelectedIndexTheme { get; set; }

    /// <summary>
    /// This is an index into _zoomList, not a percentage. The Zoom subscription in ReactiveCreate
    /// corrects out-of-range values and derives FontSize from it.
    /// </summary>
    [Reactive]
    public partial int Zoom { get; set; }

    [Reactive]
    public partial bool HasBackground { get; set; }

    [Reactive]
    public partial bool IsShowCodeCompletion { get; set; }

    [Reactive]
    public partial bool IsShowDeclarationTooltip { get; set; }

    [Reactive]
    public partial bool IsShowBlockBackground { get; set; }

    [Reactive]
    public partial bool IsShowBlockGuides { get; set; }

    public IAvaloniaEditDocumentBusiness? DocumentEditor => documentEditor;

    public IObservable<string?> DocumentTextChanges =>
        ChangeDocumentText.AsObservable();

    [Reactive]
    public partial bool IsEditorEnable { get; set; }

    [Reactive]
    public partial bool IsEditorReadOnly { get; set; }

    [Reactive]
    public partial int EditorTheme { get; set; }

    [Reactive]
    public partial bool GotFocus { get; set; }

    /// <summary>
    /// The caret offset, where -1 means no caret is known. Commands fall back to it when there is
    /// no selection, and each change is pushed to the view with code 'O'.
    /// </summary>
    [Reactive]
    public partial int OffSet { get; set; }

    /// <summary>
    /// The selection the view reports as offset and length. It is null when none is reported.
    /// </summary>
    [Reactive]
    public partial (int offSet, int Length)? SelectionToViewModel { get; set; }

    /// <summary>
    /// Pushing a value here selects that range in the view: it becomes SelectionToView on the main
    /// thread and is sent with code 'S'.
    /// </summary>
    private Subject<(int offSet, int Length)> ChangeSelectionToView = new();
    private ObservableAsPropertyHelper<(int offSet, int Length)> selectionToView = ObservableAsPropertyHelper<(int offSet, int Length)>.Default();

    public (int offSet, int Length) SelectionToView => selectionToView.Value;

    [Reactive]
    public partial double FontSize { get; set; }

    /// <summary>
    /// The font size at 100% zoom. FontSize is this times the zoom percentage over 100, so index 8
    /// (100) gives 12 and index 10 (120) gives 14.4.
    /// </summary>
    private double FontSizeDefault = 12;
    private double[] _zoomList = new double[]
    {
        20,
        30,
        40,
        50,
        60,
        70,
        80,
        90,
        100,
        110,
        120,
        130,
        140,
        150,
        160,
        170,
        180,
        190,
        200,
        300,
        400,
        500
    };
    public double[] ZoomList => _zoomList;

    /// <summary>
    /// Filled in SetInitialValues: the three default names first, then the TextMate theme names.
    /// </summary>
    public string[]? SyntaxThemes { get; set; }

    // UI logic
    public ReactiveCommand<Unit, Unit> UndoCommand { get; }
    /// <summary>
    /// Undo and Redo are enabled only while the document can undo or redo and editing is not
    /// locked.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RedoCommand { get; }
    public ReactiveCommand<Unit, Unit> CommentCommand { get; }
    public ReactiveCommand<Unit, Unit> UncommentCommand { get; }
    public ReactiveCommand<Unit, Unit> IncreaseIndentCommand { get; }
    public ReactiveCommand<Unit, Unit> DecreaseIndentCommand { get; }
    public ReactiveCommand<Unit, Unit> AdjustIndentCommand { get; }
    public ReactiveCommand<Unit, Unit> FormatCommand { get; }
    public ReactiveCommand<Unit, Unit> FixAllDecimalCommand { get; }
    public ReactiveCommand<Unit, Unit> FixDecimalInLineCommand { get; }
    public ReactiveCommand<Unit, Unit> FitFixDecimalCommand { get; }
    public ReactiveCommand<Unit, Unit> FitFixDecimalOneByOneCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetLayoutCommand { get; }
    public ReactiveCommand<Unit, Unit> TelcharOptionsCommand { get; }

    /// <summary>
    /// Mirrors inscriptionSync.HasConflict after every external change. It enables
    /// LoadExternalVersionCommand and KeepEditorTextCommand and disables
    /// DismissExternalChangeNoticeCommand.
    /// </summary>
    [Reactive]
    public partial bool HasPendingExternalConflict { get; set; }

    [Reactive]
    public partial string? ExternalChangeNotice { get; set; }

    public ReactiveCommand<Unit, Unit> LoadExternalVersionCommand { get; }
    public ReactiveCommand<Unit, Unit> KeepEditorTextCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissExternalChangeNoticeCommand { get; }

    [Reactive]
    public partial bool IsRunInProgress { get; set; }

    /// <summary>
    /// True while the pane is read-only or a run is in progress. Every editing command's
    /// can-execute stream is combined with its negation.
    /// </summary>
    [Reactive]
    public partial bool IsEditingLocked { get; private set; }

    /// <summary>
    /// Button labels written by IsNumber each time the fit-fix can-execute stream is evaluated.
    /// </summary>
    public string TextFitFixDecimal => textFitFixDecimal.Value;
    public string TextFitFixDecimalOneByOne => textFitFixDecimalOneByOne.Value;
    private readonly Subject<string?> ChangeTextFitFixDecimal = new();
    private readonly Subject<string?> ChangeTextFitFixDecimalOneByOne = new();
    private ObservableAsPropertyHelper<string> textFitFixDecimal = ObservableAsPropertyHelper<string>.Default();
    private ObservableAsPropertyHelper<string> textFitFixDecimalOneByOne = ObservableAsPropertyHelper<string>.Default();


    [Reactive]
    public partial string? WordAtCaret { get; set; }

    [Reactive]
    public partial bool IsHelpOpen { get; set; }

    [Reactive]
    public partial ObjectHelpDocument? Help { get; set; }

    public ReactiveCommand<Unit, Unit> ShowObjectHelpCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseHelpCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenManualCommand { get; }

    /// <summary>
    /// Builds help for the word at the caret and opens the panel. A blank word leaves the panel as
    /// it is.
    /// </summary>
    private void ShowObjectHelp()
    {
        if (string.IsNullOrWhiteSpace(WordAtCaret)) return;
        Help = BuildHelp(WordAtCaret!);
        IsHelpOpen = true;
    }

    private ObjectHelpDocument BuildHelp(string word)
    {
        // Falls back to the container when no service was injected. With no service at all, Parse
        // receives a null detail together with the word.
        var service = objectHelp ?? Locator.ConstantContainer.Resolve<IObjectHelpService>();
        var detail = service?.GetObjectHelp(word);
        return ObjectHelpDocument.Parse(detail, word);
    }

    private Task OpenManualAsync()
    {
        // With no opener injected or resolvable, the command completes at once and does nothing.
        var opener = manualOpener ?? Locator.ConstantContainer.Resolve<IPelreniaManualOpener>();
        return opener?.OpenPelreniaManualAsync() ?? Task.CompletedTask;
    }

    public ReactiveCommand<Unit, Unit> ReloadObjectsCommand { get; }

    private async Task ReloadObjectsAsync()
    {
        // With no reloader injected or resolvable, nothing is reloaded.
        var reloader = objectsReloader ?? Locator.ConstantContainer.Resolve<IObjectsReloader>();
        if (reloader != null)
            await reloader.ReloadObjectsAsync();
    }

    /// <summary>
    /// Passes nulls to the base and assigns no services or commands, so the command properties stay
    /// null on an instance made this way.
    /// </summary>
    public PelreniaEditorViewModel()
        : base(dialog: null, notification: null, exceptionServices: null, textClipboard: null)
    {
    }

    /// <summary>
    /// Only pelreniaEditorToPelrenia is required. Each other missing dependency is resolved from
    /// Locator.ConstantContainer, and the document and text services throw when neither is
    /// available. The constructor then wires the sync streams and builds every command with its
    /// can-execute stream.
    /// </summary>
    public PelreniaEditorViewModel
    (
        IPelreniaEditorToPelrenia pelreniaEditorToPelrenia,
        IAvaloniaEditDocumentBusiness? avaloniaEditDocumentBusiness = null,
        IPelreniaTextServices? pelreniaTextServices = null,
        IFileTXTIO? fileTXTIO = null,
        IExperimentalDataFilesProvider? experimentalDataFilesProvider = null,
        ITelcharWorkOptionsService? telcharWorkOptionsService = null,
        IDialogService? dialog = null,
        IGOSNotification? notification = null,
        IExceptionServices? exceptionServices = null,
        ICopyTextClipboard? textClipboard = null,
        IInscriptionFileWatcher? inscriptionWatcher = null,
        IEditorPresence? editorPresence = null,
        IWorkfileWriteGate? workfileWriteGate = null,
        IObjectsReloader? objectsReloader = null,
        IObjectHelpService? objectHelp = null,
        IPelreniaManualOpener? manualOpener = null,
        IRunStopper? runStopper = null
    )
        : base(dialog, notification, exceptionServices, textClipboard)
    {
        this.objectsReloader = objectsReloader;
        this.objectHelp = objectHelp;
        this.manualOpener = manualOpener;
        this.runStopper = runStopper ?? Locator.ConstantContainer.Resolve<IRunStopper>();
        this.pelreniaEditorToPelrenia = pelreniaEditorToPelrenia ?? throw new ArgumentNullException(nameof(pelreniaEditorToPelrenia));
        SinFileManager = fileTXTIO ?? Locator.ConstantContainer.Resolve<IFileTXTIO>();
        SinFileManager.SetStayBak(true);

        documentEditor = avaloniaEditDocumentBusiness ?? Locator.ConstantContainer.Resolve<IAvaloniaEditDocumentBusiness>() ?? throw new ArgumentNullException(nameof(avaloniaEditDocumentBusiness));
        // The first callback reports document exceptions. The second pushes each text change into
        // ChangeDocumentText, which is that subject's only source.
        documentEditor.SetActions(ThrowExceptionDocument, text => ChangeDocumentText.OnNext(text));

        this.pelreniaTextServices = pelreniaTextServices ?? Locator.ConstantContainer.Resolve<IPelreniaTextServices>() ?? throw new ArgumentNullException(nameof(pelreniaTextServices));
        // The cancel object is created here on first use and shared with the text services.
        this.pelreniaTextServices.SetCancelTextOperation(cancelPelreniaTextOperation ?? (cancelPelreniaTextOperation = new CancelTextOperation()));

        this.experimentalDataFilesProvider = experimentalDataFilesProvider ?? Locator.ConstantContainer.Resolve<IExperimentalDataFilesProvider>();
        // Falls back to a new TelcharWorkOptionsService when none is injected or resolvable.
        this.telcharWorkOptionsService = telcharWorkOptionsService ?? Locator.ConstantContainer.Resolve<ITelcharWorkOptionsService>() ?? new TelcharWorkOptionsService();

        // Edits applied to the inscription file outside the editor (the Pelrenia agent) are re-read and
        // shown in the editor when the inscription isn't being edited at that moment. Changes left
        // waiting while Pelrenia runs are surfaced here once it stops.
        inscriptionSync = new InscriptionSyncController(
            inscriptionWatcher ?? Locator.ConstantContainer.Resolve<IInscriptionFileWatcher>(),
            editorPresence ?? Locator.ConstantContainer.Resolve<IEditorPresence>(),
            workfileWriteGate ?? Locator.ConstantContainer.Resolve<IWorkfileWriteGate>());
        // ObserveOn moves both live and deferred changes to the main thread, because the handler
        // reads and replaces editor text and sets bound properties.
        RUIDisposables.Add(Observable.Merge(inscriptionSync.Changes, deferredInscriptionChanges)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(OnExternalInscriptionChange));

        // LoadExternalVersion and KeepEditorText run only during a conflict, and dismissing the
        // notice only outside one.
        var externalConflict = this.WhenAnyValue(x => x.HasPendingExternalConflict);
        LoadExternalVersionCommand = TrackCommand(ReactiveCommand.Create(LoadExternalVersion, externalConflict));
        KeepEditorTextCommand = TrackCommand(ReactiveCommand.Create(KeepEditorText, externalConflict));
        DismissExternalChangeNoticeCommand = TrackCommand(ReactiveCommand.Create(
            () => { ExternalChangeNotice = null; }, externalConflict.Select(static c => !c)));

        // Follow the agent-work host's run-in-progress flag (not only the workflow tab's own Send
        // click) so a run kicked off from the agent view disables editing the same way.
        if (this.runStopper != null)
            RUIDisposables.Add(this.runStopper.IsRunningChanges.Subscribe(running => IsRunInProgress = running));

        // Editing is off while the pane is read-only or while a run is in progress.
        RUIDisposables.Add(this.WhenAnyValue(x => x.IsEditorReadOnly, x => x.IsRunInProgress)
            .Subscribe(x => IsEditingLocked = x.Property1 || x.Property2));
        // Shared by every editing command: true while neither read-only nor a run locks the pane.
        var canEdit = this.WhenAnyValue(x => x.IsEditingLocked).Select(locked => !locked);

        // CombineLatest emits only after both sources have emitted, so each command stays disabled
        // until both have a value.
        UndoCommand = ReactiveCommand.Create(Undo, documentEditor.CanUndo.CombineLatest(canEdit, (e, d) => e && d));
        RedoCommand = ReactiveCommand.Create(Redo, documentEditor.CanRedo.CombineLatest(canEdit, (e, d) => e && d));

        // The selection value is ignored, but its changes re-evaluate the condition. Because
        // CombineLatest waits for ChangeDocumentText, these commands stay disabled until the
        // document has reported text at least once.
        var hasTextAndEditPos = this.ChangeDocumentText.CombineLatest(this.WhenAnyValue(x => x.OffSet), this.WhenAnyValue(x => x.SelectionToViewModel), (x, o, _) => !string.IsNullOrWhiteSpace(x) && o >= 0);
        CommentCommand = ReactiveCommand.Create(() => Comment(false), hasTextAndEditPos.CombineLatest(canEdit, (e, d) => e && d));
        UncommentCommand = ReactiveCommand.Create(() => Comment(true), hasTextAndEditPos.CombineLatest(canEdit, (e, d) => e && d));
        IncreaseIndentCommand = ReactiveCommand.Create(() => ChangeIndentantion(false), hasTextAndEditPos.CombineLatest(canEdit, (e, d) => e && d));
        DecreaseIndentCommand = ReactiveCommand.Create(() => ChangeIndentantion(true), hasTextAndEditPos.CombineLatest(canEdit, (e, d) => e && d));

        var hasText = this.ChangeDocumentText.Select(x => !string.IsNullOrWhiteSpace(x));
        AdjustIndentCommand = ReactiveCommand.Create(() => AdjustIndentation(), hasText.CombineLatest(canEdit, (e, d) => e && d));
        FormatCommand = ReactiveCommand.Create(() => FormatDocument(), hasText.CombineLatest(canEdit, (e, d) => e && d));

        // Re-checks the whole document for fixable decimals on every text change.
        var hasTextAndFitFixDecimal = this.ChangeDocumentText.Select(x => !string.IsNullOrWhiteSpace(x) && HasFitDecimal(x!));
        FixAllDecimalCommand = ReactiveCommand.Create(() => FixDecimal(true), hasTextAndFitFixDecimal.CombineLatest(canEdit, (e, d) => e && d));
        // Re-checks only the selection, or the caret position when there is no usable selection.
        var hasTextAndFitFixDecimalMore = this.ChangeDocumentText.CombineLatest(this.WhenAnyValue(x => x.OffSet), this.WhenAnyValue(x => x.SelectionToViewModel), (x, o, y) => !string.IsNullOrWhiteSpace(x) && HasFitDecimal(x!, o, y));
        FixDecimalInLineCommand = ReactiveCommand.Create(() => FixDecimal(false), hasTextAndFitFixDecimalMore.CombineLatest(canEdit, (e, d) => e && d));

        // Besides enabling the two fit-fix commands, IsNumber updates their button labels as a
        // side effect.
        var hasTextAndFitFixDecimalMoree = this.ChangeDocumentText.CombineLatest(this.WhenAnyValue(x => x.OffSet), (x, o) => !string.IsNullOrWhiteSpace(x) && IsNumber(x!, o));
        FitFixDecimalCommand = ReactiveCommand.Create(() => FitFixTheDecimal(), hasTextAndFitFixDecimalMoree.CombineLatest(canEdit, (e, d) => e && d));
        FitFixDecimalOneByOneCommand = ReactiveCommand.Create(() => FitFixTheDecimalOneByOne(), hasTextAndFitFixDecimalMoree.CombineLatest(canEdit, (e, d) => e && d));

        // Always enabled, because it touches only layout settings.
        ResetLayoutCommand = ReactiveCommand.Create(() => ResetLayout());
        // IsEditorEnable is set once SetNewWorkActive has loaded a work. Telchar options and
        // object reload need a loaded model.
        var canRunTelchar = this.WhenAnyValue(x => x.IsEditorEnable);
        TelcharOptionsCommand = ReactiveCommand.CreateFromTask(async () => { await OpenTelcharOptionsAsync(); }, canRunTelchar);
        ReloadObjectsCommand = TrackCommand(ReactiveCommand.CreateFromTask(ReloadObjectsAsync,
            canRunTelchar.CombineLatest(canEdit, (e, d) => e && d)));

        var hasWordAtCaret = this.WhenAnyValue(x => x.WordAtCaret)
            .Select(w => !string.IsNullOrWhiteSpace(w));
        ShowObjectHelpCommand = TrackCommand(ReactiveCommand.Create(ShowObjectHelp, hasWordAtCaret));
        CloseHelpCommand = TrackCommand(ReactiveCommand.Create(() => { IsHelpOpen = false; }));
        OpenManualCommand = TrackCommand(ReactiveCommand.CreateFromTask(OpenManualAsync));
        // While help is open, moving the caret to another non-blank word rebuilds the help for
        // that word.
        RUIDisposables.Add(this.WhenAnyValue(x => x.WordAtCaret)
            .Where(w => IsHelpOpen && !string.IsNullOrWhiteSpace(w))
            .Subscribe(w => Help = BuildHelp(w!)));
    }


    /// <summary>
    /// The pending text is saved first, with leavingWork forcing it through a conflict. Only then
    /// is the file manager closed and the watcher disposed, so the save still has a path to write
    /// to.
    /// </summary>
    public override void IsClosing()
    {
        base.IsClosing();
        SaveBeforeLeavingWork();
        SinFileManager!.Closing();
        inscriptionSync.Dispose();
    }

    public IReadOnlyList<string> GetExperimentalDataFileNames()
    {
        return experimentalDataFilesProvider?.GetExperimentalDataFileNames() ?? Array.Empty<string>();
    }

    /// <summary>
    /// Returns false with minimumY 0 when there is no provider.
    /// </summary>
    public bool TryGetMinimumIntensityForDataFiles(IEnumerable<string?> fileNames, out double minimumY)
    {
        minimumY = 0;
        return experimentalDataFilesProvider != null && experimentalDataFilesProvider.TryGetMinimumIntensity(fileNames, out minimumY);
    }

    /// <summary>
    /// Setting OffSet to -1 keeps caret-dependent commands disabled until the view reports a caret.
    /// </summary>
    protected override void SetInitialValues()
    {
        OffSet = -1;
        SyntaxThemes = (new string[] { "Default", "DefaultSolarized", "DefaultHContrast" })
            .Concat(Enum.GetNames(typeof(TextMate.Models.ThemeName))).ToArray();

        // A fresh settings object gets the default zoom index, and its values are then copied into
        // the bound properties.
        ToXML = new PelreniaEditToXML();
        ToXMLInitial();
    }

    /// <summary>
    /// Copies every persisted display setting into its reactive property. The ReactiveCreate
    /// subscriptions then keep the two in step.
    /// </summary>
    protected override void UpdatePropertiesAfterLoadXML()
    {
        IsWordWrap = ToXML!.IsWordWrap;
        IsShowLineNumbers = ToXML.IsShowLineNumbers;
        IsShowTextSigns = ToXML.IsShowTextSigns;
        IsShowCharts = ToXML.IsShowCharts;
        IsShowTerminal = ToXML.IsShowTerminal;
        IsAutoAdjustFormat = ToXML.IsAutoAdjustFormat;
        SelectedIndexTheme = ToXML.SelectedIndexTheme;
        Zoom = ToXML.Zoom;
        HasBackground = ToXML.HasBackground;
        IsShowCodeCompletion = ToXML.IsShowCodeCompletion;
        IsShowDeclarationTooltip = ToXML.IsShowDeclarationTooltip;
        IsShowBlockBackground = ToXML.IsShowBlockBackground;
        IsShowBlockGuides = ToXML.IsShowBlockGuides;
    }

    private void ToXMLInitial()
    {
        // Picks the index whose entry is 100, so the Zoom subscription sets FontSize to
        // FontSizeDefault.
        ToXML!.Zoom = SelectDefaultIndexZoom(); // ** zoom sets font size
        UpdatePropertiesAfterLoadXML();
    }

    /// <summary>
    /// Skip(1) drops the value each subscription emits at once. Only later user changes are written
    /// back into ToXML, not the values just loaded from it.
    /// </summary>
    protected override void ReactiveCreate()
    {
        this.WhenAnyValue(x => x.IsWordWrap).Skip(1).Subscribe(x => ToXML!.IsWordWrap = x);
        this.WhenAnyValue(x => x.IsShowLineNumbers).Skip(1).Subscribe(x => ToXML!.IsShowLineNumbers = x);
        this.WhenAnyValue(x => x.IsShowTextSigns).Skip(1).Subscribe(x => ToXML!.IsShowTextSigns = x);
        this.WhenAnyValue(x => x.IsShowCharts).Skip(1).Subscribe(x => ToXML!.IsShowCharts = x);
        this.WhenAnyValue(x => x.IsShowTerminal).Skip(1).Subscribe(x => ToXML!.IsShowTerminal = x);
        this.WhenAnyValue(x => x.IsAutoAdjustFormat).Skip(1).Subscribe(x => ToXML!.IsAutoAdjustFormat = x);
        this.WhenAnyValue(x => x.SelectedIndexTheme).Skip(1).Subscribe(x => ToXML!.SelectedIndexTheme = x);
        this.WhenAnyValue(x => x.Zoom).Skip(1).Subscribe(x => ToXML!.Zoom = x);
        this.WhenAnyValue(x => x.HasBackground).Skip(1).Subscribe(x => ToXML!.HasBackground = x);
        this.WhenAnyValue(x => x.IsShowCodeCompletion).Skip(1).Subscribe(x => ToXML!.IsShowCodeCompletion = x);
        this.WhenAnyValue(x => x.IsShowDeclarationTooltip).Skip(1).Subscribe(x => ToXML!.IsShowDeclarationTooltip = x);
        this.WhenAnyValue(x => x.IsShowBlockBackground).Skip(1).Subscribe(x => ToXML!.IsShowBlockBackground = x);
        this.WhenAnyValue(x => x.IsShowBlockGuides).Skip(1).Subscribe(x => ToXML!.IsShowBlockGuides = x);

        // Autosave pipeline. Changes are dropped when there is no work file or a load is under
        // way. The Do step runs on every change, clearing stale notices and recording the text in
        // the save queue. After 2000 ms without a change, one save starts. Keystrokes at 0, 500
        // and 1200 ms lead to one save about 3200 ms in.
        ChangeDocumentText
            .Where(_ => !string.IsNullOrWhiteSpace(FilePelrenia)
                && !changingWorkActive)
            // The typed text saves itself (below), so the change highlight only remains
            // for agent- and action-made versions of the text: cleared once the text has
            // changed on the editor itself.
            .Do(text =>
            {
                // The reload notice stays while the text is still the reloaded text, and it is
                // never cleared here during a conflict.
                if (ExternalChangeNotice != null && !HasPendingExternalConflict
                    && !string.Equals(text, lastAppliedExternalText, StringComparison.Ordinal))
                    ExternalChangeNotice = null;
                // The change bar is cleared only once the text differs from both the reloaded text
                // and the text it was applied to.
                if (AgentEditedLines != null
                    && !string.Equals(text, lastAppliedExternalText, StringComparison.Ordinal)
                    && !InscriptionReloadPolicy.SameText(text, lastAgentHighlightText))
                    AgentEditedLines = null;
                // Recording every change before the throttle lets HasUnsaved and a synchronous
                // save see the newest text at once.
                saveQueue.Request(text, SinFileManager!.GetPathFile());
            })
            .Throttle(TimeSpan.FromMilliseconds(2000))
            .Subscribe(x =>
            {
                // Skips the autosave while a synchronous save runs, when nothing is unsaved, or
                // while a conflict pauses saving.
                if (!isSavingPelreniaTextSync && saveQueue.HasUnsaved && !inscriptionSync.HasConflict)
                    PelreniaFileSave(true);
            });
        this.WhenAnyValue(x => x.SelectedIndexTheme).Subscribe(x =>
        {
            if (AppState != null) SetSyntaxTheme(AppState.IsDarkTheme, x);
        });
        // Negative indexes become the 100% index and indexes past the list become the last one
        // (500%). Either assignment re-enters this subscription with the corrected value.
        // Otherwise FontSize is derived: index 11 (130) gives 12 × 130 / 100 = 15.6.
        this.WhenAnyValue(x => x.Zoom).Subscribe(x =>
        {
            if (x < 0)
                Zoom = SelectDefaultIndexZoom();
            else if (x >= _zoomList.Length)
                Zoom = _zoomList.Length - 1;
            else
                FontSize = FontSizeDefault * _zoomList[x] / 100;
        });

        // Each stream forwards its value to the view on the main thread under a one-letter code:
        // 'O' caret, 'T' theme, 'S' selection, 'F' focus.
        this.WhenAnyValue(x => x.OffSet).ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x => InteractionInvoke?.Invoke('O', x));

        this.WhenAnyValue(x => x.EditorTheme).ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x => InteractionInvoke?.Invoke('T', x));
        this.WhenAnyValue(x => x.SelectionToView).ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x => InteractionInvoke?.Invoke('S', x));
        this.WhenAnyValue(x => x.GotFocus).ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x => InteractionInvoke?.Invoke('F', x));

        // These helpers are replaced here. Until ReactiveCreate runs, the three properties read
        // from the default helpers.
        ChangeSelectionToView.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, x => x.SelectionToView, out selectionToView);
        ChangeTextFitFixDecimal.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, x => x.TextFitFixDecimal, out textFitFixDecimal);
        ChangeTextFitFixDecimalOneByOne.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, x => x.TextFitFixDecimalOneByOne, out textFitFixDecimalOneByOne);
    }

    protected override async Task AfterSetPool()
    {
        // Only later dark-theme switches are applied here; the first value is skipped.
        this.WhenAnyValue(x => x.AppState!.IsDarkTheme).Skip(1).Subscribe(x => SetSyntaxTheme(x, SelectedIndexTheme));
        if (ToXML!.Zoom == 0) ToXML.Zoom = 100;

        // A change of the custom file name reloads the work only in dev mode, and its current
        // value is skipped.
        SubscribeAsyncConcat(this.WhenAnyValueUnsafe(x => x.AppState.CustomFileActive).Skip(1).Where(x => BrivirelStatic.ModeDev), WorkActiveChanged);

        // The page is made once a work is open, and the work-active stream skips the work already open then: its text loads here.
        await SetNewWorkActive();
    }

    /// <summary>
    /// Clears the view's selection to (0,0) and saves the old work's text before the path changes.
    /// Load errors are reported to the user rather than thrown.
    /// </summary>
    protected override async Task WorkActiveChanged(string? folderWorkActive)
    {
        ChangeSelectionToView.OnNext((0, 0));
        SaveBeforeLeavingWork();
        try
        {
            await SetNewWorkActive();
        }
        catch (Exception ex)
        {
            await SendException(ex, null, "The work could not be loaded. Try selecting the work again.");
        }
    }

    public override void ViewDisappeared()
    {
    }

    // * Editor UI
    public void ThemeSyntaxeApply()
    {
        if (AppState == null) return;

        SetSyntaxTheme(AppState.IsDarkTheme, SelectedIndexTheme);
    }

    private void SetSyntaxTheme(bool isDark, int SyntaxTheme)
        => EditorTheme = SyntaxThemeMap.Resolve(isDark, SyntaxTheme);

    private int SelectDefaultIndexZoom()
    {
        for (int i = 0; i < _zoomList.Length; i++)
        {
            if (_zoomList[i] == 100)
                return i;
        }
        return 0;
    }

    public string? GetDocumentText() => documentEditor!.GetText();

    /// <summary>
    /// Loads the file at FilePelrenia into the editor. The finally block runs even when an
    /// exception escapes, so changingWorkActive never stays set and the save baseline, loaded path,
    /// pending highlight and watcher always follow the last attempt.
    /// </summary>
    public async Task SetNewWorkActive()
    {
        if (string.IsNullOrWhiteSpace(FilePelrenia))
            return;
        // A load already under way makes any nested call return at once. EnsureWorkDocumentAsync
        // then reports false.
        if (changingWorkActive)
            return;

        try
        {
            changingWorkActive = true;
            // Read at once, not on the thread pool: the reload run that opening a work starts reads the editor right
            // after the page is made, and found it still empty ("no Experimental paragraph").
            SinFileManager!.SetPathFile(FilePelrenia!);

            // A violated rule is reported first. The editor still gets the file's text, and the
            // file is replaced by an empty one below.
            if (!string.IsNullOrWhiteSpace(SinFileManager!.ViolatedRule))
            {
                await SendException(new Exception($"Violated internal rule. {SinFileManager.ViolatedRule}"));
            }

            // A new work has no Workfile.sin yet: its editor starts empty, not with the previous work's text.
            SetPelreniaText(SinFileManager.TextFile ?? string.Empty);
            // The work's model is loaded: the editor and what acts on the whole model (Telchar options, reload) are enabled.
            IsEditorEnable = true;

            if (!string.IsNullOrWhiteSpace(SinFileManager.ViolatedRule))
            {
                await Task.Run(() =>
                {
                    // Created on the thread pool. A write error is thrown as ApplicationException
                    // out of this method, where WorkActiveChanged catches and reports it.
                    if (SinFileManager.CreateEmptyFile(false) is var write && write.HasError)
                        throw new ApplicationException(write.Error);
                });
                SetPelreniaText(string.Empty);
            }
        }
        finally
        {
            // The queue's baseline becomes the file's text and path, so the load's own text change
            // is not written back.
            saveQueue.Reset(SinFileManager?.TextFile, SinFileManager?.GetPathFile());
            changingWorkActive = false;
            loadedWorkFile = FilePelrenia;
            TryApplyAgentHighlight();
            inscriptionSync.WatchInscription(SinFileManager?.GetPathFile());
        }
    }

    /// <summary>
    /// Reloads when a load is running or the loaded path differs from the current one. Returns true
    /// only when, afterwards, no load is running and the loaded path matches FilePelrenia ignoring
    /// case.
    /// </summary>
    public async Task<bool> EnsureWorkDocumentAsync()
    {
        if (string.IsNullOrWhiteSpace(FilePelrenia))
            return false;

        if (changingWorkActive || !string.Equals(loadedWorkFile, FilePelrenia, StringComparison.OrdinalIgnoreCase))
            await SetNewWorkActive();

        return !changingWorkActive
            && !string.IsNullOrWhiteSpace(FilePelrenia)
            && string.Equals(loadedWorkFile, FilePelrenia, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Applies <paramref name="replacement"/> at <paramref name="start"/> if the document still is
    /// <paramref name="expectedText"/> (the text the engine produced the offset against).
    /// </summary>
    public bool ApplyModelEdit(string expectedText, int start, int length, string replacement, int line)
    {
        ArgumentNullException.ThrowIfNull(expectedText);
        ArgumentNullException.ThrowIfNull(replacement);

        // Compares exactly, with a null document text counted as empty. Any change since the
        // engine computed start means the edit is refused.
        if (!string.Equals(documentEditor!.GetText() ?? string.Empty, expectedText, StringComparison.Ordinal))
            return false;

        // An edit that removes nothing and inserts nothing reports success without touching the
        // document or its undo history.
        if (length == 0 && replacement.Length == 0)
            return true;

        documentEditor.ReplaceText(replacement, start, length);
        // Recorded so TryUndoModelEdit can tell whether the document is still exactly the result
        // of this edit.
        lastModelEditResult = documentEditor.GetText();

        if (line > 0)
        {
            var text = lastModelEditResult;
            if (text != null)
            {
                var textStart = documentEditor.GetOffset(new LineColumn(line, 1));
                // A negative offset means the line is not in the document. The edit stays applied
                // and still counts as a success.
                if (textStart < 0)
                    return true;
                var end = text.IndexOfAny(new[] { '\r', '\n' }, Math.Min(textStart, text.Length));
                ChangeSelectionToView.OnNext((textStart, (end < 0 ? text.Length : end) - textStart));
            }
        }

        return true;
    }

    /// <summary>
    /// Places the caret and the selection on a 1-based document line.
    /// </summary>
    public void GoToLocation(int line)
    {
        var (start, length) = EditorLineSpan.Of(documentEditor!.GetText(), line);
        // Moving to the offset a second time is a no-op as far as the pane is concerned,
        // so the caret (and the view) only move with a reset in between.
        if (SelectionToView == (start, length))
            ChangeSelectionToView.OnNext((start, 0));
        ChangeSelectionToView.OnNext((start, length));
    }

    [Reactive]
    public partial IReadOnlyList<EditorDiagnostic> EngineDiagnostics { get; set; } = Array.Empty<EditorDiagnostic>();

    /// <summary>
    /// Lines the Pelrenia agent wrote, rendered as the inscription's change bar. Set through
    /// <see cref="RequestAgentEditHighlight"/>, cleared whenever the pane's own text moves on.
    /// </summary>
    [Reactive]
    public partial EditorLineRange? AgentEditedLines { get; private set; }

    /// <summary>
    /// A conflict counts as unsaved because autosave is paused and the editor text is not on disk.
    /// </summary>
    public bool HasUnsavedEdit => saveQueue.HasUnsaved || inscriptionSync.HasConflict;

    /// <summary>
    /// Ignores a blank file name, a first line below 1 or a range that ends before it starts, such
    /// as 3 to 2.
    /// </summary>
    public void RequestAgentEditHighlight(string inscriptionFile, int firstLine, int lastLine)
    {
        if (string.IsNullOrWhiteSpace(inscriptionFile) || firstLine < 1 || lastLine < firstLine)
            return;
        pendingAgentHighlight = (inscriptionFile, new EditorLineRange(firstLine, lastLine));
        TryApplyAgentHighlight();
    }

    /// <summary>
    /// Applies the stored highlight once possible. It waits while a work loads, is dropped during a
    /// conflict, and waits again until the editor holds the text the agent wrote to that
    /// inscription.
    /// </summary>
    private void TryApplyAgentHighlight()
    {
        if (pendingAgentHighlight is not { } pending || changingWorkActive)
            return;
        if (inscriptionSync.HasConflict)
        {
            pendingAgentHighlight = null;
            return;
        }
        // The highlight waits until the pane shows the inscription the agent wrote.
        if (!inscriptionSync.EditorHasDiskText(pending.Inscription, documentEditor!.GetText()))
            return;

        pendingAgentHighlight = null;
        // The current text is kept so later changes that stay the same text by SameText do not
        // clear the bar.
        lastAgentHighlightText = documentEditor.GetText();
        AgentEditedLines = pending.Lines;
    }

    /// <summary>
    /// Undoes one step only while the document is still exactly the model edit's result. Clearing
    /// the marker makes a second call return false.
    /// </summary>
    public bool TryUndoModelEdit()
    {
        if (lastModelEditResult == null || !string.Equals(documentEditor!.GetText(), lastModelEditResult, StringComparison.Ordinal))
            return false;

        lastModelEditResult = null;
        documentEditor.Undo();
        return true;
    }

    /// <summary>
    /// The finally block resets leavingWork even if the save throws.
    /// </summary>
    private void SaveBeforeLeavingWork()
    {
        leavingWork = true;
        try
        {
            SaveCurrentDocumentText();
        }
        finally
        {
            leavingWork = false;
        }
    }

    /// <summary>
    /// Does nothing when nothing is unsaved, and refuses with a warning during a conflict unless
    /// the work is being left. Otherwise it sets the sync flag so the throttled autosave holds off,
    /// re-queues the current editor text and saves on the calling thread.
    /// </summary>
    public void SaveCurrentDocumentText()
    {
        if (!saveQueue.HasUnsaved)
            return;

        if (inscriptionSync.HasConflict && !leavingWork)
        {
            AddNotification(GOSMessageType.Warning, "The model was not saved: choose between your text and the Pelrenia agent's version first.", true);
            return;
        }

        isSavingPelreniaTextSync = true;
        saveQueue.Request(documentEditor!.GetText(), SinFileManager!.GetPathFile());
        PelreniaFileSave(false);
    }

    /// <summary>
    /// A save loop that keeps taking turns while a turn reports Written, so text queued during a
    /// write is written next. An autosave starts no loop while a background turn is still running.
    /// With isAsync false nothing is awaited in the loop, so the write has finished when the call
    /// returns. The sync flag is cleared on every way out.
    /// </summary>
    private async void PelreniaFileSave(bool isAsync)
    {
        if (!isAsync || SaveSinTask == null || SaveSinTask.IsCompleted)
        {
            (InscriptionWriteOutcome? Outcome, InscriptionSaveRequest? Request) result;
            do
            {
                if (isAsync)
                {
                    // Background turns never force the write.
                    SaveSinTask = Task.Run(() => RunSaveTurn(false));
                    try
                    {
                        result = await SaveSinTask;
                    }
                    catch (Exception ex)
                    {
                        await SendException(ex, null, "The model could not be saved. Change it in the editor to save it again.");
                        isSavingPelreniaTextSync = false;
                        return;
                    }
                }
                else
                {
                    // Synchronous turns force the write only while the work is being left.
                    result = RunSaveTurn(leavingWork);
                }
            }
            while (result.Outcome == InscriptionWriteOutcome.Written);

            // A failed write is reported with the file manager's write exception when there is
            // one, otherwise with a generic exception and the file path.
            if (result.Outcome == InscriptionWriteOutcome.Failed)
            {
                if (SinFileManager!.eWrite != null)
                    await SendException(SinFileManager.eWrite, "The path: " + result.Request!.FilePath, "The model could not be saved. Change it in the editor to save it again.");
                else
                    await SendException(new Exception("The operation to save workfinfo returned false, it not saved."), "the path: " + result.Request!.FilePath, null, false);
            }
        }

        isSavingPelreniaTextSync = false;
    }

    /// <summary>
    /// Under the lock, the queue hands out the request for the current path. No request gives
    /// (null, null), which ends the save loop; otherwise the request is written through the gate
    /// with force.
    /// </summary>
    private (InscriptionWriteOutcome? Outcome, InscriptionSaveRequest? Request) RunSaveTurn(bool force)
    {
        lock (turnLock)
        {
            var request = saveQueue.TakeTurn(SinFileManager!.GetPathFile());
            if (request == null)
                return (null, null);

            return (WriteInscriptionThroughGate(request, force), request);
        }
    }

    private void NotifyAgentVersionBackedUp()
    {
        AddNotification(GOSMessageType.Warning, "Your text was saved. The Pelrenia agent's version is kept in .pelrenia-agent\\Workfile.sin.bak.", true);
    }

    /// <summary>
    /// Line endings are corrected first, and that text is remembered so its echo through
    /// ChangeDocumentText is recognized. The change bar is cleared, the editor text replaced and
    /// the queue reset to the new text. A notice and a success notification follow.
    /// </summary>
    private void ApplyExternalText(string text)
    {
        var corrected = TextExtensions.VerifyAndCorrectEndLineOS(text);
        lastAppliedExternalText = corrected;
        AgentEditedLines = null;
        SetPelreniaText(corrected);
        saveQueue.Reset(corrected, SinFileManager!.GetPathFile());
        ExternalChangeNotice = ReloadedNotice;
        AddNotification(GOSMessageType.Success, "Inscription updated by the Pelrenia agent.", true);
    }

    /// <summary>
    /// Runs on the main thread. Changes are skipped when there is no work or a load is under way,
    /// and changes from the editor's own writes are dropped unless they are for the watched path.
    /// The sync controller decides from the change, whether edits are unsaved, whether Pelrenia
    /// runs, and the current text.
    /// </summary>
    private void OnExternalInscriptionChange(ExternalInscriptionChange change)
    {
        if (string.IsNullOrWhiteSpace(FilePelrenia) || changingWorkActive)
            return;

        if (change.FromEditorWrite && !inscriptionSync.IsWatching(change.FilePath))
            return;

        var isPelreniaRunning = AppState?.IsPelreniaRunning ?? false;
        switch (inscriptionSync.Decide(change, saveQueue.HasUnsaved, isPelreniaRunning, documentEditor!.GetText()))
        {
            case InscriptionReloadDecision.Reload:
                ApplyExternalText(change.Text);
                TryApplyAgentHighlight();
                break;
            case InscriptionReloadDecision.ConflictKeepEditor:
                // The warning is raised only when the conflict is new, not again for each further
                // disk change.
                if (!HasPendingExternalConflict)
                    AddNotification(GOSMessageType.Warning, ConflictNotice, true);
                ExternalChangeNotice = ConflictNotice;
                pendingAgentHighlight = null;
                AgentEditedLines = null;
                break;
            case InscriptionReloadDecision.Ignore:
                // Clears the notice only when a conflict was showing before this change.
                if (HasPendingExternalConflict)
                    ExternalChangeNotice = null;
                break;
        }

        // Refreshed after every decision, so the Load/Keep commands follow the controller.
        HasPendingExternalConflict = inscriptionSync.HasConflict;
    }

    /// <summary>
    /// Takes the disk text waiting in the conflict and ends the conflict state. A missing text
    /// leaves the editor as it is.
    /// </summary>
    private void LoadExternalVersion()
    {
        var text = inscriptionSync.TakePendingExternalText();
        HasPendingExternalConflict = false;
        if (text == null)
            return;

        ApplyExternalText(text);
    }

    /// <summary>
    /// Changes held back while Pelrenia ran are looked up once it stops, and pushed through the
    /// deferred subject so they meet the same main-thread handler.
    /// </summary>
    protected override async Task PelreniaRunningChanged()
    {
        await base.PelreniaRunningChanged();
        if (AppState == null || AppState.IsPelreniaRunning)
            return;

        // Agent writes held back while Pelrenia ran are replayed once it stops, through the same
        // main-thread path as live changes.
        var change = inscriptionSync.DiskChangeSinceKnown();
        if (change != null)
            deferredInscriptionChanges.OnNext(change);
    }

    public async Task ReplaceWorkInscriptionAndSaveAsync(string inscription)
    {
        await TryReplaceWorkInscriptionAndSaveAsync(inscription);
    }

    /// <summary>
    /// Replaces the whole text but keeps caret and selection on the same line and column. A null or
    /// identical text is ignored, adding no undo step and raising no text change. Old offsets
    /// become line/column in the old document and are turned back into offsets in the new one,
    /// falling back to 0.
    /// </summary>
    public void SetPelreniaText(string? text)
    {
        if (text == null)
            return;
        if (text == documentEditor!.GetText())
            return;

        int oS, ln;
        oS = ln = -1;

        if (SelectionToViewModel != null)
        {
            oS = SelectionToViewModel.Value.offSet;
            ln = SelectionToViewModel.Value.Length;
        }

        // Without a reported selection, the caret is used, or the start of the document when there
        // is no caret.
        if (oS < 0)
            oS = OffSet >= 0 ? OffSet : 0;
        if (ln < 0)
            ln = 0;
        // Keeps the range inside the new text: a selection (10, 5) in a new text of length 12
        // becomes length 2.
        if (oS + ln >= text.Length)
            ln = text.Length - oS;

        var startLine = documentEditor.GetLineColumn(oS);
        var endLine = documentEditor.GetLineColumn(oS + ln);
        documentEditor.ReplaceText(text, 0);
        var start = documentEditor.GetOffset(startLine);
        var end = documentEditor.GetOffset(endLine);
        if (start < 0 || end < 0)
            start = end = 0;

        SelectText(start, end - start);
    }

    /// <summary>
    /// Each undo or redo goes back to the editor's undo stack and then returns focus to the pane.
    /// </summary>
    private void Undo() { documentEditor!.Undo(); AfterEditingCommand(); }

    private void Redo() { documentEditor!.Redo(); AfterEditingCommand(); }

    /// <summary>
    /// A selection becomes a start/end pair, with end = offset + length. An empty or reversed one
    /// falls back to the caret at both ends, and without a caret nothing happens. The text service
    /// can widen both ends through ref, and the replaced span is inclusive (end − start + 1
    /// characters). The new text is reselected only when there was a selection.
    /// </summary>
    private void Comment(bool isUncomment)
    {
        int oS, ln;
        oS = ln = -1;

        if (SelectionToViewModel != null)
        {
            oS = SelectionToViewModel.Value.offSet;
            ln = SelectionToViewModel.Value.Length;
            ln += oS;
        }

        if (oS < 0 || ln < 0 || oS == ln || oS > ln)
        {
            if (OffSet < 0)
                return;
            oS = OffSet;
            ln = OffSet;
        }

        bool isWithSelect = oS != ln;

        var text = documentEditor!.GetText()!;
        var t = pelreniaTextServices!.Comment(ref text, ref oS, ref ln, isUncomment);
        documentEditor.ReplaceText(t, oS, ln - oS + 1);
        if (isWithSelect)
            SelectText(oS, t.Length);

        AfterEditingCommand();
    }

    /// <summary>
    /// Follows the same range rules as Comment, with a step of 1. An empty result from the service
    /// leaves the document untouched.
    /// </summary>
    public void ChangeIndentantion(bool isDecrease)
    {
        int oS, ln;
        oS = ln = -1;

        if (SelectionToViewModel != null)
        {
            oS = SelectionToViewModel.Value.offSet;
            ln = SelectionToViewModel.Value.Length;
            ln += oS;
        }

        if (oS < 0 || ln < 0 || oS == ln || oS > ln)
        {
            if (OffSet < 0)
                return;
            oS = OffSet;
            ln = OffSet;
        }

        bool isWithSelect = oS != ln;

        var text = documentEditor!.GetText()!;
        var t = pelreniaTextServices!.ChangeIndentation(ref text, ref oS, ref ln, 1, isDecrease);
        if (string.IsNullOrEmpty(t))
            return;

        documentEditor.ReplaceText(t, oS, ln - oS + 1);
        if (isWithSelect)
            SelectText(oS, t.Length);

        AfterEditingCommand();
    }

    /// <summary>
    /// Clamps to the document. A negative length becomes 0, an offset past the end becomes length −
    /// 1, and the length is cut at the end, so (18, 5) in a 20-character document selects (18, 2).
    /// A zero length only moves the caret.
    /// </summary>
    private void SelectText(int offSetI, int Length)
    {
        if (Length < 0) Length = 0;
        var lengthT = documentEditor!.GetLength();
        if (offSetI > lengthT) offSetI = lengthT - 1;
        if (offSetI + Length > lengthT) Length = lengthT - offSetI;
        if (Length == 0)
        {
            OffSet = offSetI;
            return;
        }

        ChangeSelectionToView.OnNext((offSetI, Length));
    }

    /// <summary>
    /// Formats the whole text, then puts the caret back at its old offset, clamped to the new
    /// length.
    /// </summary>
    public void FormatDocument()
    {
        var offSet = OffSet;
        var t = pelreniaTextServices!.AdjustFormatting(documentEditor!.GetText()!, false);
        documentEditor.ReplaceText(t, 0);
        AfterEditingCommand(offSet);
    }

    /// <summary>
    /// Same as FormatDocument, with the flag passed as true instead of false.
    /// </summary>
    private void AdjustIndentation()
    {
        var offSet = OffSet;
        var t = pelreniaTextServices!.AdjustFormatting(documentEditor!.GetText()!, true);
        documentEditor.ReplaceText(t, 0);
        AfterEditingCommand(offSet);
    }

    /// <summary>
    /// Restores default settings, reapplies the default zoom and pushes the values to the bound
    /// properties before asking the host to reset its layout.
    /// </summary>
    private void ResetLayout()
    {
        ToXML!.RestoreDefaults();
        ToXMLInitial();
        pelreniaEditorToPelrenia!.ResetLayout();
    }

    /// <summary>
    /// With no caret and no selection, the whole document is checked from 0 to its length.
    /// Otherwise the selection [offset, offset + length) is checked, or the caret as a single
    /// point, and with neither it returns false.
    /// </summary>
    private bool HasFitDecimal(string text, int offSet = -1, (int offSet, int Length)? offSetFromVM = null)
    {
        int oS, ln;
        oS = ln = -1;

        if (offSet < 0 && offSetFromVM == null)
        {
            oS = 0;
            ln = documentEditor!.GetLength();
        }
        else
        {
            if (offSetFromVM != null)
            {
                oS = offSetFromVM.Value.offSet;
                ln = offSetFromVM.Value.Length;
                ln += oS;
            }

            if (oS < 0 || ln < 0 || oS == ln || oS > ln)
            {
                if (offSet < 0)
                    return false;
                oS = offSet;
                ln = offSet;
            }
        }

        return pelreniaTextServices!.HasFitDecimal(ref text, oS, ln);
    }

    /// <summary>
    /// The range end here is inclusive. The whole text gives 0 to text.Length − 1, and a selection
    /// (4, 6) gives 4 to 9 after the decrement below. A caret at a line end is moved past the
    /// replaced text; otherwise the old caret offset comes back.
    /// </summary>
    private void FixDecimal(bool isAllText)
    {
        var text = documentEditor!.GetText();
        if (string.IsNullOrWhiteSpace(text))
            return;

        var offSet = OffSet;

        int oS, ln;
        oS = ln = -1;
        if (isAllText)
        {
            oS = 0;
            ln = text.Length - 1;
        }
        else
        {
            if (SelectionToViewModel != null)
            {
                oS = SelectionToViewModel.Value.offSet;
                ln = SelectionToViewModel.Value.Length;
                ln += oS;
            }

            if (oS < 0 || ln < 0 || oS == ln || oS > ln)
            {
                if (OffSet < 0)
                    return;
                oS = OffSet;
                ln = OffSet;
            }
        }
        bool isWithSelect = oS != ln && !isAllText;
        if (isWithSelect)
            ln -= 1;

        // Checked before the fix, on the original text, because the replacement changes what
        // follows the range end.
        var isEndLine = pelreniaTextServices!.ProcessTextServices.IsEndLine(ref text, ln, true);

        var t = pelreniaTextServices!.FixDecimal(text, ref oS, ref ln);
        if (string.IsNullOrEmpty(t))
            return;

        documentEditor.ReplaceText(t, oS, ln - oS + 1);
        if (isWithSelect)
            SelectText(oS, t.Length);
        if (isEndLine && !isWithSelect)
            offSet = oS + t.Length;

        AfterEditingCommand(offSet);
    }

    /// <summary>
    /// The service answers with three states. Null means the number needs a fix, true means it can
    /// be refined, and both enable the command; only false disables it. The button labels follow
    /// each answer.
    /// </summary>
    private bool IsNumber(string text, int offSet)
    {
        if (string.IsNullOrEmpty(text)) return false;

        var isNumber = pelreniaTextServices!.IsNumber(text, offSet);
        if (isNumber == null) { ChangeTextFitFixDecimal.OnNext("Fix the number"); ChangeTextFitFixDecimalOneByOne.OnNext("Fix the number"); }
        if (isNumber == true) { ChangeTextFitFixDecimal.OnNext("Set to refine the number"); ChangeTextFitFixDecimalOneByOne.OnNext("Set to refine the number one by one"); }
        if (isNumber == false) { ChangeTextFitFixDecimal.OnNext("Not a number"); ChangeTextFitFixDecimalOneByOne.OnNext("Not a number"); }

        return isNumber != false;
    }

    /// <summary>
    /// Both ends start at the caret, and the service widens them to the number it fixes. The caret
    /// then moves +1 when the result starts with '@' or '!', −1 when it stood after the number's
    /// start, and otherwise stays. A caret at 12 in a number starting at 10, with a result without
    /// a marker, ends at 11.
    /// </summary>
    private void FitFixTheDecimal()
    {
        var text = documentEditor!.GetText();
        if (string.IsNullOrWhiteSpace(text))
            return;

        var offSet = OffSet;

        int oS, ln;
        oS = ln = oS = OffSet;

        var t = pelreniaTextServices!.FitFixNumber(text, ref oS, ref ln);
        if (string.IsNullOrEmpty(t))
            return;

        documentEditor.ReplaceText(t, oS, ln - oS + 1);

        AfterEditingCommand(offSet + (t[0] == '@' || t[0] == '!' ? 1 : (offSet > oS ? -1 : 0)));
    }

    /// <summary>
    /// Same as FitFixTheDecimal, except that a leading '@' in the result is turned into '!' before
    /// it is written.
    /// </summary>
    private void FitFixTheDecimalOneByOne()
    {
        var text = documentEditor!.GetText();
        if (string.IsNullOrWhiteSpace(text))
            return;

        var offSet = OffSet;

        int oS, ln;
        oS = ln = oS = OffSet;

        var t = pelreniaTextServices!.FitFixNumber(text, ref oS, ref ln);
        if (string.IsNullOrEmpty(t))
            return;

        // Check if is a fix one by one
        if (t[0] == '@')
            t = "!" + t[1..];

        documentEditor.ReplaceText(t, oS, ln - oS + 1);

        AfterEditingCommand(offSet + (t[0] == '@' || t[0] == '!' ? 1 : (offSet > oS ? -1 : 0)));
    }

    /// <summary>
    /// A negative offset leaves the caret where the edit put it, and larger offsets are clamped to
    /// the document length. Setting GotFocus sends 'F' to the view so keyboard focus returns to the
    /// pane.
    /// </summary>
    private void AfterEditingCommand(int offSet = -1)
    {
        var lengthT = documentEditor!.GetLength();
        if (offSet >= 0)
        {
            if (offSet > lengthT) offSet = lengthT;
            OffSet = offSet;
        }
        if (!GotFocus)
            GotFocus = true;
    }

    // * * Exceptions
    private async void ThrowExceptionDocument(Exception ex)
    {
        // Reports exceptions raised inside the editor document through the page's exception
        // service.
        await SendException(ex, null, "Error in the PelreniaEdit.");
    }

    /// <summary>
    /// Shows the Telchar options form, loading the current ones and saving whatever the reviewer
    /// picks. Returns false when there is no work folder or the form is closed without confirming.
    /// </summary>
    private async Task<bool> OpenTelcharOptionsAsync()
    {
        // The form's view model is reused across tries, so choices survive a rejected
        // confirmation. Each AppState flag defaults to true when there is no AppState. The loop
        // repeats until the options are valid or the dialog is not confirmed.
        var workFolder = AppState?.FolderWorkActive;
        if (string.IsNullOrWhiteSpace(workFolder))
            return false;

        var vm = new TelcharOptionsViewModel(telcharWorkOptionsService!.Load(workFolder), AppState?.IsTelcharAllowEditModel ?? true, AppState?.IsTelcharProcessPreferredOrientation ?? true, AppState?.IsTelcharRunFinalMarathon ?? true, AppState?.IsTelcharEnforcePhysicalDisplacement ?? true, AppState?.IsTelcharConvertUisoToUanis ?? true);
        while (true)
        {
            if (await FromViewModelDialog(vm, "Telchar Options", ["Ok", "Cancel"]) != true)
                return false;

            if (vm.IsValid)
            {
                telcharWorkOptionsService!.Save(workFolder, vm.ToWorkOptions());
                return true;
            }

            AddNotification(GOSMessageType.Warning,
                "Choose \"Standard lattice\" and \"Refine instrument parameters\" before continuing.");
        }
    }

    /// <summary>
    /// The options form is shown only when no options are saved for the work folder yet.
    /// </summary>
    public Task<bool> EnsureTelcharOptionsBeforeRunAsync()
    {
        // Returns true without any dialog when options already exist for the work folder.
        if (telcharWorkOptionsService!.Exists(AppState?.FolderWorkActive))
            return Task.FromResult(true);

        return OpenTelcharOptionsAsync();
    }

    /// <summary>
    /// Saved choices for the current work folder.
    /// </summary>
    public TelcharWorkOptions LoadTelcharWorkOptions() =>
        telcharWorkOptionsService!.Load(AppState?.FolderWorkActive);
}
