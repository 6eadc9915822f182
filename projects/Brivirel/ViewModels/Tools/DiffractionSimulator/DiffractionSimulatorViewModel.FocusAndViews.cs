using Unit = ReactiveUI.Primitives.RxVoid;
#nullable enable
using System;
using System.Collections.Generic;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Reflection;
using Brivirel.ViewModels.Results.Structure;
using Viewer3D.Crystal;
using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using Brivirel.Business.Crystals.Presets;
using static Pelrenia.Basic.RadiationList;
using Pelrenia.CIF;
using Pelrenia.SearchMatch;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// The Diffraction Simulator: a Cell from the active work, a preset or a work cell, simulated and shown as its structure,
/// its powder pattern and the Argand diagram of a reflection.
/// </summary>
public sealed partial class DiffractionSimulatorViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    /// <summary>
    /// The one area, if any, running on the whole window behind a back button.
    /// </summary>
    [Reactive]
    public partial SimulatorArea FocusedArea { get; private set; }

    /// <summary>Whether the structure is the focused area.</summary>
    [Reactive]
    public partial bool IsStructureFocused { get; private set; }

    /// <summary>Whether the powder pattern is the focused area.</summary>
    [Reactive]
    public partial bool IsPatternFocused { get; private set; }

    /// <summary>Whether the Argand diagram is the focused area.</summary>
    [Reactive]
    public partial bool IsArgandFocused { get; private set; }

    /// <summary>The focused area's own title, for its back button.</summary>
    [Reactive]
    public partial string FocusedTitle { get; private set; }

    /// <summary>Focuses an area, when it is still open: a detached area is standing on its own, not in the column.</summary>
    public ReactiveCommand<SimulatorArea, Unit> FocusCommand { get; private set; } = null!;

    /// <summary>Back to the column of areas.</summary>
    public ReactiveCommand<Unit, Unit> ExitFocusCommand { get; private set; } = null!;

    /// <summary>The focused area, on its own window.</summary>
    public ReactiveCommand<Unit, Unit> DetachFocusedCommand { get; private set; } = null!;

    /// <summary>
    /// The faults thrown by the area commands and by the commands of the areas' own windows.
    /// </summary>
    private IObservable<Exception> ViewFaults => Observable.Merge(
        FocusCommand.ThrownExceptions,
        ExitFocusCommand.ThrownExceptions,
        DetachFocusedCommand.ThrownExceptions,
        StructureWindow.DetachCommand.ThrownExceptions,
        StructureWindow.BringBackCommand.ThrownExceptions,
        PatternWindow.DetachCommand.ThrownExceptions,
        PatternWindow.BringBackCommand.ThrownExceptions,
        ArgandWindow.DetachCommand.ThrownExceptions,
        ArgandWindow.BringBackCommand.ThrownExceptions,
        ReflectionExplorer.FocusViewsCommand.ThrownExceptions,
        ReflectionExplorer.ExitFocusCommand.ThrownExceptions,
        ReflectionExplorer.ViewsWindow.DetachCommand.ThrownExceptions,
        ReflectionExplorer.ViewsWindow.BringBackCommand.ThrownExceptions);

    /// <summary>
    /// Fills the window with one area, unless it is detached or has nothing to show: planes need an open reflection
    /// explorer, acquisition needs the acquisition mode.
    /// </summary>
    public void Focus(SimulatorArea area)
    {
        if (area != SimulatorArea.None)
        {
            // None has no window, so the detached check is skipped for it; Focus(None) always
            // reaches the assignment and works as an exit.
            DetachToWindowViewModel? window = WindowOf(area);

            if (window is not null && window.IsDetached)
            {
                return;
            }
        }

        // Planes and acquisition are refused silently, leaving FocusedArea unchanged, so a command
        // bound to them does nothing while it does not apply.
        if (area == SimulatorArea.Planes && OpenReflectionExplorer is null)
        {
            return;
        }

        if (area == SimulatorArea.Acquisition && !IsAcquisitionMode)
        {
            return;
        }

        FocusedArea = area;
    }

    /// <summary>Back to the column.</summary>
    public void ExitFocus() => FocusedArea = SimulatorArea.None;

    /// <summary>
    /// The detached seat of an area, <c>null</c> where there is none.
    /// </summary>
    private DetachToWindowViewModel? WindowOf(SimulatorArea area) => area switch
    {
        SimulatorArea.Structure => StructureWindow,
        SimulatorArea.Pattern => PatternWindow,
        SimulatorArea.Argand => ArgandWindow,
        SimulatorArea.Planes => ReflectionExplorer.ViewsWindow,
        SimulatorArea.Acquisition => AcquisitionWindow,
        _ => null,
    };

    /// <summary>The window title of each area.</summary>
    private static string? TitleOf(SimulatorArea area) => area switch
    {
        SimulatorArea.Structure => "Structure",
        SimulatorArea.Pattern => "Pattern",
        SimulatorArea.Argand => "Why this reflection: the structure factor",
        SimulatorArea.Acquisition => AcquisitionTitle,
        _ => null,
    };

    /// <summary>
    /// Builds the area command and the observations that keep each area in step with theirs: on focus, detach, and bring
    /// back.
    /// </summary>
    private void InitializeViews()
    {
        FocusCommand = ReactiveCommand.Create<SimulatorArea>(Focus);

        // Both commands are enabled only while some area holds the focus; with nothing focused
        // there is nothing to leave or to detach.
        ExitFocusCommand = ReactiveCommand.Create(
            ExitFocus,
            this.WhenAnyValue(x => x.FocusedArea).Select(a => a != SimulatorArea.None));

        DetachFocusedCommand = ReactiveCommand.Create(
            () => WindowOf(FocusedArea)?.Detach(),
            this.WhenAnyValue(x => x.FocusedArea).Select(a => a != SimulatorArea.None));

        disposables.Add(this.WhenAnyValue(x => x.FocusedArea).Subscribe(area =>
        {
            IsStructureFocused = area == SimulatorArea.Structure;
            IsPatternFocused = area == SimulatorArea.Pattern;
            IsArgandFocused = area == SimulatorArea.Argand;
            IsAcquisitionFocused = area == SimulatorArea.Acquisition;
            // TitleOf returns null for None and for Planes, so FocusedTitle can be null despite
            // its non-nullable type; the back button shows no title in those cases.
            FocusedTitle = TitleOf(area)!;
            // The planes area is focused through the reflection explorer's own flag, so the
            // explorer stays in step when focus moves to or away from planes from this side.
            ReflectionExplorer.ViewsFocused = area == SimulatorArea.Planes;

        }));

        // This mirrors the subscription above in the other direction. Focus can still refuse
        // planes, for example when their window is detached; in that case the explorer's flag
        // stays true while FocusedArea keeps its previous value.
        disposables.Add(ReflectionExplorer
            .WhenAnyValue(x => x.ViewsFocused)
            .Subscribe(focused =>
            {
                if (focused)
                {
                    Focus(SimulatorArea.Planes);
                }
                else if (FocusedArea == SimulatorArea.Planes)
                {
                    FocusedArea = SimulatorArea.None;
                }
            }));

        foreach (SimulatorArea area in new[] { SimulatorArea.Structure, SimulatorArea.Pattern, SimulatorArea.Argand, SimulatorArea.Planes, SimulatorArea.Acquisition })
        {
            // Every area's window is looked up here, so WindowOf must keep returning a window for
            // each of these five areas; a null would throw when the subscriptions are built.
            disposables.Add(WindowOf(area)!
                .WhenAnyValue(x => x.IsDetached)
                .Where(detached => detached && FocusedArea == area)
                .Subscribe(_ => FocusedArea = SimulatorArea.None));
        }

        // Once the explorer closes, the planes area has nothing left to show, so it loses focus
        // and its window is brought back.
        disposables.Add(this.WhenAnyValue(x => x.OpenReflectionExplorer)
            .Where(open => open is null)
            .Subscribe(_ =>
            {
                if (FocusedArea == SimulatorArea.Planes)
                {
                    FocusedArea = SimulatorArea.None;
                }

                ReflectionExplorer.ViewsWindow.BringBack();
            }));
    }

    /// <summary>Back to the column, every area back, windows brought home.</summary>
    private void BringViewsBack()
    {
        // The focus is dropped before the windows come back, so no bring-back lands on an area
        // that is still focused.
        FocusedArea = SimulatorArea.None;
        StructureWindow.BringBack();
        PatternWindow.BringBack();
        ArgandWindow.BringBack();
        ReflectionExplorer.ViewsWindow.BringBack();
        AcquisitionWindow.BringBack();
    }

    /// <summary>
    /// The tip on the open-work radio while the editor's work is the one in the tab open, and the other once it is
    /// not.
    /// </summary>
    /// <param name="open">Whether the editor's work is the tab open.</param>
    private void OnActiveWorkOpen(bool open) => ActiveWorkTip = open ? ActiveWorkTipText : NoActiveWorkTipText;

    /// <summary>
    /// A chosen anode sets &#955;&#8321; from its radiation, unless the change comes from the simulator itself.
    /// </summary>
    private void OnAnodeChosen(AnodeTube anode)
    {
        // The flag stops re-entry: setting Lambda1 can trigger observers that would otherwise call
        // back into this handler or the full-run pipeline.
        if (quiet) return;
        quiet = true;
        // Only λ₁ is taken from the anode. The second argument passed to FromAnode is fixed to
        // false.
        Lambda1 = SimulationRadiation.FromAnode(anode, false).Lambda1;
        // The flag is not reset inside a finally block, so an exception from FromAnode leaves
        // quiet set to true and later anode changes are ignored.
        quiet = false;
    }

    /// <summary>Whether a change of the full-run inputs comes from outside, not from the simulator setting them itself.</summary>
    private bool IsDataNewer(PropertyValues<AnodeTube, double, bool, double, double> _) => !quiet;

    /// <summary>Asks for a new full run when one of its inputs changes.</summary>
    private void OnFullRunInputChanged(PropertyValues<AnodeTube, double, bool, double, double> _) => RequestFull();

    /// <summary>Updates the comparison when the option changes.</summary>
    private void OnFidelityCostChanged(bool _) => UpdateComparison();

    /// <summary>Starts the requested full run and keeps it as the last run.</summary>
    private void OnFullRunRequested((int Token, SimulationRequest Request) sample) => LastRun = RunAsync(sample.Request, sample.Token);

    /// <summary>Whether a rigid molecule's name is the one the view is spinning.</summary>
    private bool IsSelectedRigidBody(string? name) => string.Equals(name, SelectedRigidBody, StringComparison.OrdinalIgnoreCase);

    /// <summary>The element behind a refined atom, <c>X</c> where there is none.</summary>
    internal static string ElementOf(StructureModel model, AtomRef atom)
    {
        IReadOnlyList<SiteOccupant> occupants = model.Sites[atom.Site].Occupants;
        // Only the first occupant is reported for a site that holds several, and an empty or null
        // occupant list gives "X".
        return occupants is not null && occupants.Count > 0 ? occupants[0].Element : "X";
    }

    private sealed record CauseResult(int H, int K, int L, ReflectionExplanation? Explanation, IReadOnlyList<SiteGradient>? Gradients);

    /// <summary>
    /// A dragged atom: its site and image, its lattice offset and cell, and the plane it is dragged in.
    /// </summary>
    internal sealed record AtomDrag(int Site, int Image, LatticeShift Offset, CrystalCell? Cell, Vector3 Normal, Vector3 Anchor, Vector3 Grab);

    /// <summary>Where the simulator's Cell would come from: the Pelrenia editor's active work, a preset, or a work cell.</summary>
    private sealed partial record SourceChoice(CrystalPreset? Preset, IReadOnlyList<SimulatorWorkCell> WorkCells, SimulatorWorkCell? WorkCell);
}
