using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;
using Brivirel.Business.Results;
using Brivirel.Models.Basic;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using Viewer3D;
using Viewer3D.Crystal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Threading.Tasks;
using Pelrenia.Math;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// View model of the crystal structure view.
/// </summary>
public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget {
    /// <summary>
    /// Background options in menu order.
    /// </summary>
    public static IReadOnlyList<string> BackgroundOptions => AppearancePresets.Backgrounds;

    /// <summary>
    /// Outline options in menu order.
    /// </summary>
    public static IReadOnlyList<string> OutlineOptions => AppearancePresets.Outlines;

    /// <summary>
    /// Color-scheme options in menu order.
    /// </summary>
    public static IReadOnlyList<string> ColorSchemeOptions => AppearancePresets.ColorSchemes;

    /// <summary>
    /// Label mode options in menu order.
    /// </summary>
    public static IReadOnlyList<string> LabelTextOptions => AppearancePresets.LabelTexts;

    /// <summary>
    /// The predefined colors a selected object can be assigned.
    /// </summary>
    public static IReadOnlyList<AppearanceColorOption> ColorOptions => AppearancePresets.Colors;

    /// <summary>
    /// Standard bond-length cutoff presets.
    /// </summary>
    public static IReadOnlyList<string> BondLengthOptions { get; } = new[] {
        "Off", "CCDC ×1.0", "CCDC ×1.1", "CCDC ×1.2",
    };

    /// <summary>
    /// Preset names, alphabetically.
    /// </summary>
    public static IReadOnlyList<string> PresetNames { get; }

    /// <summary>
    /// True when the current import-base structure was open in an earlier
    /// session and restored from the app preferences store. False means
    /// the host seeded or resynced the controller in this session.
    /// </summary>
    public bool KeepUserAppearance { get; init; }

    /// <summary>
    /// True when the current base result was open in an earlier session,
    /// so its view tabs should restore their own remembered view from the
    /// same app preferences store.
    /// </summary>
    public bool KeepViewChoices { get; init; }

    /// <summary>
    /// True when chart/color numbering must persist across structures.
    /// </summary>
    public bool LockColorScheme { get; init; }

    /// <summary>
    /// Selected atom ids in full-structure order.
    /// </summary>
    public IReadOnlyList<int> SelectedItemIds {
        get => selectedItemIds;
        // MemberNotNull tells the nullable analysis that the backing field is assigned once the
        // setter runs. Constructors that go through this setter therefore satisfy the non-null
        // contract without assigning the field directly. The same pattern holds for the other
        // string and list properties below.
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(selectedItemIds))] private set => this.RaiseAndSetIfChanged(ref selectedItemIds, value);
    }

    /// <summary>
    /// True when the selection is non-empty.
    /// </summary>
    public bool HasSelection {
        get => hasSelection;
        // RaiseAndSetIfChanged raises a change notification only when the value actually differs,
        // so reassigning the same value does not refire bindings or subscribers.
        private set => this.RaiseAndSetIfChanged(ref hasSelection, value);
    }

    /// <summary>
    /// Number of atoms hidden from the view.
    /// </summary>
    public int HiddenAtomCount {
        get => hiddenAtomCount;
        private set => this.RaiseAndSetIfChanged(ref hiddenAtomCount, value);
    }

    /// <summary>
    /// Compact label for the hidden atom count, empty when none hidden.
    /// </summary>
    public string HiddenAtomsText {
        get => hiddenAtomsText;
        // Like the other MemberNotNull setters, assigning through this property counts as
        // initializing the backing field for nullable analysis.
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(hiddenAtomsText))] private set => this.RaiseAndSetIfChanged(ref hiddenAtomsText, value);
    }

    /// <summary>
    /// Element color key of the current scene (empty when no colored atoms).
    /// </summary>
    public IReadOnlyList<ColorLegendEntry> ColorLegend {
        get => colorLegend;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(colorLegend))] private set => this.RaiseAndSetIfChanged(ref colorLegend, value);
    }

    /// <summary>
    /// True when atoms are visible in the structure view.
    /// </summary>
    public bool ShowAtoms {
        get => showAtoms;
        // Public setter so two-way bindings from the view can toggle it. Subscribers see a change
        // notification only on an actual value change.
        set => this.RaiseAndSetIfChanged(ref showAtoms, value);
    }

    /// <summary>
    /// True when bonds are drawn (mirrored on the controller).
    /// </summary>
    public bool ShowBonds {
        get => showBonds;
        set => this.RaiseAndSetIfChanged(ref showBonds, value);
    }

    /// <summary>
    /// True when the unit cell frame is visible.
    /// </summary>
    public bool ShowCell {
        get => showCell;
        set => this.RaiseAndSetIfChanged(ref showCell, value);
    }

    /// <summary>
    /// True when cation-centred coordination polyhedra are shown (mirrored
    /// on the controller).
    /// </summary>
    public bool ShowPolyhedronCenters {
        get => showPolyhedronCenters;
        set => this.RaiseAndSetIfChanged(ref showPolyhedronCenters, value);
    }

    /// <summary>
    /// Selected color-scheme menu index (mirrored on the controller).
    /// </summary>
    public int ColorSchemeIndex {
        get => colorSchemeIndex;
        // Holds a menu index into ColorSchemeOptions. The setter does not check the range, so
        // callers must keep it within the list's bounds.
        set => this.RaiseAndSetIfChanged(ref colorSchemeIndex, value);
    }

    /// <summary>
    /// Selected label mode index (mirrored on the controller).
    /// </summary>
    public int LabelTextIndex {
        // Holds an index into LabelTextOptions. The setter does not check the range.
        get => labelTextIndex;
        set => this.RaiseAndSetIfChanged(ref labelTextIndex, value);
    }

    /// <summary>
    /// Label size in scene units (mirrored on the controller).
    /// </summary>
    public double LabelSize {
        get => labelSize;
        set => this.RaiseAndSetIfChanged(ref labelSize, value);
    }

    /// <summary>
    /// Selected background menu index (mirrored on the controller).
    /// </summary>
    public int BackgroundIndex {
        get => backgroundIndex;
        // Holds an index into BackgroundOptions. The setter does not check the range.
        set => this.RaiseAndSetIfChanged(ref backgroundIndex, value);
    }

    /// <summary>
    /// Selected outline menu index (mirrored on the controller).
    /// </summary>
    public int OutlineIndex {
        // Holds an index into OutlineOptions. The setter does not check the range.
        get => outlineIndex;
        set => this.RaiseAndSetIfChanged(ref outlineIndex, value);
    }

    /// <summary>
    /// Background color driving the scene host, or null for the default dark gray.
    /// </summary>
    public Rgba? SceneBackground {
        get => sceneBackground;
        // Null is a meaningful value here (the default background), so bindings must handle null
        // rather than treat it as unset.
        private set => this.RaiseAndSetIfChanged(ref sceneBackground, value);
    }

    /// <summary>
    /// Cell edge width driving the scene host, or null when there is no cell.
    /// </summary>
    public double? OutlineWidth {
        get => outlineWidth;
        // Null means there is no cell to outline, distinct from a width of zero.
        private set => this.RaiseAndSetIfChanged(ref outlineWidth, value);
    }

    /// <summary>
    /// Appearance scope backed by this view's selection-bar text boxes.
    /// </summary>
    public AppearanceContextKind ContextKind {
        get => contextKind;
        private set => this.RaiseAndSetIfChanged(ref contextKind, value);
    }

    /// <summary>
    /// Hint shown in the hide-element selection bar box.
    /// </summary>
    public string HideElementText {
        get => hideElementText;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(hideElementText))] private set => this.RaiseAndSetIfChanged(ref hideElementText, value);
    }

    /// <summary>
    /// Hint shown in the hide-site selection bar box.
    /// </summary>
    public string HideSiteText {
        get => hideSiteText;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(hideSiteText))] private set => this.RaiseAndSetIfChanged(ref hideSiteText, value);
    }

    /// <summary>
    /// Hint shown in the show-only-site selection bar box.
    /// </summary>
    public string ShowOnlySiteText {
        get => showOnlySiteText;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(showOnlySiteText))] private set => this.RaiseAndSetIfChanged(ref showOnlySiteText, value);
    }

    /// <summary>
    /// Hint shown on the no-bonds selection actions for site labels.
    /// </summary>
    public string NoBondsSiteText {
        get => noBondsSiteText;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(noBondsSiteText))] private set => this.RaiseAndSetIfChanged(ref noBondsSiteText, value);
    }

    /// <summary>
    /// Hint shown on the no-bonds selection actions for element labels.
    /// </summary>
    public string NoBondsElementText {
        get => noBondsElementText;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(noBondsElementText))] private set => this.RaiseAndSetIfChanged(ref noBondsElementText, value);
    }

    /// <summary>
    /// Command that applies a bond-length cutoff preset.
    /// </summary>
    public ReactiveCommand<string, Unit> BondLengthCommand { get; private set; }

    /// <summary>
    /// True while the selection still contains at least one live bond.
    /// </summary>
    public bool CanDeleteSelectedBonds {
        get => canDeleteSelectedBonds;
        private set => this.RaiseAndSetIfChanged(ref canDeleteSelectedBonds, value);
    }

    /// <summary>
    /// State hint for the delete-bonds selection action.
    /// </summary>
    public string DeleteBondTip {
        get => deleteBondTip;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(deleteBondTip))] private set => this.RaiseAndSetIfChanged(ref deleteBondTip, value);
    }

    /// <summary>
    /// Number of bonds removed from the current structure.
    /// </summary>
    public int RemovedBondCount {
        get => removedBondCount;
        private set => this.RaiseAndSetIfChanged(ref removedBondCount, value);
    }

    /// <summary>
    /// True when at least one bond was removed.
    /// </summary>
    public bool HasRemovedBonds {
        get => hasRemovedBonds;
        private set => this.RaiseAndSetIfChanged(ref hasRemovedBonds, value);
    }

    /// <summary>
    /// Footer count/status hint for explicit bond restoration.
    /// </summary>
    public string RestoreBondsText {
        get => restoreBondsText;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(restoreBondsText))] private set => this.RaiseAndSetIfChanged(ref restoreBondsText, value);
    }

    /// <summary>
    /// State hint for the restore-bonds action.
    /// </summary>
    public string RestoreBondsTip {
        get => restoreBondsTip;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(restoreBondsTip))] private set => this.RaiseAndSetIfChanged(ref restoreBondsTip, value);
    }

    /// <summary>
    /// Deletes the bonds of the selected atoms.
    /// </summary>
    public ReactiveCommand<Unit, Unit> DeleteBondsCommand { get; private set; }

    /// <summary>
    /// Restores all removed bonds.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RestoreAllBondsCommand { get; private set; }

    /// <summary>
    /// True when an undo step is available.
    /// </summary>
    public bool CanUndo {
        get => canUndo;
        private set => this.RaiseAndSetIfChanged(ref canUndo, value);
    }

    /// <summary>
    /// True when a redo step is available.
    /// </summary>
    public bool CanRedo {
        get => canRedo;
        private set => this.RaiseAndSetIfChanged(ref canRedo, value);
    }

    /// <summary>
    /// Bound rows of the Appearance page's individual-atoms section.
    /// </summary>
    public IReadOnlyList<AppearanceRowOption> AtomRows {
        get => atomRows;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(atomRows))] private set => this.RaiseAndSetIfChanged(ref atomRows, value);
    }

    /// <summary>
    /// Bound rows of the Appearance page's polyhedra section.
    /// </summary>
    public IReadOnlyList<AppearanceRowOption> PolyhedronRows {
        get => polyhedronRows;
        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(polyhedronRows))] private set => this.RaiseAndSetIfChanged(ref polyhedronRows, value);
    }

    /// <summary>
    /// Appearance action applied by the contextual bar and Appearance page.
    /// </summary>
    public ReactiveCommand<string, Unit> AppearanceActionCommand { get; private set; }

    /// <summary>
    /// SetColor command used by typed verbs and the right-click menu.
    /// </summary>
    public ReactiveCommand<AppearanceColorOption, Unit> ColorCommand { get; private set; }

    /// <summary>
    /// SetOpacity command used by typed verbs and the right-click menu.
    /// </summary>
    public ReactiveCommand<string, Unit> OpacityCommand { get; private set; }

    /// <summary>
    /// Runs the Appearance page's hide-selection backend.
    /// </summary>
    public ReactiveCommand<Unit, Unit> HideSelectionCommand { get; private set; }

    /// <summary>
    /// Runs the Appearance page's show-all backend.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowAllCommand { get; private set; }

    /// <summary>
    /// Runs the Appearance page's undo backend.
    /// </summary>
    public ReactiveCommand<Unit, Unit> UndoCommand { get; private set; }

    /// <summary>
    /// Runs the Appearance page's redo backend.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RedoCommand { get; private set; }

    /// <summary>
    /// Runs the Appearance page's clear-selection backend.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ClearSelectionCommand { get; private set; }

    /// <summary>
    /// Applies the selected named preset to the active unit.
    /// </summary>
    public ReactiveCommand<string, Unit> ApplyPresetCommand { get; private set; }

    /// <summary>
    /// Applies one choice from a specific surface row's chip.
    /// </summary>
    public ReactiveCommand<AppearanceRowColorChoice, Unit> RowColorCommand { get; private set; }

    /// <summary>
    /// Key under which the appearance of the current structure is stored.
    /// </summary>
    public string AppearanceKey { get; set; }

    /// <summary>
    /// Internal so other code in the assembly can use the same store instance this view model
    /// resolved.
    /// </summary>
    internal IStructureAppearanceStore AppearanceStore {
        get {
            // Resolved lazily on first access and cached in the field, so the container is
            // consulted at most once per instance. Later reads reuse the same store even if the
            // container registration changes.
            return appearanceStore ?? (appearanceStore = Locator.ConstantContainer.Resolve<IStructureAppearanceStore>());
        }
    }

    internal CrystalAppearance Appearance {
        get {
            // Returns whatever appearance.Current holds at the moment of the call. Callers that
            // read it twice may see different objects if the current appearance is replaced in
            // between.
            return appearance.Current;
        }
    }

    /// <summary>
    /// Only this class can set it; outside code can read it but not change it.
    /// </summary>
    internal bool AppearanceCameFromStore { get; private set; }

    /// <summary>
    /// Single exit point for frame-save feedback. It keeps the on-view FramesNotice and the
    /// notification log in agreement, because both always receive the same text. The ok flag is
    /// passed through to AddNotification unchanged.
    /// </summary>
    private void Notify(string text, bool ok) {
        FramesNotice = text;
        AddNotification(BaseLibrary.GOSMessageType.Information, text, ok);
    }
}
