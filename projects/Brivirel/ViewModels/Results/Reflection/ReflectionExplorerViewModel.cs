/*
 * Explains one reflection of a loaded experiment. Show stores the cell and reflection list, and
 * every change of reflection or block size runs RequestExplain. RequestExplain calls the explainer
 * on a pool thread, grows the block until the active member draws enough planes, and hands the
 * result to Apply on the UI thread. Apply fills the members, the plane range, the default plane
 * and the Argand terms. RebuildViews then turns the explanation into a band-coloured 3-D structure
 * with plane annotations, plus a plane panel sliced around the shown plane. The flags applying,
 * settingBlock and settingPlane keep these programmatic assignments from firing the reactive
 * subscriptions, and explainGate tickets let only the latest request publish.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Math;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.DiffractogramProcessing;
using Brivirel.ViewModels.Results.Structure;
using Brivirel.ViewModels.Tools.DiffractionSimulator;
using ReactiveUI;
using Pelrenia.CIF;
using Viewer3D;
using Viewer3D.Crystal;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results.Reflection;

/// <summary>
/// The reflection explorer: for one reflection of the loaded experiment, its
/// lattice planes in the crystal structure (one plane set per member), the
/// structure factor as a vector sum of the atoms' contributions, reciprocal
/// space and Bragg's law — four pages sharing one explanation and one set of
/// controls (reflection, block size, member and plane).
/// </summary>
public sealed partial class ReflectionExplorerViewModel : ViewModelBase
{
    /// <summary>
    /// The distance bands of an atom position from its plane, as fractions of
    /// the plane spacing d, with their legend labels.
    /// </summary>
    internal static readonly (double Value, string Label)[] Bands =
    [
        (0.0001, "on the plane"),
        (0.125, "≤ 0.125 d"),
        (0.25, "≤ 0.25 d"),
        (0.375, "≤ 0.375 d"),
        (0.5, "≤ 0.5 d"),
    ];

    // 5-class diverging palette (ColorBrewer Spectral), red = on the plane to
    // blue = farthest; used by the Argand terms, the atom groups and the legend.
    private static readonly Rgba[] BandColors =
    [
        new(0xD5, 0x3E, 0x4F, 0xFF),
        new(0xFC, 0x8D, 0x59, 0xFF),
        new(0xFE, 0xE0, 0x8B, 0xFF),
        new(0x99, 0xD5, 0x94, 0xFF),
        new(0x32, 0x88, 0xBD, 0xFF),
    ];

    // Okabe–Ito colour-blind-safe palette plus a neutral grey, one colour per
    // member drawn together; members past the eighth reuse the colours in order.
    private static readonly Rgba[] MemberColors =
    [
        new(0x00, 0x72, 0xB2, 0xFF),
        new(0xE6, 0x9F, 0x00, 0xFF),
        new(0x00, 0x9E, 0x73, 0xFF),
        new(0xCC, 0x79, 0xA7, 0xFF),
        new(0x56, 0xB4, 0xE9, 0xFF),
        new(0xD5, 0x5E, 0x00, 0xFF),
        new(0xF0, 0xE4, 0x42, 0xFF),
        new(0x78, 0x78, 0x78, 0xFF),
    ];

    /// <summary>
    /// Colours of the selected-term markers that TermMarkers draws, one marker for each copy of the
    /// term's position in the block.
    /// </summary>
    private static readonly Rgba SelectedTermOutline = new(0x1E, 0x1E, 0x1E, 0xFF);
    private static readonly Rgba SelectedTermHalo = new(0xFF, 0xC8, 0x00, 0xFF);
    // Atoms are coloured by group: the distance bands.
    private static readonly CrystalAppearance GroupAppearance = CrystalAppearance.Default with
    {
        ColorScheme = AtomColorScheme.Group,
    };

    // At least this many planes of the active member are drawn; the block grows
    // to at most this many cells along each axis to get them.
    private const int MinimumDrawnPlanes = 3;
    /// <summary>
    /// The typed block sizes are clamped to 1..4 elsewhere with a literal 4, the same value as this
    /// cap, so a grown block still passes that clamp unchanged.
    /// </summary>
    private const int MaxGrowDimension = 4;
    // The plane panel's margin around the shown atoms, in largest sphere radii.
    private const float PlaneScreenMargin = 1.25f;

    /// <summary>
    /// Resolved in the constructor from the argument, then the locator, then a new
    /// ReflectionExplainer. The same instance is passed to the Reciprocal page.
    /// </summary>
    private readonly IReflectionExplainer explainer;
    /// <summary>
    /// May stay null. OnUi then runs its action inline on the calling thread, which in
    /// RequestExplain is a pool thread.
    /// </summary>
    private readonly IUIThreadServices? ui;
    /// <summary>
    /// Each request takes a ticket from Begin, and IsCurrent(ticket) is checked before anything is
    /// published. EnterAsync and Exit bracket the work of one run, Abandon closes a ticket that
    /// never entered, and HasPending decides whether IsBusy may clear.
    /// </summary>
    private readonly LatestWinsGate explainGate = new();
    /// <summary>
    /// One builder is reused for the plane panel's block scene and for the extra spheres of near
    /// atoms outside the cells.
    /// </summary>
    private readonly CrystalSceneBuilder sceneBuilder = new();
    /// <summary>
    /// Set by Show and cleared by Clear. RequestExplain copies it into a local at request time, so
    /// a later Show cannot change a run already queued.
    /// </summary>
    private ReflectionExplorerInput? input;
    /// <summary>
    /// The structure built from the input cell, whose atoms ChooseBusiestPlane and RebuildViews
    /// use. It is null while nothing is loaded.
    /// </summary>
    private ResultsStructureInput? structureInput;
    /// <summary>
    /// The cell's resolved axes. ViewerNormal and NormalDirectionLabel need it, and it is null
    /// after Clear.
    /// </summary>
    private CrystalFrame? frame;
    /// <summary>
    /// True during Apply and during the range update in RebuildViews. It mutes the member and plane
    /// subscriptions and makes RebuildViews stop after refreshing the term text, so Apply ends in
    /// exactly one full redraw.
    /// </summary>
    private bool applying;
    /// <summary>
    /// Only the first Show sets the block from InitialBlock. Later Shows keep whatever block the
    /// user typed or the growth chose.
    /// </summary>
    private bool opened;
    /// <summary>
    /// Raised only inside SetBlock, so the block subscription ignores its three assignments.
    /// </summary>
    private bool settingBlock;
    // The reflection the current explanation is of (null while none succeeded).
    private ReflectionChoice? explainedChoice;
    // True once the user has picked a plane; the default choice then leaves it alone.
    private bool planeChosenByUser;
    /// <summary>
    /// Raised while ChooseBusiestPlane writes PlaneIndex, so the default choice is not mistaken for
    /// the user's. That matters when it runs from the member subscription, outside applying.
    /// </summary>
    private bool settingPlane;
    /// <summary>
    /// Backing field of Terms. RebuildTerms and RebuildViews index into it, so it stays in step
    /// with the active member.
    /// </summary>
    private IReadOnlyList<ArgandTerm> terms = [];
    /// <summary>
    /// Backing field of Argand. It is null whenever there is no successful explanation or active
    /// set.
    /// </summary>
    private ArgandDiagram? argand;

    /// <summary>
    /// The designer and XAML path: both services come from the locator or the fallbacks in the
    /// internal constructor.
    /// </summary>
    public ReflectionExplorerViewModel()
        : this(null, null)
    {
    }

    /// <summary>
    /// Either argument may be null, and each falls back separately. All reactive wiring is done
    /// here, so the subscriptions below exist before the first Show.
    /// </summary>
    internal ReflectionExplorerViewModel(IReflectionExplainer? explainer, IUIThreadServices? ui)
    {
        SelectedTermIndex = -1;
        SelectedTermText = string.Empty;
        Choices = [];
        // The block starts at 1 × 1 × 1 until the first Show replaces it with the input's initial
        // size.
        BlockA = 1;
        BlockB = 1;
        BlockC = 1;
        SummaryText = "Click a reflection mark in the fit chart, or select a reflection in the Reflections tab and choose Show planes.";
        FNote = "Vector sum with real f and Debye-Waller only (no anomalous dispersion).";
        BlockNote = string.Empty;
        PlaneAtomsNote = string.Empty;
        // Resolution order: the injected explainer, then the registered one, then a new instance,
        // so explainer is never null.
        this.explainer = explainer ?? Locator.ConstantContainer.Resolve<IReflectionExplainer>() ?? new ReflectionExplainer();
        this.ui = ui ?? Locator.ConstantContainer.Resolve<IUIThreadServices>();
        // The band colouring depends on the scheme being locked here. Without it, a stored or user
        // scheme could replace the distance colours.
        PlanesStructure = new CrystalStructureViewModel
        {
            KeepViewChoices = true,
            LockColorScheme = true,
            CanChooseExtent = false,
            CanShowCoordinationInHost = false,
            ShowOptions = false,
        };
        // Both sub-pages get the same UI services, so their published state is marshalled the same
        // way.
        Reciprocal = new ReflectionReciprocalSpaceViewModel(this.explainer, this.ui);
        BraggLaw = new ReflectionBraggLawViewModel(this.ui);
        // The four pages of the Explorer, addressed by ViewIndex.
        Pages =
        [
            new ReflectionPlanesPage(this),
            new ReflectionStructureFactorPage(this),
            new ReflectionReciprocalSpacePage(this),
            new ReflectionBraggLawPage(this),
        ];
        // Set before the ViewIndex subscription, although WhenAnyValue emits the current index at
        // once and assigns the same page again.
        CurrentPage = Pages[0];
        // The shown page follows ViewIndex, clamped to the pages.
        this.WhenAnyValue(x => x.ViewIndex).Subscribe(i => CurrentPage = Pages[Math.Clamp(i, 0, Pages.Count - 1)]);
        // Enabled only while the explanation succeeded, which is also the only time RebuildViews
        // can set ActiveNormal.
        LookAlongNormalCommand = ReactiveCommand.Create(
            LookAlongNormal,
            this.WhenAnyValue(x => x.Explanation).Select(e => e is { Success: true }));
        FocusViewsCommand = ReactiveCommand.Create(() =>
        {
            // Focusing applies only while the Views window is docked.
            if (!ViewsWindow.IsDetached)
            {
                ViewsFocused = true;
            }
        }, ViewsWindow.WhenAnyValue(x => x.IsDetached).Select(detached => !detached));
        // Enabled only while ViewsFocused is true. Its counterpart is enabled only while the
        // window is docked.
        ExitFocusCommand = ReactiveCommand.Create(() => { ViewsFocused = false; }, this.WhenAnyValue(x => x.ViewsFocused));
        // Detaching the Views window ends the focus state.
        ViewsWindow.WhenAnyValue(x => x.IsDetached)
            .Where(detached => detached && ViewsFocused)
            .Subscribe(_ => ViewsFocused = false);
        // Reflection and block changes re-explain the reflection. Skip(1) drops
        // the initial value; SetBlock's assignments are suppressed, since whoever
        // sets the three blocks at once requests the explanation itself.
        this.WhenAnyValue(x => x.Selected, x => x.BlockA, x => x.BlockB, x => x.BlockC).Skip(1)
            .Where(_ => !settingBlock)
            .Subscribe(_ => RequestExplain());
        // A new active member rebuilds the terms, re-chooses the default plane
        // against this member's planes and grows the block if they do not show.
        this.WhenAnyValue(x => x.ActiveMemberIndex).Skip(1)
            .Where(_ => !applying)
            .Subscribe(_ =>
            {
                // Terms are rebuilt first because their band colours come from the new member's
                // position fractions. The display subscription below, registered later, then
                // redraws with terms that are already current.
                RebuildTerms();
                // Forgetting the user's plane lets ChooseBusiestPlane choose again for the new
                // member, since plane indices of different members are not comparable.
                planeChosenByUser = false;
                ChooseBusiestPlane();
                // This may queue a new explanation. Because the reflection is unchanged,
                // RequestExplain keeps this member index.
                GrowForActiveMember();
            });
        // An explicit plane choice by the user (never the default choice) is
        // respected from then on.
        this.WhenAnyValue(x => x.PlaneIndex).Skip(1)
            .Where(_ => !applying && !settingPlane)
            .Subscribe(_ => planeChosenByUser = true);
        // Display state redraws the views.
        this.WhenAnyValue(
                x => x.ShowAllMembers,
                x => x.ActiveMemberIndex,
                x => x.PlaneIndex,
                x => x.SelectedTermIndex)
            .Skip(1)
            .Subscribe(_ => RebuildViews());
        // The reciprocal-space and Bragg's-law pages are computed from the
        // explanation, and only while they are shown.
        this.WhenAnyValue(x => x.ViewIndex, x => x.Explanation).Subscribe(_ => UpdateReciprocal());
        // WhenAnyValue emits on subscribe, so both pages start cleared. Indices 2 and 3 in the
        // Update methods match the order of Pages above.
        this.WhenAnyValue(x => x.ViewIndex, x => x.Explanation).Subscribe(_ => UpdateBraggLaw());
    }

    // ===== Views: pages and their state =====================================

    /// <summary>The four pages of the Explorer, in order.</summary>
    public IReadOnlyList<ReflectionExplorerPage> Pages { get; }

    /// <summary>The Reciprocal page's content (computed only while that page shows).</summary>
    public ReflectionReciprocalSpaceViewModel Reciprocal { get; }

    /// <summary>The Bragg's-law page's content (computed only while that page shows).</summary>
    public ReflectionBraggLawViewModel BraggLaw { get; }

    /// <summary>The index of the shown page.</summary>
    [Reactive] public partial int ViewIndex { get; set; }

    /// <summary>The shown page (kept in step with <see cref="ViewIndex"/>), for display.</summary>
    [Reactive] public partial ReflectionExplorerPage CurrentPage { get; private set; }

    // ===== Structure factor: the weighted vector sum =========================

    /// <summary>The arrows of <see cref="Argand"/> drawn in order (one contribution each).</summary>
    public IReadOnlyList<ArgandTerm> Terms
    {
        get => terms;
        private set => this.RaiseAndSetIfChanged(ref terms, value);
    }

    /// <summary>
    /// The chained vector sum of the contributions, built by
    /// <see cref="ArgandGeometry.ChainByIndex"/> with each arrow in its band colour.
    /// </summary>
    public ArgandDiagram? Argand
    {
        get => argand;
        private set => this.RaiseAndSetIfChanged(ref argand, value);
    }

    /// <summary>The clicked term (−1 none).</summary>
    [Reactive] public partial int SelectedTermIndex { get; set; }

    /// <summary>
    /// Written by RebuildTerms and also by RebuildViews, which runs even during Apply, so the text
    /// follows the selection either way.
    /// </summary>
    [Reactive] private partial string SelectedTermText { get; set; }

    // ===== Controls (shared by every view) ===================================

    /// <summary>The loaded experiment's reflections.</summary>
    [Reactive] public partial IReadOnlyList<ReflectionChoice> Choices { get; private set; }

    /// <summary>The chosen reflection (the loaded diffractogram's selection when the Explorer opens).</summary>
    [Reactive]
    public partial ReflectionChoice? Selected { get; set; }

    /// <summary>Unit cells drawn along a.</summary>
    [Reactive]
    public partial int BlockA { get; set; }

    /// <summary>Unit cells drawn along b.</summary>
    [Reactive]
    public partial int BlockB { get; set; }

    /// <summary>Unit cells drawn along c.</summary>
    [Reactive]
    public partial int BlockC { get; set; }

    /// <summary>
    /// Draw the planes of every shown member, not only the active member's —
    /// display state, never recomputed.
    /// </summary>
    [Reactive]
    public partial bool ShowAllMembers { get; set; }

    /// <summary>The reflection's members, each a <see cref="PlaneSet"/> with its colour.</summary>
    public ObservableCollection<PlaneMemberOption> Members { get; } = [];

    /// <summary>The member whose planes the views show now.</summary>
    [Reactive]
    public partial int ActiveMemberIndex { get; set; }

    /// <summary>
    /// The plane of <see cref="ActiveMemberIndex"/>'s plane set the scene
    /// isolates, between <see cref="PlaneIndexMin"/> and <see cref="PlaneIndexMax"/>.
    /// </summary>
    [Reactive]
    public partial int PlaneIndex { get; set; }

    /// <summary>The lowest plane index of the active member's plane set.</summary>
    [Reactive] public partial int PlaneIndexMin { get; private set; }

    /// <summary>The highest plane index of the active member's plane set.</summary>
    [Reactive] public partial int PlaneIndexMax { get; private set; }

    /// <summary>The explanation of the shown reflection (null while none).</summary>
    [Reactive]
    public partial ReflectionExplanation? Explanation { get; private set; }

    /// <summary>One line about the reflection (or why it cannot be shown).</summary>
    [Reactive]
    public partial string SummaryText { get; private set; }

    /// <summary>How |F| is computed here, contrasted with the Reflections table's value when the two differ.</summary>
    [Reactive]
    public partial string FNote { get; private set; }

    /// <summary>
    /// Raised synchronously by each request. It is lowered only once the gate reports no pending
    /// run, so overlapping requests keep it raised.
    /// </summary>
    [Reactive] private partial bool IsBusy { get; set; }

    /// <summary>The one-line note shown next to the Block rows when the block had to grow past the typed one (empty while it did not).</summary>
    [Reactive]
    public partial string BlockNote { get; private set; }

    // ===== Structure view ====================================================

    /// <summary>The atom-band legend of the distance presentation (five bands like the contributions).</summary>
    public IReadOnlyList<ColorLegendEntry> BandLegend { get; } = [.. Bands.Select((b, i) => new ColorLegendEntry(b.Label, BandColors[i]))];

    /// <summary>The 3-D structure view the member planes are drawn in.</summary>
    public CrystalStructureViewModel PlanesStructure { get; }

    /// <summary>The stored-style key of the structure view for a phase.</summary>
    public static string PlanesAppearanceKey(string phase) => "Planes:" + phase;

    /// <summary>
    /// Takes the display choices of a structure tab on the next redraw; only
    /// until the first one has been taken.
    /// </summary>
    public void StartPlanesFrom(CrystalStructureViewModel structureTab)
    {
        // Until the first redraw takes the tab, later calls overwrite the pending one, so the most
        // recent tab given wins.
        if (!planesStarted)
        {
            planesStart = structureTab;
        }
    }

    /// <summary>
    /// The tab waiting to be taken by the next RebuildViews. It is cleared once taken.
    /// </summary>
    private CrystalStructureViewModel? planesStart;
    /// <summary>
    /// The appearance given to ShowStructure. It is GroupAppearance until a tab's appearance has
    /// been taken through PlanesBaseFrom.
    /// </summary>
    private CrystalAppearance planesBase = GroupAppearance;
    /// <summary>
    /// Set in RebuildViews after a tab's choices have been taken. From then on StartPlanesFrom is
    /// ignored.
    /// </summary>
    private bool planesStarted;

    /// <summary>
    /// The structure view's appearance from a structure tab's: atoms coloured
    /// by band, annotations shown, per-item style overrides reset.
    /// </summary>
    internal static CrystalAppearance PlanesBaseFrom(CrystalAppearance structure) =>
        structure with
        {
            // The tab's per-item styles would override the band colours.
            ColorScheme = AtomColorScheme.Group,
            ShowAnnotations = true,
            ByGroup = ImmutableDictionary<int, AtomStyle>.Empty,
            ByAtom = ImmutableDictionary<int, AtomStyle>.Empty,
            ByImage = ImmutableDictionary<AtomImage, AtomStyle>.Empty,
            ByBond = ImmutableDictionary<int, BondStyle>.Empty,
            RemovedBonds = ImmutableHashSet<int>.Empty,
            ByPolyhedron = ImmutableDictionary<int, PolyhedronStyle>.Empty,
        };

    // ===== Plane analysis in real space ======================================

    private Task explainTask = Task.CompletedTask;

    /// <summary>The latest explanation run.</summary>
    private Task ExplainTask { set => explainTask = value; }

    /// <summary>The active plane set's normal (viewer frame), for callers that drive the 3-D scene.</summary>
    internal Vector3? ActiveNormal { get; private set; }

    private CrystalStructure? planesInput;

    /// <summary>The structure last given to the structure view.</summary>
    private CrystalStructure? PlanesInput { set => planesInput = value; }

    /// <summary>The plane panel's scene: the structure sliced around the shown plane, with the atoms near it.</summary>
    [Reactive] public partial Scene? PlaneAtomsScene { get; private set; }

    /// <summary>Why the plane panel's scene is as it is (empty while it shows atoms).</summary>
    [Reactive] public partial string PlaneAtomsNote { get; private set; }

    /// <summary>The view of the plane panel's scene.</summary>
    public Camera PlaneAtomsCamera { get; } = new();

    /// <summary>Turns the structure view to look along the plane normal.</summary>
    public ReactiveCommand<Unit, Unit> LookAlongNormalCommand { get; }

    // ===== Views window ======================================================

    /// <summary>The detachable Views window.</summary>
    public DetachToWindowViewModel ViewsWindow { get; } = new();

    /// <summary>Whether the Views windows show instead of the normal layout.</summary>
    [Reactive] public partial bool ViewsFocused { get; set; }
    public ReactiveCommand<Unit, Unit> FocusViewsCommand { get; }
    public ReactiveCommand<Unit, Unit> ExitFocusCommand { get; }

    // ===== Publics =====

    /// <summary>Show an experiment's reflection and open the Explorer on it.</summary>
    public void Show(ReflectionExplorerInput value)
    {
        // A null input is rejected before any state changes.
        ArgumentNullException.ThrowIfNull(value);
        input = value;
        if (!opened)
        {
            // The first Show sets the block from the input's initial size.
            opened = true;
            // Example: InitialBlock 0 gives 1 and InitialBlock 7 gives 4, so the first block stays
            // within the range RequestExplain also clamps to.
            var initial = Math.Clamp(value.InitialBlock, 1, 4);
            // SetBlock keeps the block subscription quiet. The explanation is asked for once,
            // below, through Selected or RequestExplain.
            SetBlock(initial, initial, initial);
        }
        // Rebuilt on every Show, because the new input may carry a different cell.
        structureInput = ResultsStructureAdapter.FromCell(value.Cell);
        // The cell's own axes, read once: plane normals are resolved through
        // these, never by assigning a↔x.
        frame = CrystalAxesResolver.Resolve(value.Cell);
        Choices = value.Choices;
        // An empty list gives null. Otherwise the index is clamped, for example SelectedIndex 9
        // with 5 choices picks index 4, and −1 picks index 0.
        var selection = value.Choices.Count == 0 ? null : value.Choices[Math.Clamp(value.SelectedIndex, 0, value.Choices.Count - 1)];
        // Compared by reference, so a new but equal choice object counts as a change and reaches
        // RequestExplain through the subscription.
        if (ReferenceEquals(selection, Selected))
        {
            // A new diffractogram with the same selection: Selected will not
            // change, so the explanation is asked for here.
            RequestExplain();
        }
        else
        {
            // The assignment fires the Selected subscription, which calls RequestExplain.
            Selected = selection;
        }
    }

    /// <summary>Back to the no-reflection presentation.</summary>
    public void Clear()
    {
        input = null;
        structureInput = null;
        frame = null;
        Choices = [];
        // If Selected is already null, assigning it would not fire the subscription, so the empty
        // presentation is requested directly.
        if (Selected is null)
        {
            RequestExplain();
        }
        else
        {
            // The subscription then runs RequestExplain. With input now null, that applies the
            // empty state.
            Selected = null;
        }
    }

    // ===== Real-space computation ===========================================

    private void RequestExplain()
    {
        // Both are copied to locals because the run reads them later on a pool thread, after the
        // properties may have moved on.
        var current = input;
        var choice = Selected;
        if (current is null || choice is null)
        {
            // A stale result must not be able to land later while nothing is shown.
            explainGate.Begin();
            explainGate.Abandon();
            // Applying a null choice also resets planeChosenByUser, because SameReflection is
            // false when either side is null.
            Apply(null, null);
            return;
        }

        // Out-of-range typed values are clamped, for example 0 gives 1 and 9 gives 4, but the
        // properties keep what was typed unless the block grows.
        var a = Math.Clamp(BlockA, 1, 4);
        var b = Math.Clamp(BlockB, 1, 4);
        var c = Math.Clamp(BlockC, 1, 4);
        // Re-explaining the same reflection keeps its active member; a new
        // reflection starts at the first.
        var member = ReferenceEquals(choice, explainedChoice) ? ActiveMemberIndex : 0;
        var ticket = explainGate.Begin();
        // Set on the calling thread before the run starts, so the busy state shows at once.
        IsBusy = true;
        ExplainTask = Task.Run(async () =>
        {
            // Records whether EnterAsync returned. It decides between Exit and Abandon in finally,
            // including when the wait itself throws.
            var entered = false;
            try
            {
                // One run at a time; a run overtaken while waiting does nothing.
                await explainGate.EnterAsync().ConfigureAwait(false);
                entered = true;
                // The request was overtaken while waiting. The finally block still exits the gate,
                // and this run publishes nothing.
                if (!explainGate.IsCurrent(ticket))
                {
                    return;
                }

                // The costly call runs off the UI thread with the clamped block.
                var e = explainer.ExplainResults(current.Cell, choice.H, choice.K, choice.L, current.Lambda, a, b, c);
                // Kept so the UI step can tell whether the block grew.
                var asked = (a, b, c);
                // Grow the block until the active member draws enough planes,
                // re-explaining at each size.
                while (e is { Success: true } && e.Members is { Count: > 0 }
                    && e.Members[Math.Clamp(member, 0, e.Members.Count - 1)] is { } set
                    && PlaneBlockMath.DrawnPlanes(set) < MinimumDrawnPlanes
                    && PlaneBlockMath.Grow(set.H, set.K, set.L, a, b, c, MaxGrowDimension) is { } grown)
                {
                    (a, b, c) = grown;
                    e = explainer.ExplainResults(current.Cell, choice.H, choice.K, choice.L, current.Lambda, a, b, c);
                }

                // The final block size. It equals asked when the first explanation already drew
                // enough planes or Grow found nothing larger.
                var used = (a, b, c);
                await OnUi(() =>
                {
                    // Checked again on the UI thread, because a newer request may have begun while
                    // this action was queued.
                    if (explainGate.IsCurrent(ticket))
                    {
                        if (used != asked)
                        {
                            // SetBlock writes the grown size silently. A plain assignment would
                            // fire the block subscription and start another explanation of the
                            // same block.
                            SetBlock(used.a, used.b, used.c);
                        }

                        BlockNote = used == asked ? string.Empty : GrownBlockNote(used.a, used.b, used.c);
                        // The member is passed through so Apply can clamp it against this
                        // explanation's member count.
                        Apply(e, choice, member);
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failed run replaces the shown explanation with its error.
                await OnUi(() =>
                {
                    if (explainGate.IsCurrent(ticket))
                    {
                        // The order matters here: Apply(null) writes the default summary first,
                        // and the error text then replaces it.
                        Apply(null, choice);
                        SummaryText = "The reflection could not be explained: " + ex.Message;
                    }
                }).ConfigureAwait(false);
            }
            finally
            {
                if (entered)
                {
                    // Exit follows a successful EnterAsync and lets the next queued run enter.
                    explainGate.Exit();
                }
                else
                {
                    // Abandon closes a ticket whose run never got past EnterAsync.
                    explainGate.Abandon();
                }

                await OnUi(() =>
                {
                    // While a newer request is still pending, the busy state stays raised for it.
                    if (!explainGate.HasPending)
                    {
                        IsBusy = false;
                    }
                }).ConfigureAwait(false);
            }
        });
    }

    // Assigns the three block sizes as one change: the block subscription stays
    // quiet, so the reflection is not re-explained for each of them.
    private void SetBlock(int a, int b, int c)
    {
        settingBlock = true;
        // The finally block lowers the flag even if a setter throws, so later block edits still
        // re-explain.
        try
        {
            BlockA = a;
            BlockB = b;
            BlockC = c;
        }
        finally
        {
            settingBlock = false;
        }
    }

    /// <summary>
    /// Example: 2, 1, 3 gives "Showing 2 × 1 × 3 unit cells so that at least 3 planes are visible."
    /// The invariant culture keeps the text the same in every locale.
    /// </summary>
    internal static string GrownBlockNote(int a, int b, int c) =>
        string.Create(CultureInfo.InvariantCulture, $"Showing {a} × {b} × {c} unit cells so that at least {MinimumDrawnPlanes} planes are visible.");

    /// <summary>Applies through the UI thread when there is one (it publishes observable state); runs inline otherwise.</summary>
    private Task OnUi(Action action)
    {
        // Without UI services the action runs on the calling thread, and the completed task lets
        // awaiting callers continue at once.
        if (ui is null)
        {
            action();
            return Task.CompletedTask;
        }

        return ui.RunOnUIThreadAsync(action);
    }

    // ===== Planes page: the block fits the drawn planes of the active member =====

    /// <summary>
    /// Re-explains with a grown block when the active member's plane set draws
    /// fewer than <see cref="MinimumDrawnPlanes"/> planes and
    /// <see cref="PlaneBlockMath.Grow"/> finds a larger block.
    /// </summary>
    private void GrowForActiveMember()
    {
        // This repeats the loop test in RequestExplain, so a re-explanation is requested only when
        // growth can actually happen. The growing itself happens in that loop.
        var set = ActiveSet();
        if (set is not null && PlaneBlockMath.DrawnPlanes(set) < MinimumDrawnPlanes
            && PlaneBlockMath.Grow(set.H, set.K, set.L, Math.Clamp(BlockA, 1, 4), Math.Clamp(BlockB, 1, 4), Math.Clamp(BlockC, 1, 4), MaxGrowDimension) is not null)
        {
            RequestExplain();
        }
    }

    /// <summary>Shows an explanation: the summary and note, the members, the plane range and default plane, the terms, and the views.</summary>
    private void Apply(ReflectionExplanation? e, ReflectionChoice? choice, int member = 0)
    {
        // Raised for the whole update, so the many property assignments below neither re-explain
        // nor mark the plane as chosen by the user.
        applying = true;
        try
        {
            // A new reflection starts "not chosen by user"; explanations of the
            // same reflection keep the user's plane.
            if (!SameReflection(explainedChoice, choice))
            {
                planeChosenByUser = false;
            }

            Explanation = e;
            // Only a successful explanation is remembered. After a failure the next request starts
            // at member 0.
            explainedChoice = e is { Success: true } ? choice : null;
            SummaryText = Summary(e);
            // The note compares the table's |F| with the explained one and names USystematic when
            // the input sets it.
            FNote = Note(e, choice, input?.USystematic);
            Members.Clear();
            if (e is { Success: true })
            {
                for (var i = 0; i < e.Members.Count; i++)
                {
                    // Colours cycle through the palette by member index, so the ninth member
                    // (index 8) takes the first colour again.
                    var option = new PlaneMemberOption(e.Members[i], MemberColors[i % MemberColors.Length]);
                    // Showing or hiding a member redraws the views.
                    option.WhenAnyValue(x => x.IsShown).Skip(1).Subscribe(_ => RebuildViews());
                    Members.Add(option);
                }
            }

            // Example: member 3 requested with 2 members gives 1. The assignment happens under
            // applying, so the member subscription does not run.
            ActiveMemberIndex = Members.Count == 0 ? 0 : Math.Clamp(member, 0, Members.Count - 1);
            // The range is set before the default plane, so PlaneIndex is first clamped into the
            // new range. ChooseBusiestPlane may then replace it, unless the user's choice is being
            // kept.
            SetPlaneRange();
            ChooseBusiestPlane();
            // Any old selection is dropped first. RebuildTerms keeps selectedBefore only while it
            // is in range, so −1 stays −1.
            SelectedTermIndex = -1;
            RebuildTerms();
        }
        finally
        {
            applying = false;
        }

        // Runs after applying is lowered. The redraws triggered during Apply all returned early,
        // so this is the single full redraw.
        RebuildViews();
    }

    private void RebuildTerms()
    {
        // Remembered so that switching members keeps the clicked term when the new member has at
        // least as many terms.
        var selectedBefore = SelectedTermIndex;
        if (Explanation is not { Success: true } e || ActiveSet() is not { } set)
        {
            Argand = null;
            Terms = [];
            SelectedTermIndex = -1;
            SelectedTermText = string.Empty;
            return;
        }

        // The Argand arrows take their position's band colour, like the atoms.
        static Rgba BandColor(PlaneSet set, int i) =>
            i < set.PositionFractions.Count ? BandColors[Band(Math.Abs(set.PositionFractions[i]))] : Rgba.Gray;
        // The colour callback receives each contribution's index, so the arrow colours match the
        // atom bands of the same member.
        Argand = ArgandGeometry.ChainByIndex(e.Contributions, i => BandColor(set, i).ToArgb());
        var list = new List<ArgandTerm>(e.Contributions.Count);
        list.AddRange(e.Contributions.Select((t, i) =>
            new ArgandTerm(t.Label, t.Element, t.Re, t.Im, i < set.PositionFractions.Count ? set.PositionFractions[i] : t.PlaneFraction, BandColor(set, i))));
        Terms = list;
        // Example: with 5 terms a previous selection of 7 becomes −1, and its text is emptied on
        // the next line.
        SelectedTermIndex = selectedBefore < terms.Count ? selectedBefore : -1;
        SelectedTermText = SelectedTermIndex >= 0 ? terms[SelectedTermIndex].Text : string.Empty;
    }

    private void SetPlaneRange()
    {
        var set = ActiveSet();
        // With no active set the range collapses to 0..0.
        PlaneIndexMin = set?.FirstPlane ?? 0;
        PlaneIndexMax = set?.LastPlane ?? 0;
        // Example: PlaneIndex 5 with the range −2..3 becomes 3. Inside a range the index is
        // unchanged.
        PlaneIndex = Math.Clamp(PlaneIndex, PlaneIndexMin, PlaneIndexMax);
    }

    private static bool SameReflection(ReflectionChoice? a, ReflectionChoice? b)
    {
        // Two nulls do not count as the same reflection, so clearing always forgets the user's
        // plane.
        return a is not null && b is not null && a.PhaseLabel == b.PhaseLabel && a.H == b.H && a.K == b.K && a.L == b.L;
    }

    // ===== The panel's default plane ========================================

    /// <summary>
    /// Chooses the plane of the active member's plane family with the most
    /// atomic positions in it, never overriding a choice the user already made.
    /// </summary>
    private void ChooseBusiestPlane()
    {
        // A user choice is never overridden. Missing data leaves the current plane as it is.
        if (planeChosenByUser
            || Explanation is not { Success: true } e
            || structureInput is not { } structure
            || this.frame is not { } frame
            || ActiveSet() is not { } set)
        {
            return;
        }

        var cell = structure.Structure.Cell;
        // The plane family's own orientation, from the indices this member is
        // explained with.
        if (ViewerNormal(frame, cell, set.H, set.K, set.L) is not { } normal)
        {
            return;
        }

        // The busiest plane of the block over FirstPlane..LastPlane, the
        // positions mapped to planes by the reflection's d along the normal.
        var best = PlaneBlockMath.MostPopulated(
            structure.Structure.Atoms, cell, normal, (float)e.D,
            set.FirstPlane, set.LastPlane, BlockA, BlockB, BlockC);
        settingPlane = true;
        try
        {
            // Min, Max and Index are all written under settingPlane, so the plane subscription
            // cannot flag any of them as the user's.
            PlaneIndexMin = set.FirstPlane;
            PlaneIndexMax = set.LastPlane;
            PlaneIndex = best;
        }
        finally
        {
            settingPlane = false;
        }
    }

    /// <summary>The active member's plane set, or null while none is loaded.</summary>
    private PlaneSet? ActiveSet() =>
        Members.Count == 0 ? null : Members[Math.Clamp(ActiveMemberIndex, 0, Members.Count - 1)].Set;

    // ===== The pages ========================================================

    private void UpdateReciprocal()
    {
        // The page is cleared whenever there is no successful explanation, whichever page is
        // shown.
        if (Explanation is not { Success: true } e || input is null)
        {
            Reciprocal.Clear();
            return;
        }

        // Computed only while page 2 is shown. On other pages the previous content is left alone
        // until the page is shown again.
        if (ViewIndex == 2)
        {
            Reciprocal.Show(new ReciprocalRequest(input.Cell, e.H, e.K, e.L, input.Lambda, e.TwoTheta));
        }
    }

    private void UpdateBraggLaw()
    {
        if (Explanation is not { Success: true } e || input is null)
        {
            BraggLaw.Clear();
            return;
        }

        // Bragg's law needs only d and λ from the explanation and input, and it is computed only
        // while page 3 shows.
        if (ViewIndex == 3)
        {
            BraggLaw.Show(new BraggRequest(e.D, input.Lambda));
        }
    }

    /// <summary>
    /// Redraws the structure view (the member planes, the active member's
    /// normal and spacing, the selected term, the banded atoms) and the plane
    /// panel.
    /// </summary>
    private void RebuildViews()
    {
        // This runs even while applying, so the selected term's text is never left stale.
        SelectedTermText = SelectedTermIndex >= 0 && SelectedTermIndex < terms.Count ? terms[SelectedTermIndex].Text : string.Empty;
        if (applying)
        {
            return;
        }

        // The panel's plane range follows the member; only on an actual change.
        if (ActiveSet() is { } memberSet && (PlaneIndexMin != memberSet.FirstPlane || PlaneIndexMax != memberSet.LastPlane))
        {
            applying = true;
            try
            {
                SetPlaneRange();
            }
            finally
            {
                applying = false;
            }
        }

        // Every input of the drawing must be present. Otherwise both the structure view and the
        // plane panel are emptied.
        if (Explanation is not { Success: true } e || structureInput is not { } lts || this.frame is not { } frame || ActiveSet() is not { } set)
        {
            // Nothing to show: the structure view and the plane panel are emptied.
            ActiveNormal = null;
            PlanesInput = null;
            PlanesStructure.ShowStructure(null, null, null);
            PlaneAtomsScene = null;
            PlaneAtomsNote = string.Empty;
            return;
        }

        var cell = lts.Structure.Cell;
        // Published for LookAlongNormalCommand, and null when the active indices give no normal.
        ActiveNormal = ViewerNormal(frame, cell, set.H, set.K, set.L);
        // The box spans the whole block. For example, BlockA = 2 makes its a edge twice the cell's
        // a vector.
        var box = new CellBox(Vector3.Zero, cell.AVector * BlockA, cell.BVector * BlockB, cell.CVector * BlockC);
        var items = new List<SceneItem>();
        // The active member's planes, or every shown member's, each member in
        // its own colour; the active member's shown plane is highlighted.
        for (var m = 0; m < Members.Count; m++)
        {
            var member = Members[m];
            // The active set is found by comparing sets. When ShowAllMembers is on, the active
            // member is drawn only if it is also shown.
            var isActive = member.Set == set;
            if (!(ShowAllMembers ? member.IsShown : isActive)
                || ViewerNormal(frame, cell, member.H, member.K, member.L) is not { } mNormal)
            {
                continue;
            }

            // Each member gets its own id range.
            var d = (float)e.D;
            // Plane sheets are drawn at alpha 70, and the active member's shown plane is
            // highlighted at alpha 160.
            var half = member.Color with { A = 70 };
            var hit = member.Color with { A = 160 };
            // Member m's ids start at −1 000 000 + m·10 000, so member 2 starts at −980 000. The
            // arrow takes base + 9999, its label + 9998 and the spacing dimension + 9997.
            items.AddRange(PlaneFamilyShapes.Build(mNormal, d, member.Set.FirstPlane, member.Set.LastPlane,
                box, half, isActive ? PlaneIndex : null, hit, idBase: -1_000_000 + m * 10000));
            if (isActive)
            {
                // The normal as an arrow from the shown plane, in the member's
                // colour, with its direction label.
                items.AddRange(NormalArrow(mNormal, PlaneIndex * d, box, frame, member, idBase: -1_000_000 + m * 10000));

                // The spacing d between the shown plane and its neighbour.
                var spacing = SpacingDimension(mNormal, d, PlaneIndex, member.Set, box,
                    member.Color, -1_000_000 + m * 10000 + 9_997);
                if (spacing is not null)
                {
                    items.AddRange(spacing);
                }
            }
        }

        // The bounds are checked against the contributions, which back the term list, so a stale
        // index draws no marker.
        if (SelectedTermIndex >= 0 && SelectedTermIndex < e.Contributions.Count)
        {
            items.AddRange(TermMarkers(e.Contributions[SelectedTermIndex], cell, BlockA, BlockB, BlockC));
        }

        // Atom colour = the distance band of the atom's position from its plane,
        // read like the Argand arrows; the annotations go with the structure.
        var structure = lts.Structure with
        {
            Atoms = [.. lts.Structure.Atoms.Select(atom => atom with { Group = BandOf(e, set, atom) })],
            Groups = [.. Bands.Select((b, i) => new CrystalAtomGroup(b.Label, BandColors[i]))],
            Annotations = items,
        };
        var scene = structure;
        PlanesInput = scene;
        // The display choices of a structure tab are taken once, before
        // ShowStructure, with this tool's base appearance derived from it.
        var structureStart = planesStarted ? null : planesStart;
        if (structureStart is not null)
        {
            planesBase = PlanesBaseFrom(structureStart.Appearance);
        }

        PlanesStructure.ShowStructure(scene, lts.Describer, planesBase);
        if (structureStart is not null)
        {
            // The background is copied only when the appearance did not come from the stored
            // style.
            PlanesStructure.TakeDisplayChoicesFrom(structureStart, withBackground: !PlanesStructure.AppearanceCameFromStore);
            planesStarted = true;
            planesStart = null;
        }

        // The extent follows the block on every redraw, since CanChooseExtent is off.
        PlanesStructure.RestoreExtent(BlockA, BlockB, BlockC, null);
        // The plane panel needs the normal. BuildPlaneAtoms writes PlaneAtomsNote itself, so the
        // note is emptied only when no panel is built.
        PlaneAtomsScene = ActiveNormal is { } normal ? BuildPlaneAtoms(scene, normal, (float)e.D, cell, ActiveColor()) : null;
        if (ActiveNormal is null)
        {
            PlaneAtomsNote = string.Empty;
        }
    }

    /// <summary>The active member's colour.</summary>
    private Rgba ActiveColor() =>
        Members.Count == 0 ? Rgba.Gray : Members[Math.Clamp(ActiveMemberIndex, 0, Members.Count - 1)].Color;

    // ===== The plane panel's real space =====================================

    /// <summary>
    /// The plane panel's scene: the block's structure sliced to ±0.1 d around
    /// the shown plane, the plane's cell grid, spheres for the near atoms that
    /// lie outside the unit cells, the near atoms' labels, and their outline in
    /// the active member's colour; the panel's camera is framed on the outline.
    /// </summary>
    private Scene? BuildPlaneAtoms(CrystalStructure sceneSource, Vector3 normal, float d, CrystalCell cell, Rgba memberColor)
    {
        // The full block is built without annotations or labels, so only atoms and bonds are left
        // to slice.
        var built = sceneBuilder.Build(sceneSource with { Annotations = [] }, new CrystalSceneOptions
        {
            RepeatA = BlockA,
            RepeatB = BlockB,
            RepeatC = BlockC,
            IncludeLabels = false,
        }, GroupAppearance);
        // The shown plane's point along the normal, PlaneIndex·d from the origin.
        var offset = normal * (PlaneIndex * d);
        // Everything further than ±0.1 d from the shown plane is cut away.
        var fragments = SceneSlice.Apply(built.Scene, offset, normal, 0.1f * d, SliceMode.Hide, 60);
        // The plane's section through the block's cells, in grey.
        var planeItems = new List<SceneItem>(fragments.Items);
        // The grid uses a single-cell box repeated BlockA × BlockB × BlockC times, so the cell
        // edges show on the plane.
        planeItems.AddRange(PlaneFamilyShapes.GridSection(normal, PlaneIndex * d,
            new CellBox(Vector3.Zero, cell.AVector, cell.BVector, cell.CVector), BlockA, BlockB, BlockC, Rgba.Gray));
        // This list of atoms near the plane drives the empty case, the labels and the outline
        // below.
        var shown = PlaneBlockMath.ShownAtoms(sceneSource.Atoms, cell, normal, d, PlaneIndex, BlockA, BlockB, BlockC);
        if (shown.Count == 0)
        {
            // No atom near the plane: the panel shows the plane alone.
            PlaneAtomsNote = string.Format(CultureInfo.InvariantCulture, "No atom lies within 0.1 d of plane {0}. Choose another plane.", PlaneIndex);
            return new Scene(planeItems);
        }

        PlaneAtomsNote = string.Empty;
        // DefaultIfEmpty gives a radius of 0 when the slice kept no spheres.
        var maxAtomRadius = fragments.Items.OfType<SphereItem>().Select(s => s.Radius).DefaultIfEmpty().Max();
        // Near atoms outside the unit cells are drawn as their own spheres.
        var outside = shown.Where(a => !a.Inside).ToList();
        if (outside.Count > 0)
        {
            // These atoms are not in the built block, so separate spheres are built for them and
            // their radius joins the margin estimate.
            var spheres = ExtendedAtomSpheres(sceneSource, outside);
            planeItems.AddRange(spheres);
            maxAtomRadius = MathF.Max(maxAtomRadius, spheres.Select(s => s.Radius).DefaultIfEmpty().Max());
        }

        // The label of every near atom, at its position.
        var labelId = -1_000_001;
        foreach (var a in shown)
        {
            planeItems.Add(new LabelItem
            {
                Id = labelId--,
                Position = a.Position,
                Text = sceneSource.Atoms[a.Atom].Label,
                Pickable = false,
            });
        }

        // The outline of the near atoms, widened by a margin of the largest
        // sphere, filled with the active member's colour at low alpha.
        var polygon = PlanePolygon([.. shown.Select(a => a.Position)], normal, PlaneIndex * d, PlaneScreenMargin * (maxAtomRadius > 0 ? maxAtomRadius : 0.5f));
        var polygonColor = memberColor with { A = 70 };
        var fill = MeshShapes.Polygon(polygon, polygonColor, id: -1_020_000);
        // Inserted first, so the translucent fill comes before the atoms and labels in the item
        // list.
        planeItems.Insert(0, new MeshItem
        {
            Id = fill.Id,
            Positions = fill.Positions,
            Indices = fill.Indices,
            Color = fill.Color,
            DoubleSided = true,
            Edges = fill.Edges,
            EdgeColor = memberColor with { A = 255 },
            Pickable = false,
        });
        // The camera looks down the normal, tilted 15° toward the in-plane up direction.
        var up = UpFor(normal, cell);
        PlaneAtomsCamera.LookAlong(-TiltedView(normal, up), up);
        var target = PlaneAtomsCamera.Target;
        // The outline's corners are projected into view space to find its bounding rectangle.
        var screen = polygon.Select(PlaneAtomsCamera.ToView).ToArray();
        var lo = screen.Aggregate(new Vector3(float.MaxValue), Vector3.Min);
        var hi = screen.Aggregate(new Vector3(float.MinValue), Vector3.Max);
        // The centre is taken back to world space and offset by the target. The radius is half the
        // larger extent. Example: lo (−2, −1) and hi (4, 3) give centre (1, 1) and radius max(6,
        // 4)/2 = 3.
        PlaneAtomsCamera.Frame(PlaneAtomsCamera.ToWorld((lo + hi) / 2) + target, MathF.Max(hi.X - lo.X, hi.Y - lo.Y) / 2);
        return new Scene(planeItems);
    }

    /// <summary>
    /// Spheres for the given atoms at their positions outside the unit cells,
    /// without bonds or annotations, with new ids and not pickable.
    /// </summary>
    private List<SphereItem> ExtendedAtomSpheres(CrystalStructure structure, List<PlaneAtom> outside)
    {
        // Copies of the atoms are placed at the near positions outside the cells, without bonds or
        // annotations, so the build yields spheres only.
        var extended = structure with
        {
            Atoms = [.. outside.Select(a => structure.Atoms[a.Atom] with { X = a.X, Y = a.Y, Z = a.Z })],
            Bonds = [],
            Annotations = [],
        };
        // Finite clipping keeps the copies where they are placed instead of folding them back into
        // the cell.
        var built = sceneBuilder.Build(extended, new CrystalSceneOptions
        {
            Clip = CrystalClip.Finite,
            IncludeLabels = false,
        }, GroupAppearance);
        // Fresh, non-pickable ids counting down from −1 030 000, so these spheres cannot be picked
        // as atoms of the block.
        var id = -1_030_000;
        return built.Scene.Items
            .OfType<SphereItem>()
            .Select(s => new SphereItem
            {
                Id = id--,
                Center = s.Center, Radius = s.Radius, Color = s.Color,
                Sectors = s.Sectors, Dashed = s.Dashed, Halo = s.Halo, Pickable = false,
            })
            .ToList();
    }

    /// <summary>A camera's tilt off its look axis: mostly normal, a little of the in-plane context.</summary>
    internal static Vector3 TiltedView(Vector3 normal, Vector3 up)
    {
        // The up direction with its normal component removed, which is the in-plane direction the
        // camera tilts toward.
        var planar = up - Vector3.Dot(up, normal) * normal;
        // When up is parallel to the normal there is no in-plane direction, and the view is the
        // normal itself.
        if (planar.LengthSquared() < 1e-12f)
        {
            return normal;
        }

        const float Degrees = 15;
        var angle = Degrees * (MathF.PI / 180);
        // Example: normal (0, 0, 1) and up (0, 1, 0) give about (0, 0.259, 0.966), which is cos
        // 15° along the normal plus sin 15° in the plane.
        return Vector3.Normalize(MathF.Cos(angle) * normal + MathF.Sin(angle) * Vector3.Normalize(planar));
    }

    /// <summary>
    /// The outline of points in a plane: their convex hull pushed out from its
    /// centroid by the margin, or, for fewer than three distinct points, a
    /// rectangle around the segment they span; lifted to the plane at the offset.
    /// </summary>
    internal static Vector3[] PlanePolygon(IReadOnlyList<Vector3> points, Vector3 normal, float offset, float margin)
    {
        // A deterministic in-plane basis of the shown plane.
        var reference = MathF.Abs(normal.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY;
        // With a unit normal, u and v form an orthonormal pair in the plane.
        var u = Vector3.Normalize(Vector3.Cross(reference, normal));
        var v = Vector3.Cross(normal, u);

        // The points are sorted by x and then y, which the monotone chain requires. The list must
        // not be empty, since hull[0] is read below, and the caller passes at least one shown
        // atom.
        var sorted = points.Select(p => new Vector2(Vector3.Dot(p, u), Vector3.Dot(p, v)))
            .OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
        var hull = ConvexHull(sorted);
        List<Vector2> outline;
        if (hull.Count >= 3)
        {
            var centroid = hull.Aggregate(Vector2.Zero, (s, p) => s + p) / hull.Count;
            // Each vertex moves out by the margin along the ray from the centroid, so the outline
            // grows evenly around the atoms.
            outline = hull.Select(p => p + Vector2.Normalize(p - centroid) * margin).ToList();
        }
        else
        {
            // A point or a segment: a rectangle around it, the margin wide.
            var first = hull[0];
            var last = hull[^1];
            // A single point has no direction, so the x axis of the plane basis is used.
            var along = Vector2.DistanceSquared(first, last) > 1e-8f ? Vector2.Normalize(last - first) : Vector2.UnitX;
            var across = new Vector2(-along.Y, along.X);
            // Example: first (0, 0), last (2, 0) and margin 1 give the corners (−1, −1), (3, −1),
            // (3, 1), (−1, 1), in counterclockwise order.
            outline =
            [
                first - (along + across) * margin,
                last + (along - across) * margin,
                last + (along + across) * margin,
                first - (along - across) * margin,
            ];
        }

        // Each 2-D point is mapped back through u and v and lifted to the plane at the offset
        // along the normal.
        return [.. outline.Select(p => u * p.X + v * p.Y + normal * offset)];
    }

    /// <summary>Convex hull (Andrew's monotone chain), counterclockwise, no repeated endpoint.</summary>
    private static List<Vector2> ConvexHull(List<Vector2> sorted)
    {
        // Positive for a left (counterclockwise) turn o→p→q, zero for collinear points.
        static float Cross(Vector2 o, Vector2 p, Vector2 q) => (p.X - o.X) * (q.Y - o.Y) - (p.Y - o.Y) * (q.X - o.X);
        List<Vector2> GrowChain(IEnumerable<Vector2> order)
        {
            var chain = new List<Vector2>();
            foreach (var p in order)
            {
                // Collinear points drop: only strict turns survive.
                while (chain.Count >= 2 && Cross(chain[^2], chain[^1], p) <= 1e-6f)
                {
                    chain.RemoveAt(chain.Count - 1);
                }

                chain.Add(p);
            }

            // A chain's last point is the first point of the other chain, so it is removed to
            // avoid repeating a vertex.
            chain.RemoveAt(chain.Count - 1);
            return chain;
        }

        var unique = new List<Vector2>();
        foreach (var p in sorted)
        {
            // Sorting puts equal points next to each other, so comparing each point with the last
            // kept one removes duplicates.
            if (unique.Count == 0 || Vector2.DistanceSquared(unique[^1], p) > 1e-8f)
            {
                unique.Add(p);
            }
        }

        if (unique.Count < 3)
        {
            return unique;
        }

        var lower = GrowChain(unique); // counterclockwise
        var upper = GrowChain(((IEnumerable<Vector2>)unique).Reverse()); // counterclockwise again
        var hull = lower.Concat(upper).ToList();
        // When all points are collinear the chains collapse to two points, and the segment's
        // endpoints are returned. Example: (0,0), (1,0), (2,0) give (0,0) and (2,0).
        return hull.Count < 3 ? [unique[0], unique[^1]] : hull;
    }

    /// <summary>
    /// The selected term's position in every cell of the block, the far faces
    /// included, as dashed dark spheres with a yellow halo.
    /// </summary>
    internal static IEnumerable<SceneItem> TermMarkers(PositionContribution term, CrystalCell cell, int blockA, int blockB, int blockC)
    {
        // The same marker radius is used in every cell copy.
        const float Span = 0.9f;
        var id = -1_010_000;
        // Every cell of the block carries the position, up to and including the
        // block's far faces.
        for (var i = 0; i <= blockA; i++)
        {
            for (var j = 0; j <= blockB; j++)
            {
                for (var k = 0; k <= blockC; k++)
                {
                    double sfx = Wrap(term.X) + i, sfy = Wrap(term.Y) + j, sfZ = Wrap(term.Z) + k;
                    // The 1e-6 tolerance keeps positions that lie exactly on a far face.
                    if (sfx <= blockA + 1e-6 && sfy <= blockB + 1e-6 && sfZ <= blockC + 1e-6)
                    {
                        // Dark with a yellow halo: readable against every band colour.
                        yield return new SphereItem
                        {
                            Id = id--,
                            Center = cell.ToCartesian(sfx, sfy, sfZ),
                            Radius = Span,
                            Color = SelectedTermOutline, Dashed = true, Halo = SelectedTermHalo,
                            Pickable = false,
                        };
                    }
                }
            }
        }
    }

    private void LookAlongNormal()
    {
        if (ActiveNormal is { } normal && structureInput is { } lts)
        {
            // Does nothing until RebuildViews has published a normal, and the command is disabled
            // without a successful explanation anyway.
            PlanesStructure.LookAlong(normal, UpFor(normal, lts.Structure.Cell));
        }
    }

    /// <summary>The camera's up direction: the c axis, or the b axis when c is nearly along the normal.</summary>
    private static Vector3 UpFor(Vector3 normal, CrystalCell cell)
    {
        var up = Vector3.Normalize(cell.CVector);
        // If the c axis is within |cos| ≥ 0.9 of the normal it would make a degenerate up
        // direction, so b is used instead.
        return MathF.Abs(Vector3.Dot(up, normal)) >= 0.9f ? Vector3.Normalize(cell.BVector) : up;
    }

    // ===== Pure computations ================================================

    /// <summary>
    /// The band of an atom: the band of the contribution at its position
    /// (positions compared modulo 1), or −1 when none matches.
    /// </summary>
    internal static int BandOf(ReflectionExplanation e, PlaneSet set, CrystalAtom atom)
    {
        // The first contribution at the atom's position decides the band. Its index also selects
        // the set's position fraction, so the two lists must be aligned.
        for (var t = 0; t < e.Contributions.Count; t++)
        {
            var position = e.Contributions[t];
            if (SameModulo(position.X, atom.X) && SameModulo(position.Y, atom.Y) && SameModulo(position.Z, atom.Z))
            {
                return Band(Math.Abs(set.PositionFractions[t]));
            }
        }

        return -1;
    }

    internal static int Band(double absFraction)
    {
        // Each band's limit is an upper bound. Example: 0.2 passes 0.0001 and 0.125 and stops at
        // 0.25, giving band 2.
        for (var i = 0; i < Bands.Length; i++)
        {
            if (absFraction <= Bands[i].Value)
            {
                return i;
            }
        }

        // Anything above the last limit, for example 0.6, falls into the farthest band.
        return Bands.Length - 1;
    }

    private static bool SameModulo(double a, double b)
    {
        // The circular distance on the unit interval. Example: wrapped values 0.99995 and 0.00001
        // give d ≈ 0.99994 and 1 − d ≈ 0.00006, which matches.
        var d = Math.Abs(Wrap(a) - Wrap(b));
        return Math.Min(d, 1 - d) < 0.0001;
    }

    private static double Wrap(double v) => PlaneBlockMath.Wrap(v);

    /// <summary>
    /// The unit normal of plane (hkl) in the viewer frame: the crystal frame's
    /// Cartesian plane normal, expressed in multiples of the frame's axes and
    /// rebuilt from the cell vectors; null when it is undefined.
    /// </summary>
    internal static Vector3? ViewerNormal(CrystalFrame frame, CrystalCell cell, int h, int k, int l)
    {
        // Undefined indices, for example all zero if the resolver rejects them, give no normal.
        if (CrystalAxesResolver.PlaneNormal(frame, [h, k, l]) is not { } cart)
        {
            return null;
        }

        var u = CrystalAxesResolver.ToCartesian(frame, new Point3D(1, 0, 0));
        var w = CrystalAxesResolver.ToCartesian(frame, new Point3D(0, 1, 0));
        var s = CrystalAxesResolver.ToCartesian(frame, new Point3D(0, 0, 1));
        // The determinant of the frame's three axes. A near-zero value means they do not span
        // space, and no normal is returned.
        var det = Triple(u, w, s);
        if (Math.Abs(det) < 1e-12)
        {
            return null;
        }

        // Cramer's rule: the normal as multiples of the frame's a, b, c.
        var ma = Triple(cart, w, s) / det;
        var mb = Triple(u, cart, s) / det;
        var mc = Triple(u, w, cart) / det;
        // Rebuilding from the cell's vectors expresses the same direction in the frame where the
        // scene's atoms and boxes lie.
        var v = cell.AVector * (float)ma + cell.BVector * (float)mb + cell.CVector * (float)mc;
        return v.LengthSquared() > 1e-20f ? Vector3.Normalize(v) : null;
    }

    private static double Triple(Point3D u, Point3D v, Point3D w) =>
        u.X * (v.Y * w.Z - v.Z * w.Y) - u.Y * (v.X * w.Z - v.Z * w.X) + u.Z * (v.X * w.Y - v.Y * w.X);

    /// <summary>The member's normal as a solid arrow from the centre of its plane, in the member's colour, with its direction label at the tip.</summary>
    private static IEnumerable<SceneItem> NormalArrow(Vector3 normal, float offset, CellBox box, CrystalFrame frame, PlaneMemberOption member, int idBase)
    {
        var polygon = PlaneFamilyShapes.Section(normal, offset, box);
        // The arrow starts at the centroid of the plane's section through the box, or at the box
        // centre when the plane misses the box.
        var start = polygon.Length > 0 ? polygon.Aggregate(Vector3.Zero, (s, p) => s + p) / polygon.Length : box.Origin + (box.A + box.B + box.C) / 2;
        // The arrow is 0.35 of the box size long.
        var dEnd = 0.35f * box.Size;
        var end = start + normal * dEnd;
        // Shaft, head and head-length sizes are fixed fractions of the arrow length, so the arrow
        // scales with the block.
        var arrow = MeshShapes.Arrow(start, end, 0.03f * dEnd, 0.08f * dEnd, 0.25f * dEnd, member.Color, id: idBase + 9999);
        // Copied into a non-pickable item, so clicks pass through to the atoms.
        yield return new MeshItem { Id = arrow.Id, Pickable = false, Positions = arrow.Positions, Indices = arrow.Indices, Color = arrow.Color, Lighting = arrow.Lighting };
        yield return new LabelItem
        {
            Id = idBase + 9998,
            Position = end,
            Text = NormalDirectionLabel(frame, member.H, member.K, member.L),
            Size = 14,
            Offset = new Vector2(6, -6),
            Pickable = false,
        };
    }

    /// <summary>The direction of the member's normal in the crystal frame, or the reciprocal indices marked with * when it has none.</summary>
    internal static string NormalDirectionLabel(CrystalFrame frame, int h, int k, int l) =>
        CrystalAxesResolver.NormalDirection(frame, [h, k, l]) is { } n
            ? string.Create(CultureInfo.InvariantCulture, $"[{n[0]} {n[1]} {n[2]}]")
            : string.Create(CultureInfo.InvariantCulture, $"[{h} {k} {l}]*");

    /// <summary>
    /// The spacing d between the shown plane and its neighbour of the family
    /// (the next plane; for the last plane, the previous one), drawn once at a
    /// corner of the plane's polygon and labelled "d = X.XXXX Å".
    /// </summary>
    internal static SceneItem[]? SpacingDimension(Vector3 normal, float d, int planeIndex, PlaneSet set, CellBox box, Rgba color, int id)
    {
        // Example: with planes 0..3, plane 3 measures against plane 2 and any other plane n
        // measures against n + 1.
        var neighbour = planeIndex < set.LastPlane ? planeIndex : planeIndex - 1;
        // A family of a single plane has no neighbour, so no dimension is drawn.
        if (neighbour < set.FirstPlane)
        {
            return null;
        }

        // The lower plane's polygon, or the upper one's when the lower plane
        // misses the block.
        var delta = normal * d;
        var reference = PlaneFamilyShapes.Section(normal, neighbour * d, box);
        var neighbourPolygon = PlaneFamilyShapes.Section(normal, (neighbour + 1) * d, box);
        // The lower plane's section is preferred. The upper one is used only when the lower plane
        // misses the box.
        var polygon = reference.Length > 0 ? reference : neighbourPolygon;
        if (polygon.Length == 0)
        {
            return null;
        }

        var reference0 = polygon[0];
        // When the upper polygon was used, the start point is stepped back by d, so the measure
        // always runs from the lower plane to the upper one.
        var fromPoint = reference.Length > 0 ? reference0 : reference0 - delta;
        var centroid = polygon.Aggregate(Vector3.Zero, (s, p) => s + p) / polygon.Length;
        var toPoint = fromPoint + delta;
        // The direction from the centroid to the corner, along which the dimension is pushed
        // outside the polygon.
        var outward = reference0 - centroid;
        // In the plane's own colour at full alpha.
        var thickness = 0.06f * box.Size;
        var line = color with { A = 255 };
        return MeasureShapes.Dimension(fromPoint, toPoint, outward, thickness, line, SpacingLabel(d), 1.5f, id);
    }

    internal static string SpacingLabel(double d) =>
        string.Create(CultureInfo.InvariantCulture, $"d = {d:F4} Å");

    /// <summary>The one-line summary of the explanation, or its diagnostics when it failed.</summary>
    internal static string Summary(ReflectionExplanation? e)
    {
        if (e is null)
        {
            return "Click a reflection mark in the fit chart, or select a reflection in the Reflections tab and choose Show planes.";
        }

        if (!e.Success)
        {
            // A failed explanation shows all its diagnostic messages joined by spaces.
            return string.Join(" ", [.. e.Diagnostics.Select(d => d.Message)]);
        }

        var status = string.Create(CultureInfo.InvariantCulture, $"({e.H} {e.K} {e.L}): {SpacingLabel(e.D)}, 2θ Bragg = {e.TwoTheta:F3}°, |F| = {e.FAbs:F3}, {PhaseText(e)}, multiplicity {e.Multiplicity}.");
        // Allowed reflections end with the status. Any other status adds its capitalised reason as
        // a sentence.
        return e.Status == ReflectionStatus.Allowed ? status : status + " " + Capitalize(e.Reason) + ".";
    }

    private static string PhaseText(ReflectionExplanation e)
    {
        // Absent statuses, or a phase the explanation marks as undefined, make the phase
        // undefined.
        var modulus = e.Status is ReflectionStatus.AbsentGeneral or ReflectionStatus.AbsentSpecial;
        var modulusText = e.Status == ReflectionStatus.Weak ? " (F ≈ 0)" : string.Empty;
        // Example: a Weak reflection with a defined phase of 12.3° reads "phase of F = 12.3° (F ≈
        // 0)". Absent reflections read "phase of F undefined (|F| = 0)".
        return modulus || !e.PhaseDefined
            ? "phase of F undefined" + (modulusText.Length > 0 ? modulusText : " (|F| = 0)")
            : string.Create(CultureInfo.InvariantCulture, $"phase of F = {e.PhaseDegrees:F1}°{modulusText}");
    }

    /// <summary>
    /// An empty string is returned unchanged, which avoids indexing past its end.
    /// </summary>
    private static string Capitalize(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    /// <summary>The F note: real f with Debye-Waller factors only; when the Reflections table's |F| differs, it names what that value can also include, with USystematic when it is set.</summary>
    internal static string Note(ReflectionExplanation? e, ReflectionChoice? choice, double? uSystematic)
    {
        // Uses a relative tolerance. Example: a table |F| of 100 and an explained 100.005 differ
        // by 0.005, within 1e-4 · 100.005 ≈ 0.01, so no contrast is shown.
        if (e is not { Success: true } || choice?.FAbs is not { } history || !double.IsFinite(history) || Math.Abs(history - e.FAbs) <= 1e-4 * Math.Max(history, e.FAbs))
        {
            // No reflection, a failure, or the table's |F| agrees: nothing to contrast.
            return "Vector sum with real f and Debye-Waller only (no anomalous dispersion).";
        }

        // A USystematic of 0 or null adds no clause. Otherwise its value is shown with four
        // significant digits.
        var uSystematicText = uSystematic is 0 or null ? string.Empty : string.Create(CultureInfo.InvariantCulture, $" and the USystematic of the Experimental ({uSystematic:G4} Å²)");
        return string.Create(CultureInfo.InvariantCulture, $"Vector sum with real f and Debye-Waller only (no anomalous dispersion). The |F| of the Reflections table ({history:F3}) can also include anomalous dispersion (UseAnomalousScattering, true by default){uSystematicText}.");
    }
}
