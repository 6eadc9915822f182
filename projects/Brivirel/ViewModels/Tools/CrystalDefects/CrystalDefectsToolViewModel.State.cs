using System;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Business.Crystals.Presets;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using Pelrenia.CIF;
using Pelrenia.Objects.Crystallography.Defects;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// The Crystal Defects tool page: the defect pickers and the live 3‑D scene built from the
/// chosen cell.
/// </summary>
public sealed partial class CrystalDefectsToolViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    /// <summary>The completion of the latest generation task (tests await it; the UI never blocks on it).</summary>
    internal Task GenerateTask { get; private set; } = Task.CompletedTask;

    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public string ExaggerationNotice
    {
        get => exaggerationNotice;
        [MemberNotNull("field")]
        private set => this.RaiseAndSetIfChanged(ref exaggerationNotice, value);
    }
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public string Notice
    {
        get => notice;
        [MemberNotNull("field")]
        private set => this.RaiseAndSetIfChanged(ref notice, value);
    }

    public ObservableCollection<CellDiagnostic> Diagnostics { get; } = new();
    public CrystalStructureViewModel Structure { get; }
    public CrystalStructureViewModel PerfectStructure { get; }
    public DetachToWindowViewModel ImageWindow { get; } = new();

    /// <summary>
    /// Whether the image fills the page, the cell text and legend beside it hidden.
    /// </summary>
    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public bool ImageFocused
    {
        get => imageFocused;
        set => this.RaiseAndSetIfChanged(ref imageFocused, value);
    }

    public ReactiveCommand<Unit, Unit> FocusImageCommand { get; }
    public ReactiveCommand<Unit, Unit> ExitImageFocusCommand { get; }
    public ReactiveCommand<Unit, Unit> LoadPresetCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyInscriptionCommand { get; }
    public ReactiveCommand<Unit, Unit> PreviousStepCommand { get; }
    public ReactiveCommand<Unit, Unit> NextStepCommand { get; }
    public ReactiveCommand<Unit, Unit> WholeCircuitCommand { get; }
    public ReactiveCommand<Unit, Unit> LookAlongLineCommand { get; }
    public ReactiveCommand<Unit, Unit> LookAlongBCommand { get; }

    [GeneratedCode("ReactiveUI.SourceGenerators.ReactiveGenerator", "4.0.0.0")]
    [ExcludeFromCodeCoverage]
    public bool AllAtomsHidden
    {
        get => allAtomsHidden;
        private set => this.RaiseAndSetIfChanged(ref allAtomsHidden, value);
    }

    /// <summary>
    /// The perfect-crystal counterpart of the current scene (same block and display options,
    /// no defect), or <c>null</c> while it cannot be shown.
    /// </summary>
    internal DefectStructure PerfectScene { get; private set; }

    /// <summary>The current scene (defect or consistent no-defect), or <c>null</c> if generation failed.</summary>
    internal DefectStructure Scene { get; private set; }

    /// <summary>Persistent folder for saved views ("Crystal Defects" under the user folder), or null without one.</summary>
    internal string ImagesFolder
    {
        get
        {
            string a = appState?.FolderUser;
            return a != null && !string.IsNullOrWhiteSpace(a) ? Path.Combine(a, "Crystal Defects") : null;
        }
    }

    /// <summary>The option snapshot for building the scene.</summary>
    internal DefectSceneOptions SceneOptions => new()
    {
        Exaggeration = double.IsFinite(Exaggeration) ? Math.Clamp(Exaggeration, 0, MaxExaggeration) : 1,
        Highlight = Highlight,
        ShowOnlyNear = ShowOnlyNear,
        NearDistance = NearDistance,
        ShowOnePlane = ShowOnePlane,
        PlaneOffset = PlaneOffset,
        ColorMode = EffectiveColorMode,
        StrainComponent = (DefectStrainComponent)Math.Clamp(StrainComponentIndex, 0, StrainComponentOptions.Count - 1),
        BondArrows = EffectiveBondArrows,
        ShowCircuit = ShowCircuit,
        CircuitStep = CircuitStep > 0 ? CircuitStep : null,
        ShowClosureFailure = ShowClosureFailure,
        ShowDistortionArrows = ShowDistortionArrows,
        DisplacementPart = (DefectDisplacementPart)Math.Clamp(DisplacementPartIndex, 0, DisplacementPartOptions.Count - 1),
        // void sites show only while placing an interstitial
        ShowVoidSites = IsPlacing && IsInterstitial,
        // static dislocations keep the box still
        StableBox = IsStaticDislocation,
        SelectedMember = selectedEntry,
    };

    /// <summary>
    /// The colour mode as asked, except a mode that cannot be shown for the current scene,
    /// which quietly shows the class colouring instead.
    /// </summary>
    private DefectColorMode EffectiveColorMode
    {
        get
        {
            DefectColorMode a = (DefectColorMode)Math.Clamp(ColorModeIndex, 0, ColorModeOptions.Count - 1);
            if (a == DefectColorMode.ShearStress && !CanColorByShearStress)
            {
                return DefectColorMode.Class;
            }

            return IsMeasuredStrainMode(a) && !CanUseMeasuredStrain ? DefectColorMode.Class : a;
        }
    }

    /// <summary>
    /// Whether a colour mode needs a measured strain field: the volumetric, von Mises and
    /// component strain modes.
    /// </summary>
    private static bool IsMeasuredStrainMode(DefectColorMode mode)
        => mode is DefectColorMode.VolumetricStrain or DefectColorMode.VonMisesStrain or DefectColorMode.StrainComponent;

    /// <summary>
    /// The bond arrows as asked, or none where the chosen kind cannot be shown for the
    /// current scene.
    /// </summary>
    private DefectBondArrows EffectiveBondArrows => ((DefectBondArrows)Math.Clamp(BondArrowsIndex, 0, BondArrowsOptions.Count - 1)) switch
    {
        DefectBondArrows.BondLengthChange when CanUseMeasuredStrain => DefectBondArrows.BondLengthChange,
        DefectBondArrows.AlongBurgers when CanShowAlongBurgers => DefectBondArrows.AlongBurgers,
        _ => DefectBondArrows.None,
    };

    public override void SetAppState(IAppState state)
    {
        appState = state;
    }

    public override void SetSettingsFolder(string folder)
    {
        string a = string.IsNullOrWhiteSpace(folder) ? null : folder;
        if (isClosed || string.Equals(a, settingsFolder, StringComparison.Ordinal))
        {
            return;
        }

        SaveNow();
        settingsFolder = a;
        try
        {
            var state = persistence.Load(a);
            if (state != null)
            {
                Apply(state);
            }
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
        }
    }

    public override void Closing()
    {
        if (isClosed)
        {
            return;
        }

        SaveNow();
        isClosed = true;
        ImageWindow.BringBack();
        Interlocked.Increment(ref generation);               // in-flight work is dropped
        CancelQuietly(Interlocked.Exchange(ref animationCts, null));
        disposables.Dispose();
        Structure.IsClosing();
        PerfectStructure.IsClosing();
    }

    #region Persisted state

    internal CrystalDefectsState ToState()
    {
        var state = new CrystalDefectsState
        {
            Version = 4,
            Defects = [],
            Kind = SelectedDefect.Kind,
            Mechanism = SelectedDefect.Mechanism,
            AnimationFrames = AnimationFrames,
            PresetKey = SelectedPreset?.Key,
            CellText = CellText,
            IsEdited = IsEdited,
            BlockCells = BlockCells,
            Cells = cellsExplicit
                ? new CrystalDefectsCellsState { A = CellsA, B = CellsB, C = CellsC }
                : null,
            Poisson = Poisson,
            RadiusRatio = RadiusRatio,
            SubstitutionalElement = SubstitutionalElement,
            InterstitialElement = InterstitialElement,
            VoidKind = VoidKind,
            RelaxVacancy = RelaxVacancy,
            Highlight = Highlight,
            ShowOnlyNear = viewChoiceMade ? ShowOnlyNear : null,
            NearDistance = NearDistance,
            ShowOnePlane = ShowOnePlane,
            PlaneOffset = PlaneOffset,
            ColorMode = SceneOptions.ColorMode,
            ShowCircuit = ShowCircuit,
            ShowDistortionArrows = ShowDistortionArrows,
            DisplacementPart = SceneOptions.DisplacementPart,
            BondArrows = SceneOptions.BondArrows == DefectBondArrows.None ? null : SceneOptions.BondArrows,
            StrainComponent = SceneOptions.StrainComponent,
            ShowPerfectSideBySide = ShowPerfectSideBySide,
            // the main viewport's display settings
            ShowLabels = Structure.ShowLabels,
            BallScale = Structure.BallScale,
            IsPerspective = Structure.IsPerspective,
        };
        return WithDefectList(WithPlacement(WithModels(state)));
    }

    private void Apply(CrystalDefectsState state)
    {
        configuring = true;
        try
        {
            if (state.Mechanism is { } mechanism && Enum.IsDefined(mechanism))
            {
                SelectedDefect = (state.Comparison ?? false
                    ? CrystalDefectCatalog.ComparisonOf(mechanism) : null) ?? CrystalDefectCatalog.OfMechanism(mechanism);
                ConfigureForDefect(SelectedDefect);
            }
            else if (state.Kind is { } kind && Enum.IsDefined(kind))
            {
                SelectedDefect = CrystalDefectCatalog.Of(kind);
                ConfigureForDefect(SelectedDefect);
            }

            if (state.AnimationFrames is { } frames && frames >= 2 && frames <= 240)
            {
                AnimationFrames = frames;
            }

            if (state.BlockCells is { } cells && cells >= 1 && cells <= 30)
            {
                ApplyBlockCells(cells);
            }

            if (state.Cells is { } explicitCells && ValidCells(explicitCells.A)
                && ValidCells(explicitCells.B) && ValidCells(explicitCells.C))
            {
                SetExplicitCells(explicitCells.A, explicitCells.B, explicitCells.C);
            }

            ApplyModels(state);
            ApplyPlacement(state);
            if (state.Poisson is { } poissonValue && poissonValue > -1.0 && poissonValue < 0.5)
            {
                Poisson = poissonValue;
            }

            if (state.RadiusRatio is { } ratio && ratio > 0)
            {
                RadiusRatio = ratio;
            }

            SubstitutionalElement = state.SubstitutionalElement ?? SubstitutionalElement;
            InterstitialElement = state.InterstitialElement ?? InterstitialElement;
            if (state.VoidKind is { } savedVoid && VoidKinds.Contains(savedVoid))
            {
                VoidKind = savedVoid;
            }

            RelaxVacancy = state.RelaxVacancy ?? RelaxVacancy;
            Highlight = state.Highlight ?? Highlight;
            if (state.ShowOnlyNear is { } onlyNear)
            {
                ShowOnlyNear = onlyNear;
                viewChoiceMade = true;
            }

            ShowDistortionArrows = state.ShowDistortionArrows ?? ShowDistortionArrows;
            if (state.DisplacementPart is { } dpart && Enum.IsDefined(dpart))
            {
                DisplacementPartIndex = (int)dpart;
            }

            BondArrowsIndex = state.BondArrows is { } arrows && Enum.IsDefined(arrows) ? (int)arrows : 0;
            if (state.StrainComponent is { } component && Enum.IsDefined(component))
            {
                StrainComponentIndex = (int)component;
            }

            if (state.NearDistance is { } near && double.IsFinite(near) && near > 0)
            {
                NearDistance = near;
            }

            ShowOnePlane = state.ShowOnePlane ?? ShowOnePlane;
            PlaneOffset = state.PlaneOffset ?? PlaneOffset;
            if (state.ColorMode is { } mode && Enum.IsDefined(mode))
            {
                ColorModeIndex = (int)mode;
            }

            ShowCircuit = state.ShowCircuit ?? ShowCircuit;
            ShowPerfectSideBySide = state.ShowPerfectSideBySide ?? ShowPerfectSideBySide;
            Structure.ShowLabels = state.ShowLabels ?? Structure.ShowLabels;
            Structure.BallScale = state.BallScale ?? Structure.BallScale;
            Structure.IsPerspective = state.IsPerspective ?? Structure.IsPerspective;
            ApplyEntries(state);   // after the preset defaults, so saved members win
        }
        finally
        {
            configuring = false;
        }

        if (string.IsNullOrWhiteSpace(state.CellText))
        {
            StartGenerate(fromTyping: false);
            return;
        }

        settledPreset = Presets.FirstOrDefault(p => p.Key == state.PresetKey);
        selection.Quietly(() => SelectedPreset = settledPreset);
        string label = SelectedPreset is { } p ? "Preset: " + p.Name : "Cell";
        SetText(state.CellText, label, asLoaded: !(state.IsEdited ?? false));
    }

    #endregion

    #region Preset and cell handling

    private void OnDefectChanged(CrystalDefectItem previous, CrystalDefectItem item)
    {
        if (item is null || configuring || isClosed)
        {
            return;
        }

        frameOnNextBlock = true;

        // with several members, the combo changes the selected member's kind
        if (entries.Count > 1 && previous is not null)
        {
            ChangeEntryKind(previous, item);
            return;
        }

        // entering a dislocation from another kind returns to its default preset, unless the cell was edited
        bool fresh = IsDislocation(item.Kind) && (previous is null || !IsDislocation(previous.Kind));
        bool resetToPreset = !IsEdited && ((SelectedPreset is null || !item.PresetKeys.Contains(SelectedPreset.Key)) || fresh);
        configuring = true;
        try
        {
            ClearPositions();
            ConfigureForDefect(item);
            ApplyDefaultCells(item, resetToPreset ? item.DefaultPresetKey : SelectedPreset?.Key);
            RadiusRatio = CrystalDefectCatalog.DefaultRadiusRatio(item.Kind);
            if (previous is null || NearDistance == previous.NearDistance)
            {
                NearDistance = item.NearDistance;
            }
        }
        finally
        {
            configuring = false;
        }

        if (resetToPreset)
        {
            ApplyPreset(DefaultPreset(item));
        }
        else
        {
            StartGenerate(fromTyping: false);
        }
    }

    /// <summary>Whether the kind is a line defect (edge or screw dislocation).</summary>
    private static bool IsDislocation(DefectKind kind)
        => kind == DefectKind.EdgeDislocation || kind == DefectKind.ScrewDislocation;

    /// <summary>Whether the kind is a point defect.</summary>
    private static bool IsPointKind(DefectKind kind)
        => kind < DefectKind.EdgeDislocation;

    private CrystalPreset FindPreset(string key)
        => catalog.ToolListing.Concat(catalog.VoidPresets).Concat(catalog.All).FirstOrDefault(p => p.Key == key);

    private CrystalPreset DefaultPreset(CrystalDefectItem item)
        => FindPreset(item.DefaultPresetKey);

    private void ApplyPreset(CrystalPreset preset)
    {
        if (preset is null)
        {
            return;
        }

        string text;
        try
        {
            text = catalog.ReadCell(preset);
        }
        catch (Exception ex)
        {
            faults.OnNext(ex);
            return;
        }

        settledPreset = preset;
        selection.Quietly(() => SelectedPreset = preset);
        configuring = true;
        ClearPositions();
        if (IsInterstitial)
        {
            // the preset's own default void site
            VoidKind = CrystalDefectCatalog.DefaultVoidKind(preset.Key);
        }

        if (SelectedDefect.PresetBlockCells is not null || SelectedDefect.PresetCells is not null)
        {
            ApplyDefaultCells(SelectedDefect, preset.Key);
        }

        configuring = false;
        SetText(text, "Preset: " + preset.Name, asLoaded: true);
    }

    /// <summary>Shows <paramref name="text"/> as the source and generates the scene.</summary>
    private void SetText(string text, string label, bool asLoaded)
    {
        loadedText = asLoaded ? text : null;
        sourceLabel = label;
        CellText = text;
        UpdateEdited();
        StartGenerate(fromTyping: false);
    }

    private void UpdateEdited()
    {
        IsEdited = !string.Equals(CellText, loadedText, StringComparison.Ordinal);
        SourceCaption = IsEdited ? "Source: " + sourceLabel + " (edited)" : "Source: " + sourceLabel;
    }

    private void UpdateStepCaption()
    {
        StepCaption = CircuitStepCount == 0 ? string.Empty
            : CircuitStep == 0 ? $"Whole circuit, {CircuitStepCount} steps" : $"Step {CircuitStep} of {CircuitStepCount}";
    }

    #endregion

    #region Generation

    internal DefectRequest CurrentRequest()
    {
        var entry = CaptureEntry();
        // an in-flight drag overrides the member's own core while it lasts
        DefectRequest request = RequestOf(dragPreview is { } core ? entry with { Core = core } : entry);
        // the table is built on the primary entry, then the rest are appended
        return entries.Count < 2 ? request : WithEntries(request);
    }

    /// <summary>Builds one member's own request.</summary>
    private DefectRequest RequestOf(DefectEntry entry)
    {
        var kind = entry.Item.Kind;
        bool isSubstitutional = kind == DefectKind.SubstitutionalLarger || kind == DefectKind.SubstitutionalSmaller;
        var request = new DefectRequest(kind)
        {
            BlockCells = BlockCells,
            Cells = cellsExplicit
                ? new DefectCellCounts(CellsA, CellsB, CellsC) : null,
            Poisson = Poisson,
            RadiusRatio = isSubstitutional && double.IsFinite(entry.RadiusRatio) && entry.RadiusRatio > 0
                ? entry.RadiusRatio : null,
            SubstitutionalElement = isSubstitutional && !string.IsNullOrWhiteSpace(entry.SubstitutionalElement)
                ? entry.SubstitutionalElement.Trim() : null,
            InterstitialElement = string.IsNullOrWhiteSpace(entry.InterstitialElement)
                ? "C" : entry.InterstitialElement.Trim(),
            VoidKind = kind == DefectKind.Interstitial ? entry.VoidKind : null,
            RelaxVacancy = RelaxVacancy,
            RelaxNeighbours = RelaxVacancy,
        };
        return WithPlacement(request, entry);
    }

    private static bool ValidCells(int cells) => cells >= 1 && cells <= MaxCellsPerAxis;

    /// <summary>Shows a block of 2n unit cells a side as the three controls.</summary>
    private void SetCellsCube(int halfWidth) => SetCells(2 * halfWidth, 2 * halfWidth, 2 * halfWidth);

    /// <summary>Applies a cube block of the given half-width.</summary>
    private void ApplyBlockCells(int halfWidth)
    {
        cellsExplicit = false;
        BlockCells = halfWidth;
        SetCellsCube(halfWidth);
    }

    /// <summary>A freshly selected member's block: its cube size for the preset, then explicit per-axis counts if it has them.</summary>
    private void ApplyDefaultCells(CrystalDefectItem item, string presetKey)
    {
        ApplyBlockCells(item.BlockCellsFor(presetKey));
        var explicitCells = item.CellsFor(presetKey);
        if (explicitCells is not null)
        {
            SetExplicitCells(explicitCells.A, explicitCells.B, explicitCells.C);
        }
    }

    private void SetExplicitCells(int cellsA, int cellsB, int cellsC)
    {
        SetCells(cellsA, cellsB, cellsC);
        cellsExplicit = true;
    }

    private void SetCells(int cellsA, int cellsB, int cellsC)
    {
        if (cellsA == CellsA && cellsB == CellsB && cellsC == CellsC)
        {
            return;
        }

        settingCells = true;
        try { CellsA = cellsA; CellsB = cellsB; CellsC = cellsC; }
        finally { settingCells = false; }
        FitToCells();
    }

    /// <summary>
    /// Starts building the scene for the current settings off the UI thread; a newer start
    /// supersedes the older ones.
    /// </summary>
    private void StartGenerate(bool fromTyping)
    {
        if (isClosed || configuring)
        {
            return;
        }

        var mechanism = SelectedDefect.Mechanism;
        var request = new GenerationRequest(
            CellText ?? string.Empty,
            CurrentRequest(),
            mechanism,
            mechanism is null ? 0 : ClampFrames(AnimationFrames))
        {
            ComparesWith = mechanism is null ? null : SelectedDefect.ComparesWith,
        };
        GenerationRequest key = WithModelFields(request);
        // typing that leaves the request unchanged starts nothing
        if (fromTyping && SameRequest(key, Volatile.Read(in lastStarted)))
        {
            return;
        }

        Volatile.Write(ref lastStarted, key);
        int ticket = Interlocked.Increment(ref generation);
        var payload = new StartedRequest(key, SelectedDefect, ToState(), SelectedPreset, loadedText, sourceLabel);
        if (dragPreview.HasValue)
        {
            previewTicket = ticket;    // this rebuild carries the preview
        }

        var cts = mechanism is null ? null : new CancellationTokenSource();
        CancelQuietly(Interlocked.Exchange(ref animationCts, cts));
        GenerateTask = mechanism is { } kind
            ? GenerateAsync(ticket, cts.Token, key, kind, payload)
            : GenerateAsync(ticket, key, payload);
    }
    #endregion
}
