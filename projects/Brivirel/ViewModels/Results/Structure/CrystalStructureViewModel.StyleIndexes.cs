/*
 * Declares the bindable state and command slots of the crystal structure view model. Rendering
 * style, displacement version and probability level are each exposed twice: as a typed value and
 * as an integer index. The index setters turn a bad index into a fixed fallback, so a stray value
 * never reaches the typed property. Rendering, clipboard copying and file writing are delegates
 * that stay null until something outside assigns them. Internal read-only accessors expose the
 * private file writer and crystal scene.
 */
using Unit = ReactiveUI.Primitives.RxVoid;
using System;
using System.Collections.Generic;
using System.Linq;

using Brivirel.ViewModels.Base;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// View model for the interactive view of a crystal structure.
/// </summary>
public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    #region Private fields and properties ...............................................

    /// <summary>
    /// The getter returns the underlying integer of Style. The setter rejects any integer that is
    /// not a defined CrystalStyle member and stores default(CrystalStyle), the value zero, instead.
    /// </summary>
    public int StyleIndex
    {
        get => (int)this.Style;
        set => this.Style = Enum.IsDefined(typeof(CrystalStyle), value)
            ? (CrystalStyle)value
            : default(CrystalStyle);
    }

    [Reactive] public partial DisplacementVersion UVersion { get; set; }

    /// <summary>  The probability level choices. </summary>
    public static IReadOnlyList<int> ProbabilityLevels { get; } = new[] { 99, 97, 90, 80, 70, 50, 20, 0 };

    /// <summary>
    /// The initial 99 is the first entry of ProbabilityLevels, so ProbabilityLevelIndex starts at
    /// 0.
    /// </summary>
    [Reactive] public partial int ProbabilityLevel { get; set; } = 99;

    [Reactive] public partial double DisplacementMagnification { get; set; }

    [Reactive] public partial bool IsThermalEnabled { get; private set; }

    [Reactive] public partial bool IsStaticEnabled { get; private set; }

    /// <summary>  Units of the current displacement series. </summary>
    [Reactive] public partial string DisplacementLegend { get; private set; } = string.Empty;

    [Reactive] public partial Scene? LowDetailScene { get; private set; }

    /// <summary>
    /// This is true only for the two styles whose names include ellipsoids. It has no backing field
    /// and is re-evaluated from Style on each read.
    /// </summary>
    public bool IsThermalStyle => this.Style is CrystalStyle.ThermalEllipsoids or CrystalStyle.PolyhedraWithEllipsoids;

    /// <summary>
    /// PolyhedraWithEllipsoids counts as both thermal and polyhedra, so both flags can be true at
    /// once.
    /// </summary>
    public bool IsPolyhedraStyle => this.Style is CrystalStyle.Polyhedra or CrystalStyle.PolyhedraWithEllipsoids;

    /// <summary>The polyhedron site choices.</summary>
    [Reactive] public partial IReadOnlyList<PolyhedronSiteOption> PolyhedronSites { get; private set; } = Array.Empty<PolyhedronSiteOption>();

    [Reactive] public partial bool IsPolyhedraEnabled { get; private set; }

    [Reactive] public partial double PolyhedronOpacity { get; set; } = 0.35;

    [Reactive] public partial bool ShowPolyhedronVertices { get; set; }

    [Reactive] public partial bool ShowBondsInsidePolyhedra { get; set; }

    /// <summary>Whether voids exist.</summary>
    [Reactive] public partial bool HasVoids { get; private set; }

    [Reactive] public partial bool ShowVoidSpheres { get; set; }

    [Reactive] public partial string PolyhedronLegend { get; private set; } = string.Empty;

    [Reactive] public partial string ImageCaption { get; private set; } = string.Empty;

    /// <summary>
    /// This follows the same pattern as StyleIndex. An undefined integer falls back to
    /// default(DisplacementVersion) rather than throwing.
    /// </summary>
    public int UVersionIndex
    {
        get => (int)this.UVersion;
        set => this.UVersion = Enum.IsDefined(typeof(DisplacementVersion), value)
            ? (DisplacementVersion)value
            : default(DisplacementVersion);
    }

    /// <summary>
    /// The getter looks up ProbabilityLevel in the list, and Math.Max turns a missing value's -1
    /// into 0. For example, 95 reads as index 0, the same as 99. In the setter, index 3 gives 80,
    /// while -1 or 8 gives 99.
    /// </summary>
    public int ProbabilityLevelIndex
    {
        get => Math.Max(0, ProbabilityLevels.ToList().IndexOf(this.ProbabilityLevel));
        set => this.ProbabilityLevel = value >= 0 && value < ProbabilityLevels.Count
            ? ProbabilityLevels[value]
            : 99;
    }

    /// <summary>  The displayed structure. </summary>
    [Reactive] public partial Scene? Scene { get; private set; }

    [Reactive] public partial IReadOnlyList<AxisDirection>? Axes { get; private set; }

    /// <summary>  One legend entry per element present, with its colour. </summary>
    [Reactive] public partial IReadOnlyList<ElementLegendEntry>? Legend { get; private set; }

    [Reactive] public partial string? Warning { get; private set; }

    [Reactive] public partial string? SelectionText { get; private set; }

    [Reactive] public partial int? SelectedItemId { get; private set; }

    [Reactive] public partial bool HasStructure { get; private set; }

    public Func<string>? FallbackExportFolder { get; set; }

    #endregion ........................................................................

    #region Display commands ............................................................

    /// <summary>
    /// The initializer null! only silences the nullable warning. These properties hold null until
    /// this class assigns them through the private setter.
    /// </summary>
    public ReactiveCommand<Unit, Unit> LookAlongACommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> LookAlongBCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> LookAlongCCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> LookAlongAStarCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> LookAlongBStarCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> LookAlongCStarCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> SavePngCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> SavePublicationPngCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> CopyPngCommand { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> CenterOnSelectedAtomCommand { get; private set; } = null!;

    /// <summary>
    /// This stays null until the host assigns it, so callers must check it before rendering.
    /// </summary>
    public Func<double, byte[]>? RenderPng { get; set; }

    public Func<byte[], System.Threading.Tasks.Task>? CopyPngToClipboard { get; set; }

    /// <summary>
    /// This exposes the private writeImageFile field read-only to the same assembly. It has no
    /// setter here.
    /// </summary>
    internal Func<string, byte[], System.Threading.Tasks.Task>? WriteImageFile => this.writeImageFile;

    internal CrystalScene? CrystalScene => this.crystalScene;

    #endregion ........................................................................
}
