using Pelrenia.Crystallography;
namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// The symmetry operations of the group: each coordinates triple with the name of the operation and the
/// element it acts on. A centred setting can hide the operations that add a centring translation.
/// </summary>
public sealed partial class SymmetryOperationsPageViewModel : SymmetryPageViewModel
{
  private IReadOnlyList<OperationRow> all = [];

  public SymmetryOperationsPageViewModel(
    EvroMex.ICopyTextClipboard? clipboard = null)
    : base(clipboard)
  {
    // This subscription also fires once on construction, with nothing shown yet, and afterwards on
    // each toggle.
    this.WhenAnyValue(x => x.ShowCentringPart).Subscribe(_ => Filter());
  }

  /// <summary>
  /// Whether a centred setting lists the operations with their centring translations, too: otherwise only
  /// those of the first set.
  /// </summary>
  [Reactive]
  public partial bool ShowCentringPart { get; set; }

  /// <summary>Whether the group's lattice is centred, which is when the two lists differ.</summary>
  [Reactive]
  public partial bool IsCentred { get; private set; }

  [Reactive]
  public partial IReadOnlyList<OperationRow> Operations { get; private set; } = [];

  /// <summary>How many operations are shown of how many exist: <c>"192 operations."</c>.</summary>
  [Reactive]
  public partial string CountText { get; private set; } = string.Empty;

  protected override void OnShow(CrystallographySymmetrySnapshot snapshot)
  {
    IReadOnlyList<SymmetryOperationDescription> operations = snapshot.Report.Operations;

    // The operations come in as many sets as centring vectors; those past the first set add a centring
    // translation.
    int sets = Math.Max(1, snapshot.Report.Identification.CenteringVectors.Count);
    // With 192 operations and 4 centring vectors the first set is 48. A count that is not a
    // multiple of the set count is treated as a single set, so nothing is marked as centring.
    int firstSet = operations.Count % sets == 0 ? operations.Count / sets : operations.Count;

    all = [.. operations.Select((d, i) => new OperationRow(i + 1, d.Operation.ToXyzString(),
                                                           d.GeometricDescription, d.Name, i >= firstSet))];

    // IsCentred is set before Filter runs, so both reflect the same snapshot.
    IsCentred = firstSet < operations.Count;
    Filter();
  }

  internal override string TableText() => SymmetryTable.Build(
    ["No.", "Coordinates", "Symbol", "Element"],
    Operations.Select(r => (IReadOnlyList<string>)[SymmetryTable.I(r.Number), r.Coordinates, r.Symbol, r.Element]));

  private void Filter()
  {
    // The copied table follows this filtered list, so hidden rows are left out of the clipboard
    // too.
    Operations = ShowCentringPart ? all : [.. all.Where(r => !r.IsCenteringPart)];

    CountText = Operations.Count == all.Count
                  ? $"{SymmetryTable.I(all.Count)} operations."
                  : $"{SymmetryTable.I(Operations.Count)} of {SymmetryTable.I(all.Count)} operations: the others add the centring translations.";
  }
}
