using Unit = ReactiveUI.Primitives.RxVoid;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// Labels an option by its displayed name — the combos show <c>ToString</c>.
/// </summary>
public static class SimulatorOptionLabels
{
    /// <summary>
    /// The displayed name of a deformation.
    /// </summary>
    /// <param name="tool">
    /// The deformation.
    /// </param>
    /// <returns>
    /// Its name.
    /// </returns>
    public static string Of(SimulatorTool tool) => tool switch
    {
        SimulatorTool.MoveAtom => "Move atom",
        SimulatorTool.Bond => "Bond length",
        SimulatorTool.Torsion => "Torsion",
        SimulatorTool.Group => "Rigid group",
        _ => tool.ToString()
    };

    /// <summary>
    /// The displayed name of a group target.
    /// </summary>
    /// <param name="target">
    /// The target.
    /// </param>
    /// <returns>
    /// Its name.
    /// </returns>
    public static string Of(SimulatorGroupTarget target) => target switch
    {
        SimulatorGroupTarget.Molecule => "Molecule",
        SimulatorGroupTarget.CoordinationPolyhedron => "Coordination polyhedron",
        _ => target.ToString()
    };

    /// <summary>
    /// The displayed name of a distortion kind.
    /// </summary>
    /// <param name="kind">
    /// The kind.
    /// </param>
    /// <returns>
    /// Its name.
    /// </returns>
    public static string Of(StructureDistortionKind kind) => kind switch
    {
        StructureDistortionKind.None => "None",
        StructureDistortionKind.IsotropicScale => "Isotropic scale",
        StructureDistortionKind.AxialAlongAxis => "Axial along [uvw]",
        StructureDistortionKind.ShearInPlane => "Shear in plane (hkl)",
        _ => kind.ToString()
    };

    /// <summary>
    /// The displayed name of a combo entry.
    /// </summary>
    /// <param name="value">
    /// The value.
    /// </param>
    /// <returns>
    /// Its name.
    /// </returns>
    public static string Of(object? value) => value switch
    {
        SimulatorTool tool => Of(tool),
        SimulatorGroupTarget target => Of(target),
        StructureDistortionKind kind => Of(kind),
        null => string.Empty,
        _ => value.ToString() ?? string.Empty
    };
}

/// <summary>
/// An atom site being displaced.
/// </summary>
public sealed partial class SimulatorSiteViewModel : ViewModelBase
{
    /// <summary>
    /// The occupants of a mixed site.
    /// </summary>
    public ObservableCollection<SimulatorOccupantViewModel> Occupants { get; } = new();
    private bool showing;

    internal SimulatorSiteViewModel(int index,
                                    IReadOnlyList<string> elements,
                                    Action<int, int, double> coordinateEdited,
                                    Action<int, double> displacementEdited,
                                    Action<int, string> occupantAdded)
    {
        this.Index = index;
        this.Elements = elements;

        // Shown atoms are pushed with `showing` set; the echo is the same value and is not an edit.
        var coordinates = new Func<double, bool>(unused => !this.showing);

        // Skip(1) drops the value WhenAnyValue emits on subscribing, which is the default and not
        // an edit; axes are passed as 0, 1, 2 for X, Y, Z.
        this.WhenAnyValue(site => site.X).Skip(1).Where(coordinates).Subscribe(v => coordinateEdited(this.Index, 0, v));
        this.WhenAnyValue(site => site.Y).Skip(1).Where(coordinates).Subscribe(v => coordinateEdited(this.Index, 1, v));
        this.WhenAnyValue(site => site.Z).Skip(1).Where(coordinates).Subscribe(v => coordinateEdited(this.Index, 2, v));
        // Displacement shares the same gate, so showing a site never reports a displacement edit
        // either.
        this.WhenAnyValue(site => site.Displacement).Skip(1).Where(coordinates)
            .Subscribe(v => displacementEdited(this.Index, v));

        // The command is enabled only while a non-blank element is typed; the typed text is passed
        // as is, untrimmed.
        this.AddOccupantCommand = ReactiveCommand.Create(
            () =>
            {
                string? element = this.NewElement;

                // This guard only matters if the command runs without its enabled check, since
                // blank text already disables it.
                if (element is not null)
                    occupantAdded(this.Index, element);
            },
            this.WhenAnyValue(site => site.NewElement).Select(element => !string.IsNullOrWhiteSpace(element)));
    }

    /// <summary>
    /// The site's number.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// The elements a mixed site allocates among — the choices of the dominant one.
    /// </summary>
    public IReadOnlyList<string> Elements { get; }

    /// <summary>
    /// The site and its element.
    /// </summary>
    [Reactive]
    public partial string Label { get; private set; }

    /// <summary>
    /// The coordinate X.
    /// </summary>
    [Reactive]
    public partial double X { get; set; }

    /// <summary>
    /// The coordinate Y.
    /// </summary>
    [Reactive]
    public partial double Y { get; set; }

    /// <summary>
    /// The coordinate Z.
    /// </summary>
    [Reactive]
    public partial double Z { get; set; }

    /// <summary>
    /// Whether the site can be displaced at all; <c>false</c> for a site fixed by symmetry.
    /// </summary>
    [Reactive]
    public partial bool CanMove { get; private set; }

    /// <summary>
    /// How free the site is, for the hint.
    /// </summary>
    [Reactive]
    public partial string Freedom { get; private set; }

    /// <summary>
    /// The displacement.
    /// </summary>
    [Reactive]
    public partial double Displacement { get; set; }

    /// <summary>
    /// The element typed for a new mixed-atom occupant.
    /// </summary>
    [Reactive]
    public partial string? NewElement { get; set; }

    /// <summary>
    /// Adds the typed occupant to a mixed site.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddOccupantCommand { get; }

    internal void Show(string label, double x, double y, double z, int freeCount, double displacement)
    {
        // The flag must be set before any property is assigned, because each assignment notifies
        // synchronously and the filters read it then.
        this.showing = true;

        // The finally clears the flag even if an assignment throws, so later user edits are not
        // silently dropped.
        try
        {
            this.Label = label;
            this.X = x;
            this.Y = y;
            this.Z = z;
            // A site with no free coordinates cannot be moved; a negative count also counts as
            // fixed.
            this.CanMove = freeCount > 0;
            this.Freedom = FreedomText(freeCount);
            this.Displacement = displacement;
        }
        finally
        {
            this.showing = false;
        }
    }

    /// <summary>
    /// Counts of three or more, and negatives, read as "free"; zero reads as "fixed", matching
    /// CanMove.
    /// </summary>
    internal static string FreedomText(int freeCount) => freeCount switch
    {
        0 => "fixed",
        1 => "free along a line",
        2 => "free in a plane",
        _ => "free"
    };
}
