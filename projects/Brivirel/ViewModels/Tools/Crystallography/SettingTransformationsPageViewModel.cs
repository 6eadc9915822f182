/*
 * Lists the settings of the current space-group type, previews the structure's cell transformed
 * into a chosen setting or a typed transformation, and hands an accepted preview to the editor.
 * OnShow refills the list and clears all preview state. Picking a row or committing free text
 * calls StartPreview, which resolves a target and then runs the engine through the gate in
 * PreviewAsync. ShowPreview then shows the outcome on the UI thread. The shared previewGeneration
 * counter tags each run so only the newest one may change the page, and preview keeps the last
 * successful result for UseInEditorAsync.
 */
using System.Linq;
using ReactiveUI;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using ReactiveUI.SourceGenerators;
using BaseLibrary;
using EvroMex;
using Pelrenia.CIF;
using Pelrenia.Crystallography;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// The Setting <b>Transformations page</b> of the Crystallography mode:
/// every setting of the space-group type in the tables of the engine, plus a
/// free transformation. A setting is chosen from the list or written as its
/// own transformation text. The transformed unit cell and its read-back
/// appear as an inline preview; <b>Use in Editor</b> passes the accepted cell
/// to the editor. Without a loaded structure the page asks for one.
/// </summary>
public sealed partial class SettingTransformationsPageViewModel : SymmetryPageViewModel
{
    /// <summary>The identity transformation, the initial free transformation.</summary>
    public const string IdentityText = "a,b,c; 0,0,0";

    private readonly ISpaceGroupExplorer? explorer;
    private readonly CrystallographyEngineGate gate;
    private readonly IUIThreadServices ui;
    private readonly Func<string, string, Task> useInEditor;
    private readonly Subject<Exception> faults = new();
    /// <summary>
    /// Bumped by OnShow and by every started preview. A run compares its ticket with it during and
    /// after the engine call, so an older run never overwrites the state of a newer one.
    /// </summary>
    private int previewGeneration;
    /// <summary>
    /// Holds only a successful result, and is null whenever the page shows a failure or no preview.
    /// UseInEditorAsync reads it.
    /// </summary>
    private SettingTransformResult? preview;
    /// <summary>
    /// The free text of the last started preview, or null when that preview came from the list; it
    /// lets CommitFreeTransformation skip a repeat.
    /// </summary>
    private string? lastPreviewedFree;

    [Reactive] private IReadOnlyList<SettingRow> options = [];
    [Reactive] private SettingRow? selectedOption;
    [Reactive] private bool useFreeTransformation;
    [Reactive] private string freeTransformation = IdentityText;
    [Reactive] private IReadOnlyList<InfoRow> previewRows = [];
    [Reactive] private string previewText = string.Empty;
    [Reactive] private string previewMessage = string.Empty;
    [Reactive] private bool canUseInEditor;

    public SettingTransformationsPageViewModel(ISpaceGroupExplorer? explorer, CrystallographyEngineGate gate,
        IUIThreadServices ui, Func<string, string, Task> useInEditor, ICopyTextClipboard? clipboard = null)
        : base(clipboard)
    {
        ArgumentNullException.ThrowIfNull(gate);
        ArgumentNullException.ThrowIfNull(ui);
        ArgumentNullException.ThrowIfNull(useInEditor);
        this.explorer = explorer;
        this.gate = gate;
        this.ui = ui;
        this.useInEditor = useInEditor;
        // Preview and commit need a loaded structure, a non-query snapshot and an explorer. Use in
        // Editor instead follows CanUseInEditor, which only a successful preview sets.
        var enabled = this.WhenAnyValue(x => x.HasData, x => x.IsQuery,
            (hasData, query) => hasData && !query && explorer is not null);
        PreviewCommand = ReactiveCommand.CreateFromTask(() => StartPreview(), enabled);
        CommitFreeTransformationCommand = ReactiveCommand.CreateFromTask(CommitFreeTransformation, enabled);
        UseInEditorCommand = ReactiveCommand.CreateFromTask(UseInEditorAsync, this.WhenAnyValue(x => x.CanUseInEditor));
        // Skip(1) drops the value delivered on subscription, and the null filter ignores the reset
        // in OnShow. So only a real pick leaves free mode and starts a preview.
        this.WhenAnyValue(x => x.SelectedOption).Skip(1).Where(o => o is not null)
            .Subscribe(option =>
            {
                UseFreeTransformation = false;
                _ = StartPreview();
            });
    }

    /// <summary>The running preview, for tests.</summary>
    internal Task PreviewTask { get; private set; } = Task.CompletedTask;

    public ReactiveCommand<Unit, Unit> PreviewCommand { get; }

    public ReactiveCommand<Unit, Unit> CommitFreeTransformationCommand { get; }

    public ReactiveCommand<Unit, Unit> UseInEditorCommand { get; }

    /// <summary>Faults of the preview and of its exchange with the editor.</summary>
    public override IObservable<Exception> Faults => Observable
        .Merge(base.Faults, PreviewCommand.ThrownExceptions, CommitFreeTransformationCommand.ThrownExceptions,
               UseInEditorCommand.ThrownExceptions, faults);

    protected override void OnShow(CrystallographySymmetrySnapshot snapshot)
    {
        var rows = new List<SettingRow>();
        rows.AddRange(snapshot.Settings.Select(o => new SettingRow(o,
            o.Kind == SettingOptionKind.PrimitiveCell ? "Primitive cell" : o.Symbol, SymmetryTable.Sentence(o.Description),
            o.TransformationText, o.IsCurrent)));
        Options = [.. rows];
        // Bumping the ticket makes a preview still running for the previous snapshot get discarded
        // when it finishes.
        Interlocked.Increment(ref previewGeneration);
        preview = null;
        lastPreviewedFree = null;
        CanUseInEditor = false;
        PreviewRows = [];
        PreviewText = string.Empty;
        PreviewMessage = snapshot.IsQuery ? NeedsStructureText
            : Options.Count == 0 ? "This space group type has no other setting in the engine table." : string.Empty;
        // The subscription filters this null out, so showing a page starts no preview.
        SelectedOption = null;
    }

    internal override string TableText() => SymmetryTable.Build(["Symbol", "Setting", "Transformation", "Current"],
        Options.Select(r => (IReadOnlyList<string>)[r.Symbol, r.Description, r.Transformation, r.IsCurrent ? "Yes" : "No"]));

    private Task StartPreview()
    {
        var snapshot = Snapshot;
        // A query snapshot has no structure cell to transform, so nothing runs and the message set
        // by OnShow stays.
        if (snapshot is null || explorer is null || snapshot.IsQuery) return Task.CompletedTask;
        var generation = Interlocked.Increment(ref previewGeneration);
        // Disabled at once so the editor cannot receive the older preview while the new one runs.
        CanUseInEditor = false;
        lastPreviewedFree = UseFreeTransformation ? FreeTransformation : null;
        var target = Target(out var problem);
        // An unreadable transformation or a missing selection is shown directly, without calling
        // the engine.
        if (target is null) { ShowPreview(null, problem); return Task.CompletedTask; }
        PreviewTask = PreviewAsync(generation, snapshot.CellText, target);
        return PreviewTask;
    }

    private Task CommitFreeTransformation()
    {
        // Pressing Enter again on text already previewed in free mode does nothing. The comparison
        // is ordinal, so any change, even in spacing, counts as new text.
        if (UseFreeTransformation && string.Equals(FreeTransformation, lastPreviewedFree, StringComparison.Ordinal))
            return Task.CompletedTask;
        UseFreeTransformation = true;
        return StartPreview();
    }

    private SettingTarget? Target(out string? problem)
    {
        problem = null;
        if (UseFreeTransformation)
        {
            if (TransformationTextParser.TryParse(FreeTransformation, out var rotation, out var translation))
                return SettingTarget.Free(rotation, translation);
            problem = "The transformation could not be read. Write a', b', c' in terms of a, b, c and then "
                      + "the new origin, as in -a-c,b,a; 0,0,1/2. Fix the text and press Enter.";
            return null;
        }
        if (SelectedOption is not { } option)
        {
            problem = "Choose a setting in the list, or write a free transformation.";
            return null;
        }
        // The primitive-cell row has its own target; every other row is addressed by its setting's
        // index in the engine table.
        return option.Option.Kind == SettingOptionKind.PrimitiveCell
            ? SettingTarget.ToPrimitive() : SettingTarget.ToSetting(option.Option.Index);
    }

    private async Task PreviewAsync(int ticket, string cellText, SettingTarget target)
    {
        SettingTransformResult? result = null;
        string? failure = null;
        try
        {
            (var completed, result) = await gate.RunAsync(() => ticket == Volatile.Read(ref previewGeneration),
                () => explorer!.Transform(cellText, target)).ConfigureAwait(false);
            // The gate is given a check that this ticket is still the newest. When it reports the
            // run as not completed, nothing is shown and the page stays as the newer run leaves
            // it.
            if (!completed) return;
        }
        catch (Exception fault)
        {
            // The exception goes to Faults and the page shows a plain message instead. Result
            // stays null, so ShowPreview treats it as a failure.
            faults.OnNext(fault);
            failure = "The transformation could not be applied. The engine stopped while writing the new cell. "
                      + "Try another setting or transformation.";
        }
        await ui.RunOnUIThreadAsync(() =>
        {
            // Checked again on the UI thread, because OnShow or another preview may have bumped
            // the counter during the engine call.
            if (ticket != Volatile.Read(ref previewGeneration)) return;
            ShowPreview(result, failure);
        }).ConfigureAwait(false);
    }

    private void ShowPreview(SettingTransformResult? result, string? failure)
    {
        // A result with Success false is treated like no result, so it can never reach the editor.
        preview = result is { Success: true } ? result : null;
        CanUseInEditor = preview is not null;
        if (preview is null)
        {
            PreviewRows = [];
            PreviewText = string.Empty;
            // Without an explicit failure, the engine's diagnostics are joined with spaces. For
            // messages "X." and "Y." the text reads "The transformation could not be applied. X.
            // Y. Check P ...".
            PreviewMessage = failure ?? ("The transformation could not be applied. "
                + string.Join(" ", result?.Diagnostics.Select(d => d.Message) ?? [])
                + " Check P and the origin shift, or choose a setting from the list.");
            return;
        }
        var parameters = preview.CellParameters;
        var rows = new List<InfoRow>
        {
            new("Space group", preview.ReadBack?.Cell?.SGHM ?? string.Empty, string.Empty),
            new("Hall symbol", SpaceGroupIdentification.For(preview.TargetIndex).HallSymbol, string.Empty),
            new("Transformation", preview.TransformationText, string.Empty),
            new("h',k',l'", preview.IndicesText, string.Empty),
        };
        // The six cell rows are added only when the engine returned at least six parameters; a
        // shorter array leaves just the four identity rows.
        if (parameters.Length >= 6)
        {
            rows.Add(new InfoRow("a", SymmetryTable.F(parameters[0]), "Å"));
            rows.Add(new InfoRow("b", SymmetryTable.F(parameters[1]), "Å"));
            rows.Add(new InfoRow("c", SymmetryTable.F(parameters[2]), "Å"));
            rows.Add(new InfoRow("α", SymmetryTable.F(parameters[3], 3), "°"));
            rows.Add(new InfoRow("β", SymmetryTable.F(parameters[4], 3), "°"));
            rows.Add(new InfoRow("γ", SymmetryTable.F(parameters[5], 3), "°"));
        }
        PreviewRows = rows;
        PreviewText = preview.CellText;
        // An expansion to P 1 still counts as a success, but the page says so.
        PreviewMessage = preview.ExpandedToP1
            ? "No setting of the table has these operations: the new cell is written in P 1 with every atom of the cell."
            : string.Empty;
    }

    internal async Task UseInEditorAsync()
    {
        // Read once into a local so that a preview replaced during the await does not change what
        // is sent.
        var result = preview;
        if (result is null) return;
        var description = result.ReadBack?.Cell?.SGHM ?? string.Empty;
        await useInEditor(result.CellText, description).ConfigureAwait(false);
    }
}
