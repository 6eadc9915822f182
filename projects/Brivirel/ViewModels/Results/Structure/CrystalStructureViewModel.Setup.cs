/*
 * Sets up the interactive crystal view and the ways a new structure replaces the old one.
 * ReactiveCreate creates the commands and subscribes to display properties, so that each later
 * change rebuilds the retained scene or raises change notices for the properties derived from it.
 * SetStructure swaps in a structure. It keeps coordination, polyhedron visibility, removed bonds
 * and appearance when the atom labels match the previous structure, then rebuilds. Views call
 * EnsureScene and ReleaseScene in pairs, and the attach count decides when the scene is built or
 * rebuilt. A camera state asked for before a scene exists waits in pendingViewCamera until it can
 * be applied.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.Immutable;
using System.Numerics;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using Viewer3D;
using Viewer3D.Crystal;
using Brivirel.Models.Basic;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using SkiaSharp;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Visualização interativa de uma estrutura cristalina: os átomos de um <c>CrystalStructure</c>
/// são repetidos pelos vetores de rede e orbitados com o mouse; repetição, escala e estilo dos
/// átomos são controles à parte, e cada alteração reconstrói a cena 3D retida.
/// A visualização pode ser acompanhada por várias views; <see cref="RetainSceneWhenHidden"/>
/// mantém a cena retida quando todas se fecham.
/// </summary>
public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    protected override void ReactiveCreate()
    {
        var hasScene = this.WhenAnyValue(x => x.Scene).Select(s => s is not null);
        // Looking along an axis needs a scene, and it is disabled while the mesh is shown.
        var canLookAlong = this.WhenAnyValue(x => x.Scene, x => x.IsMeshShown)
            .Select(v => v.Property1 is not null && !v.Property2);

        // The second selector gives the up direction; the C and c* views take B instead, because
        // using C would repeat the viewing axis.
        LookAlongACommand = TrackCommand(ReactiveCommand.Create(() => LookAlong(c => c.AVector, c => c.CVector), canLookAlong));
        LookAlongBCommand = TrackCommand(ReactiveCommand.Create(() => LookAlong(c => c.BVector, c => c.CVector), canLookAlong));
        LookAlongCCommand = TrackCommand(ReactiveCommand.Create(() => LookAlong(c => c.CVector, c => c.BVector), canLookAlong));
        LookAlongAStarCommand = TrackCommand(ReactiveCommand.Create(() => LookAlong(c => c.AStar, c => c.CVector), canLookAlong));
        LookAlongBStarCommand = TrackCommand(ReactiveCommand.Create(() => LookAlong(c => c.BStar, c => c.CVector), canLookAlong));
        LookAlongCStarCommand = TrackCommand(ReactiveCommand.Create(() => LookAlong(c => c.CStar, c => c.BVector), canLookAlong));

        // The normal and publication PNG exports differ only in the numeric argument (1 versus 3)
        // and the file name suffix.
        SavePngCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => SavePngAsync(1, string.Empty), hasScene));
        SavePublicationPngCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => SavePngAsync(3, " (publication)"), hasScene));
        CopyPngCommand = TrackCommand(ReactiveCommand.CreateFromTask(CopyPngAsync, hasScene));
        CenterOnSelectedAtomCommand = TrackCommand(ReactiveCommand.Create(CenterOnSelectedAtom,
            this.WhenAnyValue(x => x.CanCenterOnSelection)));

        CreateMeasureCommands();
        CreateAnimation();
        CreateThermalMotion();
        CreateFrames();

        // WhenAnyValue emits the current values on subscription, so Skip(1) keeps these handlers
        // from rebuilding during setup.
        RUIDisposables.Add(this.WhenAnyValue(x => x.Style, x => x.ShowBoundaryAtoms, x => x.CompleteCoordination, x => x.BallScale)
            .Skip(1)
            .Subscribe(_ => Rebuild(false)));

        RUIDisposables.Add(this.WhenAnyValue(x => x.RepeatA, x => x.RepeatB, x => x.RepeatC)
            .Skip(1)
            .Subscribe(_ =>
            {
                // A repeat change rebuilds only when extent rebuilds are not suppressed and
                // RepeatIsDrawn returns false; it passes !IsSphere, while the radius handler below
                // passes IsSphere.
                if (!suppressExtentRebuild && !RepeatIsDrawn())
                    Rebuild(!IsSphere);
            }));

        RUIDisposables.Add(this.WhenAnyValue(x => x.Style)
            .Skip(1)
            .Subscribe(_ =>
            {
                // These properties are computed from Style, so each style change must announce
                // them for bindings to refresh.
                this.RaisePropertyChanged(nameof(IsBallScaleEnabled));
                this.RaisePropertyChanged(nameof(StyleIndex));
                this.RaisePropertyChanged(nameof(IsThermalStyle));
                this.RaisePropertyChanged(nameof(IsPolyhedraStyle));
            }));

        RUIDisposables.Add(this.WhenAnyValue(x => x.PolyhedronOpacity, x => x.ShowPolyhedronVertices, x => x.ShowBondsInsidePolyhedra)
            .Skip(1)
            .Subscribe(_ =>
            {
                // Polyhedron settings have no visible effect outside the polyhedra style, so the
                // rebuild is skipped there.
                if (IsPolyhedraStyle)
                    Rebuild(false);
            }));

        RUIDisposables.Add(this.WhenAnyValue(x => x.IsSphere, x => x.SphereCenterX, x => x.SphereCenterY, x => x.SphereCenterZ)
            .Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(ClipIndex));
                this.RaisePropertyChanged(nameof(IsSphereRegion));
                this.RaisePropertyChanged(nameof(CellsOnlyReason));
                // The derived properties are still announced while appearance is being synced, but
                // the rebuild and save are skipped so that loading saved values does not write
                // them back.
                if (syncingAppearance)
                    return;
                Rebuild(false);
                SaveAppearance();
            }));

        RUIDisposables.Add(this.WhenAnyValue(x => x.SphereRadius)
            .Skip(1)
            .Subscribe(_ =>
            {
                if (syncingAppearance || suppressExtentRebuild || RadiusIsDrawn())
                    return;
                Rebuild(IsSphere);
                SaveAppearance();
            }));

        RUIDisposables.Add(this.WhenAnyValue(x => x.IsAutomaticBondLength, x => x.BondLengthLimit)
            .Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(MaxBondLength));
                this.RaisePropertyChanged(nameof(BondLengthText));
                this.RaisePropertyChanged(nameof(BondLengthSliderTip));
                if (syncingAppearance)
                    return;
                Rebuild(false);
                SaveAppearance();
            }));

        RUIDisposables.Add(this.WhenAnyValue(x => x.ShowVoidSpheres)
            .Skip(1)
            .Subscribe(_ =>
            {
                // The void toggle changes nothing unless the structure has void atoms.
                if (HasVoids)
                    Rebuild(false);
            }));

        RUIDisposables.Add(this.WhenAnyValue(x => x.UVersion, x => x.ProbabilityLevel, x => x.DisplacementMagnification)
            .Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(UVersionIndex));
                this.RaisePropertyChanged(nameof(ProbabilityLevelIndex));
                // AnimateThermalMotion is read before the availability update, so a rebuild still
                // happens if animation was on beforehand.
                bool wasAnimating = AnimateThermalMotion;
                UpdateThermalMotionAvailability();
                if (IsThermalStyle || wasAnimating)
                    Rebuild(false);
            }));

        RUIDisposables.Add(this.WhenAnyValue(x => x.IsPerspective)
            .Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(Projection))));

        CreateAppearance();
        CreateCoordination();
    }

    public void SetStructure(CrystalStructure? structure, ICrystalStructureDescriber? describer,
        StructureDisplacements? displacements = null, StructurePolyhedra? polyhedra = null,
        Func<IReadOnlyList<CrystalBond>>? bondCandidates = null, ICoordinationShellSource? coordination = null)
    {
        pendingViewCamera = null;
        // The comparison must run before this.structure is overwritten below, since it compares
        // the old structure with the new one.
        bool sameAtoms = SameAtoms(this.structure, structure);

        // Coordination is kept only when a structure is given; it is refreshed when the atom
        // labels match and cleared otherwise.
        this.coordination = structure is null ? null : coordination;
        HasCoordinationSource = this.coordination is not null && CanShowCoordinationInHost;
        if (!sameAtoms || this.coordination is null)
            LeaveCoordinationState();
        else
            RefreshCoordinationSphere();

        bool forgetViewChoices = TakeForgetViewChoices(structure);
        carryViewChoices = !forgetViewChoices && KeepViewChoices && this.structure is not null && structure is not null;
        // Clearing cameraFramed lets the next rebuild frame the camera anew, as FrameViewCamera
        // does; when view choices are carried over, the framing is kept.
        if (!forgetViewChoices && !sameAtoms && !carryViewChoices)
            cameraFramed = false;

        // Removed bonds are captured from the old structure only when the labels match, and are
        // remapped only if LoadAppearance returns true.
        List<StructureRemovedBond>? removedBonds = sameAtoms ? RemovedBondKeys() : null;

        this.structure = structure;
        this.describer = describer;
        this.displacements = displacements;
        this.bondCandidates = structure is null ? null : bondCandidates;
        HasStructure = structure is not null;
        HasVoids = structure is not null && structure.Atoms.Any(a => a.IsVoid);
        IsThermalEnabled = displacements?.AnyThermal ?? false;
        IsStaticEnabled = displacements?.AnyStatic ?? false;

        if (!sameAtoms)
        {
            TurnOffThermalMotion();
            IsPlaying = false;
            thermalSequenceIsNew = true;
        }
        // The `!= true` test also covers null displacements, so the version falls back to Total
        // whenever the current one cannot be shown.
        if (displacements?.IsAvailable(UVersion) != true)
            UVersion = DisplacementVersion.Total;
        UpdateThermalMotionAvailability();

        // Grouping first keeps ToDictionary from throwing when labels repeat; the first site with
        // each label supplies the remembered visibility.
        var previousShown = PolyhedronSites
            .GroupBy(s => s.Label, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First().IsShown, StringComparer.Ordinal);

        PolyhedronSites = structure is not null && polyhedra is not null
            ? [.. polyhedra.Sites.Select(s => new PolyhedronSiteOption(s, OnPolyhedronSiteChanged))]
            : [];

        // The flag makes OnPolyhedronSiteChanged ignore these restores, so they neither mark a
        // user choice nor trigger rebuilds and saves.
        settingStructure = true;
        foreach (var site in PolyhedronSites)
        {
            if (site.IsAvailable)
            {
                string? match = PolyhedronSiteMatch.Find(site, PolyhedronSites, previousShown.Keys);
                if (match is not null)
                    site.IsShown = previousShown[match];
            }
        }
        settingStructure = false;

        IsPolyhedraEnabled = PolyhedronSites.Any(s => s.IsAvailable);

        try
        {
            if (LoadAppearance(sameAtoms, forgetViewChoices))
                RemapRemovedBonds(removedBonds);
        }
        finally
        {
            // The finally block resets carryViewChoices even if loading throws, so the carry-over
            // applies to this call only.
            carryViewChoices = false;
        }

        if (forgetViewChoices)
        {
            firstViewChoices?.ApplyTo(this);
            cameraFramed = false;
        }

        // The polyhedra style falls back to the default style when the new structure offers no
        // available polyhedron site.
        if (!IsPolyhedraEnabled && IsPolyhedraStyle)
            Style = default;

        Rebuild(false);
    }

    private void OnPolyhedronSiteChanged()
    {
        if (settingStructure)
            return;
        polyhedronChoiceMade = true;
        if (IsPolyhedraStyle)
            Rebuild(false);
        SaveAppearance();
    }

    /// <summary>
    /// Labels must match in count, order and ordinal case. For example, [Na1, Cl1] versus [Cl1,
    /// Na1] gives false. The result is also false if either structure is null.
    /// </summary>
    private static bool SameAtoms(CrystalStructure? previous, CrystalStructure? next) =>
        previous is not null && next is not null
        && previous.Atoms.Count == next.Atoms.Count
        && previous.Atoms.Select(a => a.Label).SequenceEqual(next.Atoms.Select(a => a.Label), StringComparer.Ordinal);

    /// <summary>
    /// Each view calls this once when it attaches. After a retained scene has been closed, the call
    /// does nothing and is not counted.
    /// </summary>
    public void EnsureScene()
    {
        if (retainedSceneClosed)
            return;
        attachedViews++;
        if (crystalScene is null)
            Rebuild(false);
    }

    public void FrameViewCamera()
    {
        pendingViewCamera = null;
        cameraFramed = false;
        Rebuild(false);
    }

    public void RestoreViewCamera(CameraState state)
    {
        // The state is kept until a scene exists; otherwise it is applied at once.
        pendingViewCamera = state;
        if (Scene is not null)
            ApplyPendingViewCamera();
    }

    private void ApplyPendingViewCamera()
    {
        if (pendingViewCamera is not { } camera)
            return;
        // The pending state is cleared and cameraFramed is set, so framing does not override the
        // restored camera.
        pendingViewCamera = null;
        cameraFramed = true;
        Camera.Set(ref camera);
    }

    public void ReleaseScene()
    {
        // The count never drops below zero, even if releases outnumber attaches.
        if (attachedViews > 0)
            attachedViews--;
        // When the last view leaves, the scene is rebuilt unless it is being retained while the
        // mesh is hidden.
        if (attachedViews == 0 && (!RetainSceneWhenHidden || IsMeshShown))
            Rebuild(false);
    }

    public override void IsClosing()
    {
        // With retention on, closing clears the retained scene, supersedes background work and
        // blocks later EnsureScene calls.
        if (RetainSceneWhenHidden)
        {
            retainedSceneClosed = true;
            attachedViews = 0;
            SupersedeBackground();
            ClearScene(CurrentRequest());
        }
        base.IsClosing();
    }
}
