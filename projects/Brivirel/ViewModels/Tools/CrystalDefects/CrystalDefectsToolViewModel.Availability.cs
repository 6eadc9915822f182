/*
 * Decides which colour modes, bond-arrow modes and model controls the selected defect block
 * offers, and drops any selection that stops being available. It also copies each mechanism's
 * controls into the saved state and restores them with range checks. It manages where point-defect
 * sites and dislocation cores are placed, and refits the cores when the cell counts change.
 * ConfigureForModel runs the availability chain in order: shear stress first, then measured
 * strain, which goes on to update the along-Burgers option, and then the fault metal for a
 * dissociation. CreatePlacement must run before ResetPositionCommand is used, and it adds its
 * subscriptions to disposables.
 */
using Brivirel.Business.Crystals.Defects;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Linq;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI.Binding;
using ReactiveUI;
using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

public sealed partial class CrystalDefectsToolViewModel : ToolViewModelBase, ICrystalSceneInteraction
{
    /// <summary>
    /// Set only by UpdateAlongBurgersAvailability, and true exactly when
    /// AlongBurgersUnavailableReason is null.
    /// </summary>
    public bool CanShowAlongBurgers { get => canShowAlongBurgers; private set => this.RaiseAndSetIfChanged(ref canShowAlongBurgers, value); }

    public string? AlongBurgersUnavailableReason
    {
        get => alongBurgersUnavailableReason;
        private set => this.RaiseAndSetIfChanged(ref alongBurgersUnavailableReason, value);
    }

    private void UpdateMeasuredStrainAvailability(CrystalDefectItem item)
    {
        // A generator-native mechanism carries its own reference field: the measured strain needs none.
        CanUseMeasuredStrain = item.Mechanism is not null || HasField;
        MeasuredStrainUnavailableReason = CanUseMeasuredStrain ? null : MeasuredStrainUnavailableText;
        if (!CanUseMeasuredStrain)
        {
            // Colour modes 5 to 7 and bond-arrow mode 1 fall back to 0, so a view that needs
            // measured strain does not stay selected.
            if (ColorModeIndex is >= 5 and <= 7)
            {
                ColorModeIndex = 0;
            }
            if (BondArrowsIndex == 1)
            {
                BondArrowsIndex = 0;
            }
        }
        // This must follow the CanUseMeasuredStrain assignment, because the along-Burgers fallback
        // reads that value.
        UpdateAlongBurgersAvailability(item.Mechanism, IsPointKind(item.Kind));
    }

    private void UpdateAlongBurgersAvailability(DefectAnimationKind? mechanism, bool pointKind)
    {
        // The arm order matters: the specific mechanisms come before "not null". For example, a
        // Dissociation at the Twin stage gets the twin text, while one at any other stage reaches
        // "not null" and is available. With no mechanism, a point kind gets the point text, then
        // missing measured strain gets its own text, and otherwise the option is available.
        AlongBurgersUnavailableReason = mechanism switch
        {
            DefectAnimationKind.VacancyMigration or DefectAnimationKind.InterstitialMigration => AlongBurgersPointText,
            DefectAnimationKind.RigidSlip => AlongBurgersRigidSlipText,
            DefectAnimationKind.TwinShear => AlongBurgersTwinText,
            DefectAnimationKind.Dissociation when DissociationStage == DissociationStage.Twin => AlongBurgersTwinText,
            not null => null,
            _ => pointKind ? AlongBurgersPointText
                : !CanUseMeasuredStrain ? MeasuredStrainUnavailableText
                : null,
        };
        CanShowAlongBurgers = AlongBurgersUnavailableReason is null;
        // Bond-arrow mode 2 is the along-Burgers view, so it is reset to 0 when that view is
        // unavailable.
        if (!CanShowAlongBurgers && BondArrowsIndex == 2)
        {
            BondArrowsIndex = 0;
        }
    }

    /// <summary>
    /// Loads the fault energy, the stiffness and the Poisson ratio of the selected metal, and adopts the
    /// material's own lattice.
    /// </summary>
    private void ApplyFaultMetal()
    {
        // Matches by key. An unknown key clears the adopted lattice but leaves the energy, the
        // modulus and the Poisson ratio as they were.
        StackingFaultMaterial? material = StackingFaultMaterials.All.FirstOrDefault(m => m.Key == SelectedFaultMetal.Key);
        if (material is null)
        {
            FaultMaterialLattice = null;
            return;
        }
        // The flag is raised only around these four assignments, and the finally block lowers it
        // even if a setter throws.
        applyingFaultMetal = true;
        try
        {
            StackingFaultEnergy = material.StackingFaultEnergy;
            ShearModulus = material.ShearModulus;
            Poisson = material.Poisson;
            FaultMaterialLattice = material.A;
        }
        finally
        {
            applyingFaultMetal = false;
        }
    }

    /// <summary>
    /// Decides which responses a block's mechanism offers and which model controls it shows, and adopts
    /// the metal's lattice when the dissociation is shown.
    /// </summary>
    private void ConfigureForModel(CrystalDefectItem item)
    {
        IsAnnihilation = item.Mechanism == DefectAnimationKind.Annihilation;
        IsDissociation = item.Mechanism == DefectAnimationKind.Dissociation;
        IsMigration = item.Mechanism is DefectAnimationKind.VacancyMigration or DefectAnimationKind.InterstitialMigration;
        IsLowAngleBoundary = item.Mechanism == DefectAnimationKind.LowAngleWall;
        // Twin shear always offers arrows and the interstitial jump never does. Every other
        // mechanism offers them only when HasField is true.
        CanShowDistortionArrows = item.Mechanism switch
        {
            // The diagonal jump drags three planes: there is no two-component displacement to arrow.
            DefectAnimationKind.InterstitialMigration => false,
            DefectAnimationKind.TwinShear => true,
            _ => HasField,
        };
        // Both availability updates read DissociationStage, so they must run after the flags
        // above. The measured-strain update also refreshes the along-Burgers option.
        UpdateShearStressAvailability(item.Mechanism);
        UpdateMeasuredStrainAvailability(item);
        // The metal's values and lattice are loaded only for a dissociation, after availability
        // has been settled.
        if (IsDissociation)
        {
            ApplyFaultMetal();
        }
    }

    /// <summary>
    /// Shear twinning reorients the lattice rather than straining it, so there is no shear stress to
    /// colour by; the same holds for the dissociation while its twin stage is selected.
    /// </summary>
    private void UpdateShearStressAvailability(DefectAnimationKind? mechanism)
    {
        // For example, TwinShear gives false, and Dissociation gives false only while its stage is
        // Twin. Every other mechanism, including none, can colour by shear stress.
        CanColorByShearStress = mechanism != DefectAnimationKind.TwinShear
            && (mechanism != DefectAnimationKind.Dissociation || DissociationStage != DissociationStage.Twin);
        ShearStressUnavailableReason = CanColorByShearStress ? null : ShearStressUnavailableText;
        // Colour mode 4 is the shear-stress colouring, so it falls back to 0 when it is not
        // available.
        if (!CanColorByShearStress && ColorModeIndex == 4)
        {
            ColorModeIndex = 0;
        }
    }

    /// <summary>Carries the selected model's controls into the request, so the block is built with them.</summary>
    private GenerationRequest WithModelFields(GenerationRequest request) => request.Mechanism switch
    {
        DefectAnimationKind.Annihilation => request with { Case = AnnihilationCase },
        DefectAnimationKind.Dissociation => request with
        {
            StackingFaultEnergy = StackingFaultEnergy,
            ShearModulus = ShearModulus,
            // A metal whose lattice is shown is generated in its own cell: the atoms are the ones its
            // strain refers to.
            MaterialLattice = FaultMaterialLattice,
            Stage = DissociationStage,
            TwinLayers = Math.Clamp(TwinLayers, 3, 8)
        },
        DefectAnimationKind.VacancyMigration or DefectAnimationKind.InterstitialMigration => request with
        {
            Jumps = Math.Clamp(MigrationJumps, 1, 20),
            Seed = MigrationSeed
        },
        DefectAnimationKind.LowAngleWall => request with
        {
            BoundaryAngleDegrees = ClampBoundaryAngle(BoundaryAngle),
            Dislocations = Math.Clamp(BoundaryDislocations, 2, 9),
            Seed = BoundarySeed
        },
        _ => request
    };

    /// <summary>Carries the selected model's controls into the state, so the choice survives collapsing the block.</summary>
    private CrystalDefectsState WithModels(CrystalDefectsState state) => state with
    {
        AnnihilationCase = AnnihilationCase,
        FaultMetal = SelectedFaultMetal.Key,
        StackingFaultEnergy = StackingFaultEnergy,
        ShearModulus = ShearModulus,
        DissociationStage = DissociationStage,
        TwinLayers = TwinLayers,
        MigrationJumps = MigrationJumps,
        MigrationSeed = MigrationSeed,
        BoundaryAngle = BoundaryAngle,
        BoundaryDislocations = BoundaryDislocations,
        BoundarySeed = BoundarySeed,
        Comparison = SelectedDefect.ComparesWith is null ? null : true
    };

    /// <summary>Restores the selected model's controls from the state, so autosave brings its dissociation back.</summary>
    private void ApplyModels(CrystalDefectsState state)
    {
        // Each saved value is applied only when it is present and valid; otherwise the current
        // control keeps its value. The integer ranges match the clamps used when building a
        // request: twin layers 3–8, jumps 1–20, dislocations 2–9.
        if (state.AnnihilationCase is { } annihilationCase && Enum.IsDefined(annihilationCase))
        {
            // Enums are restored through their index properties, and undefined values are ignored.
            AnnihilationCaseIndex = (int)annihilationCase;
        }
        // The metal is restored only if its key is still among the offered choices.
        if (state.FaultMetal is { } key && FaultMetalChoices.FirstOrDefault(m => m.Key == key) is { } choice)
        {
            SelectedFaultMetal = choice;
        }
        // A NaN, infinite, zero or negative energy is rejected, and so is such a modulus below.
        if (state.StackingFaultEnergy is { } fault && double.IsFinite(fault) && fault > 0)
        {
            StackingFaultEnergy = fault;
        }
        if (state.ShearModulus is { } modulus && double.IsFinite(modulus) && modulus > 0)
        {
            ShearModulus = modulus;
        }
        if (state.DissociationStage is { } stage && Enum.IsDefined(stage))
        {
            DissociationStageIndex = (int)stage;
        }
        if (state.TwinLayers is { } layers && layers is >= 3 and <= 8)
        {
            TwinLayers = layers;
        }
        if (state.MigrationJumps is { } jumps && jumps is >= 1 and <= 20)
        {
            MigrationJumps = jumps;
        }
        if (state.MigrationSeed is { } seed && seed >= 0)
        {
            MigrationSeed = seed;
        }
        // Only boundary angles from 6 to 20 degrees are accepted.
        if (state.BoundaryAngle is { } angle && angle >= 6 && angle <= 20)
        {
            BoundaryAngle = angle;
        }
        if (state.BoundaryDislocations is { } dislocations && dislocations >= 2 && dislocations <= 9)
        {
            BoundaryDislocations = dislocations;
        }
        if (state.BoundarySeed is { } boundarySeed && boundarySeed >= 0)
        {
            BoundarySeed = boundarySeed;
        }
    }

    public bool IsPlacing { get => isPlacing; set => this.RaiseAndSetIfChanged(ref isPlacing, value); }

    public bool CanPlace { get => canPlace; private set => this.RaiseAndSetIfChanged(ref canPlace, value); }

    public string? PlaceToolTip { get => placeToolTip; private set => this.RaiseAndSetIfChanged(ref placeToolTip, value); }

    public bool HasPlacement { get => hasPlacement; private set => this.RaiseAndSetIfChanged(ref hasPlacement, value); }

    public bool IsStaticDislocation { get => isStaticDislocation; private set => this.RaiseAndSetIfChanged(ref isStaticDislocation, value); }

    public bool IsStaticEdge { get => isStaticEdge; private set => this.RaiseAndSetIfChanged(ref isStaticEdge, value); }

    public double CoreRadiusFactor { get => coreRadiusFactor; set => this.RaiseAndSetIfChanged(ref coreRadiusFactor, value); }

    public int CircuitHalfSize { get => circuitHalfSize; set => this.RaiseAndSetIfChanged(ref circuitHalfSize, value); }

    /// <summary>
    /// Recomputed by FitToCells whenever the cell counts change.
    /// </summary>
    public int CircuitHalfSizeMaximum { get => circuitHalfSizeMaximum; private set => this.RaiseAndSetIfChanged(ref circuitHalfSizeMaximum, value); }

    public bool SnapCore { get => snapCore; set => this.RaiseAndSetIfChanged(ref snapCore, value); }

    public string? DragHint { get => dragHint; private set => this.RaiseAndSetIfChanged(ref dragHint, value); }

    /// <summary>
    /// Stays null until CreatePlacement assigns it.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ResetPositionCommand { get; private set; } = null!;

    /// <summary>The site a point defect was placed on.</summary>
    internal DefectVector? SitePosition => sitePosition;

    /// <summary>The interstitial's void site.</summary>
    internal DefectVector? VoidSitePosition => voidSitePosition;

    /// <summary>
    /// The static dislocation's core. FitCoreToCells clamps it, and ClearPositions resets it.
    /// </summary>
    internal DefectVector? CorePosition => corePosition;

    private void CreatePlacement()
    {
        // Reset is enabled only while a placement exists.
        ResetPositionCommand = ReactiveCommand.Create(ResetPosition,
            this.WhenAnyValue(x => x.HasPlacement));

        // Registers this view model as the structure scene's interaction handler.
        Structure.Interaction = this;
        // WhenAnyValue emits the current value at once, so the tooltip is set immediately, and
        // losing CanPlace also ends placing mode.
        disposables.Add(this.WhenAnyValue(x => x.CanPlace).Subscribe(can =>
        {
            PlaceToolTip = can ? PlaceToolTipText : PlaceUnavailableToolTipText;
            if (!can)
            {
                IsPlacing = false;
            }
        }));
        // Skip(1) drops the initial emission, so setup does not recompose. Each later toggle calls
        // Recompose(false).
        disposables.Add(this.WhenAnyValue(x => x.IsPlacing).Skip(1).Subscribe(_ => Recompose(false)));

        // The circuit and the core follow the cell: a bigger cell gives the Burgers circuit room.
        disposables.Add(this
            .WhenAnyValue(x => x.CellsA, x => x.CellsB, x => x.CellsC)
            .Where(_ => !settingCells)
            .Subscribe(_ => FitToCells()));
    }

    /// <summary>Keeps the controls and the cores inside the cells the block will be built on.</summary>
    private void FitToCells()
    {
        // Integer halving, capped at 10 and floored at 1. For example, CellsA 10 and CellsB 30
        // give 10/2−1 = 4, and CellsA 3 gives 0, which is raised to 1.
        CircuitHalfSizeMaximum = Math.Max(1, Math.Min(Math.Min(CellsA, CellsB) / 2 - 1, 10));
        if (IsStaticDislocation && CircuitHalfSize > CircuitHalfSizeMaximum)
        {
            CircuitHalfSize = CircuitHalfSizeMaximum;
        }
        // Cores are refitted for a static dislocation, or when there is more than one entry.
        if (IsStaticDislocation || entries.Count > 1)
        {
            FitCoreToCells();
        }
    }

    /// <summary>
    /// Scales the block's footprint to the chosen cells and clamps the cores inside it, one Burgers vector
    /// away from the edge.
    /// </summary>
    private void FitCoreToCells()
    {
        DefectBlock? block = Block;
        // Without a Burgers vector or any atoms, there is no core limit to compute.
        if (block is not { Burgers: { } burgers, Atoms.Count: > 0 })
        {
            return;
        }
        double blockScaleA, blockScaleB;
        // The scale is the new projected half-extent divided by the domain's half-extent. For
        // example, a domain half of 10 and a projected half of 15 give a scale of 1.5. A null
        // basis projects to 0, which leaves no room, so the cores are cleared.
        if (block is { Domain: { Half.X: > 0, Half.Y: > 0 } domain, Cell: { } crystal })
        {
            (double halfA, double halfB) = ProjectedHalf(crystal, block.LatticeCode, block.Frame, CellsA, CellsB, CellsC);
            blockScaleA = halfA / domain.Half.X;
            blockScaleB = halfB / domain.Half.Y;
        }
        else if (blockRequest is { BlockCells: > 0 } request)
        {
            blockScaleA = blockScaleB = (double)BlockCells / request.BlockCells;
        }
        else
        {
            return;
        }
        // The limit is the farthest reference atom, scaled, minus one Burgers length, which keeps
        // the core one Burgers vector inside the edge.
        double limitX = block.Atoms.Max(a => Math.Abs(a.Reference.X)) * blockScaleA - burgers.Length;
        double limitY = block.Atoms.Max(a => Math.Abs(a.Reference.Y)) * blockScaleB - burgers.Length;

        if (IsStaticDislocation && corePosition is { } core)
        {
            // Fit returns null when no room is left, so the core is dropped, and the placement
            // flag is refreshed after that.
            corePosition = Fit(core, limitX, limitY);
            UpdateHasPlacement();
        }
        for (int index = 0; index < entries.Count; index++)
        {
            // The selected entry is skipped. Each other entry's core gets the same fit, and an
            // entry whose fit fails loses its core.
            if (index != selectedEntry && entries[index].Core is { } entryCore)
            {
                entries[index] = entries[index] with { Core = Fit(entryCore, limitX, limitY) };
            }
        }
    }

    /// <summary>
    /// Clamps each axis and sets Z to 0. For example, limits (4, 3) turn the core (6, −2) into (4,
    /// −2, 0). If either limit is not positive, the result is null.
    /// </summary>
    private static DefectVector? Fit(DefectVector core, double limitX, double limitY)
        => limitX > 0 && limitY > 0
            ? new DefectVector(Math.Clamp(core.X, -limitX, limitX), Math.Clamp(core.Y, -limitY, limitY), 0)
            : null;

    /// <summary>Half the extent of the cells along the block's first two frame axes.</summary>
    internal static (double A, double B) ProjectedHalf(DefectCrystalCell crystal, byte latticeCode, System.Collections.Generic.IReadOnlyList<DefectVector> frame, int cellsA, int cellsB, int cellsC)
    {
        // The basis columns are the cell vectors; a null basis yields (0, 0).
        double[,]? basis = SuiteSceneCell.BasisForCode(crystal.A, crystal.B, crystal.C, crystal.Alpha, crystal.Beta, crystal.Gamma, latticeCode);
        if (basis is null)
        {
            return (0, 0);
        }
        int[] cells = { cellsA, cellsB, cellsC };
        double halfA = 0, halfB = 0;
        for (int axis = 0; axis < 3; axis++)
        {
            var vector = new DefectVector(basis[0, axis], basis[1, axis], basis[2, axis]);
            // Each cell vector adds half its cell count times the absolute value of its projection
            // on the frame axis. For example, a cubic cell with a = 4, six cells along x and
            // frame[0] along x give 3·4 = 12.
            halfA += cells[axis] / 2.0 * Math.Abs(vector.Dot(frame[0]));
            halfB += cells[axis] / 2.0 * Math.Abs(vector.Dot(frame[1]));
        }
        return (halfA, halfB);
    }

    private void ClearPositions()
    {
        // The backing fields are written directly, and HasPlacement is set false, which disables
        // the reset command.
        sitePosition = null;
        voidSitePosition = null;
        corePosition = null;
        HasPlacement = false;
    }

    private void ResetPosition()
    {
        ClearPositions();
        // Clears the placement, then regenerates the block without it.
        StartGenerate(false);
    }
}
