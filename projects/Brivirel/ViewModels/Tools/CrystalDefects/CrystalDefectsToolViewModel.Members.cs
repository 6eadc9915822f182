using System.Globalization;
using System.Numerics;
using System.Reactive.Linq;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;
using Pelrenia.Objects.Crystallography.Defects;
using Viewer3D.Crystal;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// The tool's own steps its other parts call: the defect list, the static block's generation and
/// scene, the view turns and circuit steps, the preset choice and the saved state.
/// </summary>
public sealed partial class CrystalDefectsToolViewModel
{
    // Each defect keeps its own live style (drawing style, labels, ball size, projection).
    private readonly Dictionary<CrystalDefectItem, (CrystalStyle Style, bool Labels, double Ball, bool Perspective)> styles = new();

    [Reactive] public partial bool CanShowBoundaryAtoms { get; private set; }
    [Reactive] public partial bool ShowBoundaryAtoms { get; set; }
    [Reactive] public partial bool HideMesh { get; set; }

    /// <summary>The kinds the defect combo offers: every model alone, the combinable kinds once the block holds several.</summary>
    [Reactive] public partial IReadOnlyList<CrystalDefectItem> DefectChoices { get; private set; }
    /// <summary>The numbered members of the block, as the list shows them.</summary>
    [Reactive] public partial IReadOnlyList<string> BlockDefects { get; private set; } = [];
    [Reactive] public partial int SelectedEntryIndex { get; set; }
    [Reactive] public partial bool CanAddDefect { get; private set; }
    [Reactive] public partial string AddDefectToolTip { get; private set; } = AddDefectToolTipText;
    [Reactive] public partial bool CanRemoveDefect { get; private set; }
    [Reactive] public partial string RemoveDefectToolTip { get; private set; } = RemoveDefectUnavailableToolTipText;
    public ReactiveCommand<Unit, Unit> AddDefectCommand { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> RemoveDefectCommand { get; private set; } = null!;

    /// <summary>The combo's choice is the selected defect; the echo of a swapped list is ignored.</summary>
    public CrystalDefectItem? DefectChoice
    {
        get => SelectedDefect;
        set { if (!swappingChoices && value is not null) SelectedDefect = value; }
    }

    /// <summary>The members of the block, the selected one with its live (not yet captured) fields.</summary>
    internal IReadOnlyList<DefectEntry> Entries => [.. entries.Select((e, i) => i == selectedEntry ? CaptureEntry() : e)];

    /// <summary>Point defects and static dislocations combine in one block; the other kinds stay alone.</summary>
    private static bool IsCombinable(CrystalDefectItem? item)
        => item is { Mechanism: null } && (IsPointKind(item.Kind) || IsDislocation(item.Kind));

    private static string F(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    #region Entries

    private void CreateEntries()
    {
        AddDefectCommand = ReactiveCommand.Create(AddDefect, this.WhenAnyValue(x => x.CanAddDefect));
        RemoveDefectCommand = ReactiveCommand.Create(RemoveDefect, this.WhenAnyValue(x => x.CanRemoveDefect));
        disposables.Add(this.WhenAnyValue(x => x.SelectedEntryIndex).Skip(1).Subscribe(SelectEntry));

        // The starting fields, captured as the first member below.
        configuring = true;
        try
        {
            SelectedDefect = CrystalDefectCatalog.Of(DefaultKind);
            Exaggeration = 1;
            Poisson = 0.3;
            RadiusRatio = CrystalDefectCatalog.DefaultRadiusRatio(DefaultKind);
            SubstitutionalElement = string.Empty;
            InterstitialElement = "C";
            VoidKind = VoidKinds[0];
            NearDistance = SelectedDefect.NearDistance;
            DisplacementPartIndex = (int)DefectDisplacementPart.Elastic;
            CoreRadiusFactor = DefaultCoreRadiusFactor;
            CircuitHalfSize = DefaultCircuitHalfSize;
            SnapCore = true;
            SelectedFaultMetal = FaultMetalChoices[0];
            MigrationJumps = DefaultMigrationJumps;
            MigrationSeed = DefaultMigrationSeed;
            BoundarySeed = DefaultBoundarySeed;
            BoundaryAngle = 10;
            BoundaryDislocations = 5;
            TwinLayers = 3;
            QuantizedBoundaryAngleText = BoundaryAngleText(BoundaryAngle);
            ApplyDefaultCells(SelectedDefect, SelectedDefect.DefaultPresetKey);
        }
        finally
        {
            configuring = false;
        }
        ResetEntries();
    }

    private DefectEntry CaptureEntry() => new(SelectedDefect!, RadiusRatio, SubstitutionalElement ?? string.Empty,
        InterstitialElement ?? "C", VoidKind, CoreRadiusFactor, sitePosition, voidSitePosition, corePosition);

    /// <summary>Puts a member's fields in the editor.</summary>
    private void LoadEntry(DefectEntry entry)
    {
        configuring = true;
        try
        {
            SelectedDefect = entry.Item;
            ConfigureForDefect(entry.Item);
            RadiusRatio = entry.RadiusRatio;
            SubstitutionalElement = entry.SubstitutionalElement;
            InterstitialElement = entry.InterstitialElement;
            VoidKind = entry.VoidKind;
            CoreRadiusFactor = entry.CoreRadiusFactor;
            sitePosition = entry.Site;
            voidSitePosition = entry.VoidSite;
            corePosition = entry.Core;
            UpdateHasPlacement();
        }
        finally
        {
            configuring = false;
        }
        UpdateEntryList();
    }

    private void UpdateHasPlacement() => HasPlacement = sitePosition is not null || voidSitePosition is not null || corePosition is not null;

    private void OnDefectSwitched(IList<CrystalDefectItem?> pair) => OnDefectChanged(pair[0]!, pair[1]!);

    /// <summary>Sets the panels, presets, placement and model controls for a defect.</summary>
    private void ConfigureForDefect(CrystalDefectItem? item)
    {
        if (item is null)
            return;

        DefectKind kind = item.Kind;
        bool plain = item.Mechanism is null;
        IsMechanism = !plain;
        IsComparison = item.ComparesWith is not null;
        PrimaryCaption = IsComparison ? MechanismCaption(item.Mechanism!.Value) : DeformedCaption;
        SecondaryCaption = IsComparison ? MechanismCaption(item.ComparesWith!.Value) : PerfectCaption;
        IsVacancy = plain && kind == DefectKind.Vacancy;
        IsPointDefect = plain && IsPointKind(kind);
        IsSubstitutional = plain && kind is DefectKind.SubstitutionalLarger or DefectKind.SubstitutionalSmaller;
        IsInterstitial = plain && kind == DefectKind.Interstitial;
        IsEdge = kind == DefectKind.EdgeDislocation;
        IsStaticDislocation = plain && IsDislocation(kind);
        IsStaticEdge = plain && kind == DefectKind.EdgeDislocation;
        HasField = !plain || IsPointKind(kind) || IsDislocation(kind);
        CanPlace = IsPointDefect;
        // A freshly picked mechanism is built with the default frame count (a saved state restores its own after this).
        if (!plain)
            AnimationFrames = DefaultAnimationFrames;
        Presets = [.. item.PresetKeys.Select(FindPreset).Where(p => p is not null)];
        Summary = item.Name;
        if (styles.TryGetValue(item, out var style))
        {
            Structure.Style = style.Style;
            Structure.ShowLabels = style.Labels;
            Structure.BallScale = style.Ball;
            Structure.IsPerspective = style.Perspective;
        }
        ConfigureForModel(item);
        FitToCells();
        UpdateEntryList();
    }

    private (CrystalStyle, bool, double, bool) St() => (Structure.Style, Structure.ShowLabels, Structure.BallScale, Structure.IsPerspective);

    #endregion

    #region Cells and rebuilds

    private void OnCellTextChanged(string text)
    {
        if (!configuring)
            UpdateEdited();
    }

    private bool IsNewBlockShape(ReactiveUI.Binding.PropertyValues<int, int, int> cells)
        => !settingCells && !configuring && ValidCells(cells.Property1) && ValidCells(cells.Property2) && ValidCells(cells.Property3);

    /// <summary>A count typed by hand makes the block explicit per axis.</summary>
    private void ApplyBlockShape(ReactiveUI.Binding.PropertyValues<int, int, int> cells) => cellsExplicit = true;

    /// <summary>The throttled rebuild after an edit, on the UI thread.</summary>
    // Posted, not waited for: the throttle calls this under its own lock, which the UI thread takes
    // when it changes a setting, so waiting here for the UI thread would hang both.
    private void RebuildForCurrentDefect() => _ = ui.RunOnUIThreadAsync(() => StartGenerate(fromTyping: true));

    private void RebuildStyleOnly() => Recompose(false);

    private void RefreshPerfectColouring() => RefreshPerfectComparison();

    private void RefreshArrows() => Recompose(false);

    private void RecolourRows() => Recompose(false);

    /// <summary>The rows that depend on the colour mode: the strain component and the displacement part.</summary>
    private void RefreshRowColour()
    {
        DefectColorMode mode = (DefectColorMode)Math.Clamp(ColorModeIndex, 0, ColorModeOptions.Count - 1);
        IsStrainComponentMode = mode == DefectColorMode.StrainComponent;
        CanChooseDisplacementPart = ShowDistortionArrows || mode == DefectColorMode.Displacement;
        DisplacementPartToolTip = CanChooseDisplacementPart ? DisplacementPartText : DisplacementPartMeasuredText;
    }

    private void RefreshLabels()
        => AllAtomsHidden = Scene is { } scene && scene.Structure.Atoms.Count > 0 && Structure.HiddenAtomCount >= scene.Structure.Atoms.Count;

    /// <summary>The step caption of the circuit the view shows.</summary>
    private void LoadView() => UpdateStepCaption();

    /// <summary>Composes the scene again from the block on screen (an animation off the UI thread).</summary>
    private void Recompose(bool framesOnly)
    {
        if (isClosed || configuring)
            return;
        if (animation is not null)
        {
            RecomposeFrames();
            return;
        }
        if (framesOnly || Block is not { } block || blockRequest is not { } request)
            return;

        DefectSceneOptions options = SceneOptions;
        bool bonds = options.BondArrows != DefectBondArrows.None;
        DefectStructure scene = DefectSceneComposer.ComposeStructure(block, options, DefectSceneComposer.DefectRadius(block, request),
            DefectSceneComposer.DefectRadii(block, request), bonds ? MeasureOf(block) : null);
        appearance = DefectSceneComposer.ComposeAppearance(block, options,
            DefectSceneComposer.UsesAtomValues(options.ColorMode) ? AtomValuesOf(block, options) : null);
        arrowLegend = options.ShowDistortionArrows ? DefectSceneComposer.ArrowLegend(block, options) : [];
        Legend = [.. appearance.Legend, .. arrowLegend];
        Scene = scene;
        ExaggerationNotice = scene.HasDrawingGap ? DefectSceneComposer.DrawingGapNotice(options.Exaggeration) : null;
        Structure.ShowStructure(scene.Structure, new DefectDescriber(block, scene.AnnotationTexts, options.Exaggeration, scene.Structure.Atoms),
            appearance.Appearance);
        RefreshPerfectComparison();
    }

    /// <summary>The perfect crystal beside the static block, when asked and possible.</summary>
    private void RefreshPerfectComparison()
    {
        CanShowPerfectSideBySide = animation is null && Block is not null;
        IsSideBySide = IsComparison || (ShowPerfectSideBySide && CanShowPerfectSideBySide);
        if (animation is not null || configuring)
            return;
        if (!IsSideBySide || Block is not { } block || blockRequest is not { } request)
        {
            PerfectScene = null;
            return;
        }
        DefectSceneOptions options = SceneOptions;
        PerfectScene = DefectSceneComposer.ComposePerfect(block, options, DefectSceneComposer.DefectRadius(block, request),
            DefectSceneComposer.DefectRadii(block, request));
        PerfectStructure.ShowStructure(PerfectScene.Structure,
            new DefectDescriber(block, PerfectScene.AnnotationTexts, 1, PerfectScene.Structure.Atoms),
            DefectSceneComposer.ComposeAppearance(block, options).Appearance);
        MirrorDrawingChoices();
    }

    /// <summary>The perfect crystal is drawn as the deformed one is.</summary>
    private void MirrorDrawingChoices()
    {
        PerfectStructure.Style = Structure.Style;
        PerfectStructure.ShowLabels = Structure.ShowLabels;
        PerfectStructure.BallScale = Structure.BallScale;
        PerfectStructure.IsPerspective = Structure.IsPerspective;
    }

    /// <summary>The measured atomic strain of a block, once per block.</summary>
    private AtomicStrainResult MeasureOf(DefectBlock block) => measures.GetValue(block, b => atomicStrain.Measure(b));

    /// <summary>One value per atom for the shear stress or the measured strain colouring.</summary>
    private IReadOnlyList<double> AtomValuesOf(DefectBlock block, DefectSceneOptions options)
        => options.ColorMode == DefectColorMode.ShearStress
            ? shearStress.GetValue(block, b => DefectSceneComposer.ShearStressOverShearModulus(b, [.. MeasureOf(b).Atoms.Select(a => a.Strain)]))
            : DefectSceneComposer.MeasuredStrainValues(MeasureOf(block), options.ColorMode, options.StrainComponent);

    #endregion

    #region Static block generation

    /// <summary>Reads the cell and builds the block off the UI thread; only the newest ticket is shown.</summary>
    private async Task GenerateAsync(int ticket, GenerationRequest request, StartedRequest snapshot)
    {
        DateTimeOffset started = clock();
        CellInscriptionResult? read = null;
        DefectBlock? block = null;
        string? failure = null;
        if (reader is null)
            failure = "The engine reader is not available.";
        else
        {
            try
            {
                var run = await engineGate.RunAsync(() => ticket == Volatile.Read(ref generation), () =>
                {
                    CellInscriptionResult reading = reader.Read(request.Text);
                    return (reading, reading?.Success == true && reading.Cell is { } cell
                        ? generator.Generate(cell, request.Request, CancellationToken.None) : null);
                }).ConfigureAwait(false);
                if (!run.Completed)
                    return;
                (read, block) = run.Value;
            }
            catch (Exception exception)
            {
                faults.OnNext(exception);
                failure = "The defect could not be built: " + exception.Message;
            }
        }

        await ui.RunOnUIThreadAsync(() =>
        {
            if (ticket != Volatile.Read(ref generation) || isClosed)
                return;
            Diagnostics.Clear();
            if (failure is not null)
                Diagnostics.Add(new CellDiagnostic(0, 0, failure));
            foreach (CellDiagnostic diagnostic in read?.Diagnostics ?? [])
                Diagnostics.Add(diagnostic);
            if (block is null)
            {
                // The last valid block stays in view.
                Notice = Block is null ? null : LastValidBlockNotice;
                frameOnNextBlock = false;
                return;
            }
            Notice = null;
            animation = null;
            comparison = null;
            FrameScenes = ComparisonScenes = Array.Empty<DefectStructure>();
            FrameAppearances = ComparisonAppearances = Array.Empty<DefectAppearance>();
            ShowBlock(block, request.Request, null);
            shownRequest = snapshot;
            OnGenerationShown(ticket, started);
            SaveNow();
        }).ConfigureAwait(false);
    }

    /// <summary>Takes a block (or an animation's first frame) as the one on screen.</summary>
    private void ShowBlock(DefectBlock? block, DefectRequest request, DefectAnimation? result)
    {
        Block = block;
        blockRequest = request;
        if (block is null)
        {
            Scene = null;
            Structure.ShowStructure(null!, null!, null);
            return;
        }
        HasField = result is not null || DefectSceneComposer.HasDisplacementField(block);
        AtomPlanes planes = DefectSceneComposer.Planes(block);
        PlaneOffsetMinimum = -planes.Core;
        PlaneOffsetMaximum = planes.Count - 1 - planes.Core;
        CircuitStepCount = result is null && block.Circuit is not null ? DefectSceneComposer.CircuitStepCount(block) : 0;
        if (CircuitStep > CircuitStepCount)
            CircuitStep = 0;
        UpdateStepCaption();
        if (SelectedDefect is { } item)
            UpdateMeasuredStrainAvailability(item);
        if (result is null)
            Recompose(false);
        if (frameOnNextBlock)
        {
            frameOnNextBlock = false;
            Structure.FrameViewCamera();
        }
    }

    #endregion

    #region Views and circuit

    private void LookAlongLocal(Vector3 direction, Vector3 up)
    {
        if (Scene is not { } scene)
            return;
        Structure.LookAlong(scene.ToWorldDirection(direction), scene.ToWorldDirection(up));
    }

    /// <summary>Down the dislocation line (the local z axis), or the mechanism's own view.</summary>
    private void LookAlongLine()
    {
        if (IsMechanism)
            LookAtMechanism();
        else
            LookAlongLocal(Block?.Circuit is { LineDirection: var line } ? ToVector(line) : Vector3.UnitZ, Vector3.UnitY);
    }

    private void LookAlongB()
    {
        if (Block?.Burgers is { } burgers)
            LookAlongLocal(ToVector(burgers), Vector3.UnitZ);
    }

    private static Vector3 ToVector(DefectVector v) => new((float)v.X, (float)v.Y, (float)v.Z);

    private void FocusImage() => ImageFocused = true;

    private void ExitImageFocus() => ImageFocused = false;

    private void StepBack() => CircuitStep = CircuitStep <= 0 ? CircuitStepCount : CircuitStep - 1;

    private void StepForward() => CircuitStep = CircuitStep >= CircuitStepCount ? 0 : CircuitStep + 1;

    private void WalkWholeCircuit()
    {
        ShowCircuit = true;
        CircuitStep = 0;
    }

    #endregion

    #region Presets, reset, copy, save

    private bool IsPresetSettled() => SelectedPreset is { } preset && Equals(preset, settledPreset);

    /// <summary>Asks before an edited cell is replaced (the watched preset's confirmation).</summary>
    private async Task<bool> ApplyWatchedPresetAsync()
    {
        if (!IsEdited || dialog is null)
            return true;
        return await dialog.ConfirmDialog("Replace the edited Cell with the preset?", "Replace", "Keep").ConfigureAwait(false) is true;
    }

    /// <summary>A declined preset choice falls back to the settled one.</summary>
    private void CancelPerfect() => selection.Quietly(() => SelectedPreset = settledPreset);

    private Task ApplyChosenPresetAsync() => ui.RunOnUIThreadAsync(() =>
    {
        if (SelectedPreset is { } preset && !IsPresetSettled())
            ApplyPreset(preset);
    });

    private async Task LoadSelectedPresetAsync()
    {
        if (SelectedPreset is not { } preset || !await ApplyWatchedPresetAsync().ConfigureAwait(false))
            return;
        await ui.RunOnUIThreadAsync(() => ApplyPreset(preset)).ConfigureAwait(false);
    }

    /// <summary>Back to the default defect in its default preset, after asking.</summary>
    private async Task ResetAsync()
    {
        if (dialog is not null && await dialog.ConfirmDialog("Reset the Crystal Defects tool to its defaults?", ResetButtons).ConfigureAwait(false) is not true)
            return;
        await ui.RunOnUIThreadAsync(() =>
        {
            CrystalDefectItem item = CrystalDefectCatalog.Of(DefaultKind);
            configuring = true;
            try
            {
                SelectedDefect = item;
                ClearPositions();
                ConfigureForDefect(item);
                ApplyDefaultCells(item, item.DefaultPresetKey);
                RadiusRatio = CrystalDefectCatalog.DefaultRadiusRatio(item.Kind);
                NearDistance = item.NearDistance;
            }
            finally
            {
                configuring = false;
            }
            ResetEntries();
            ApplyPreset(DefaultPreset(item));
        }).ConfigureAwait(false);
    }

    private void CopyInscription()
    {
        if (!string.IsNullOrWhiteSpace(CellText))
            clipboard?.CopyToClipBoard(CellText);
    }

    private void SaveNow()
    {
        // Nothing is saved without a folder, while a state is being applied, or after closing.
        if (settingsFolder is null || configuring || isClosed || SelectedDefect is null)
            return;
        try
        {
            persistence.Save(settingsFolder, ToState());
        }
        catch (Exception exception)
        {
            faults.OnNext(exception);
        }
    }

    #endregion
}
