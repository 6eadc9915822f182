/*
 * Fills two tables from a symmetry snapshot: the identification and classifications of the space
 * group, and a description of its primitive cell. TableText returns both as one text. OnShow
 * rebuilds both lists on each call. Primitive picks one of three forms for the second list from
 * the centring letter and the engine's primitive result.
 */
using EvroMex;
using Pelrenia.CIF;
using System.Linq;
using ReactiveUI.SourceGenerators;
using Pelrenia.Crystallography;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// The Space-group information page of the Crystallography mode: the space
/// group of the structure, its setting, the classifications the engine offers
/// (crystal system, family, lattice system, Bravais type, point group, Laue
/// class, centrosymmetric, Sohncke, polar and enantiomorphic status), the
/// general multiplicity, the centring translations, and the transformation to
/// the primitive cell.
/// </summary>
public sealed partial class SpaceGroupPageViewModel : SymmetryPageViewModel
{
    [Reactive] private IReadOnlyList<InfoRow> rows = [];
    [Reactive] private IReadOnlyList<InfoRow> primitiveRows = [];

    public SpaceGroupPageViewModel(ICopyTextClipboard? clipboard = null) : base(clipboard)
    {
    }

    protected override void OnShow(CrystallographySymmetrySnapshot snapshot)
    {
        var id = snapshot.Report.Identification;
        Rows =
        [
            new InfoRow("Space group", id.ShortSymbol + " (No. " + SymmetryTable.I(id.Number) + ")", string.Empty),
            new InfoRow("Full symbol", id.FullSymbol, string.Empty),
            new InfoRow("Hall symbol", id.HallSymbol, string.Empty),
            new InfoRow("Setting", string.IsNullOrEmpty(id.SettingDescription) ? "Standard"
                : SymmetryTable.Sentence(id.SettingDescription), string.Empty),
            new InfoRow("Crystal system", id.CrystalSystem, string.Empty),
            new InfoRow("Crystal family", id.CrystalFamily, string.Empty),
            new InfoRow("Lattice system", id.LatticeSystem, string.Empty),
            new InfoRow("Bravais type", id.BravaisType, string.Empty),
            new InfoRow("Point group", id.PointGroup, string.Empty),
            new InfoRow("Laue class", id.LaueClass, string.Empty),
            new InfoRow("Centrosymmetric", YesNo(id.IsCentrosymmetric), string.Empty),
            new InfoRow("Sohncke group", YesNo(id.IsSohncke), string.Empty),
            new InfoRow("Polar", id.IsPolar ? "Yes, along " + string.Join(", ", id.PolarDirections.Select(Direction))
                : "No", string.Empty),
            new InfoRow("Enantiomorphic pair", snapshot.EnantiomorphSymbol ?? "None", string.Empty),
            new InfoRow("General multiplicity", SymmetryTable.I(id.GeneralMultiplicity), string.Empty),
            new InfoRow("Centring", id.CenteringLetter.ToString(), string.Empty),
            new InfoRow("Centring translations", snapshot.Report.CenteringText, string.Empty),
        ];
        // A query has no structure, so a centred group asks for one. A query in a P group still
        // reaches Primitive, which needs no cell and answers that the conventional cell is
        // primitive.
        PrimitiveRows = snapshot.IsQuery && id.CenteringLetter != 'P'
            ? [new InfoRow("Primitive cell", NeedsStructureText, string.Empty)]
            : Primitive(id, snapshot.Primitive);
    }

    /// <summary>
    /// The identification rows come first, then the primitive rows, all in one table with the same
    /// three columns.
    /// </summary>
    internal override string TableText() => SymmetryTable.Build(["Property", "Value", "Unit"],
        Rows.Concat(PrimitiveRows).Select(r => (IReadOnlyList<string>)[r.Name, r.Value, r.Unit]));

    private static List<InfoRow> Primitive(SpaceGroupIdentification id, SettingTransformResult? primitive)
    {
        if (id.CenteringLetter == 'P') return [new InfoRow("Primitive cell", "The conventional cell is primitive.", string.Empty)];
        // A failed result, or one with fewer than six cell parameters, gives a single row saying
        // the primitive cell is not available.
        if (primitive is not { Success: true, CellParameters.Length: >= 6 })
            return [new InfoRow("Primitive cell", "Not available: the engine could not read the primitive cell back.", string.Empty)];
        var c = primitive.CellParameters;
        return
        [
            new InfoRow("Transformation to the primitive cell", primitive.TransformationText, string.Empty),
            new InfoRow("Lattice points per conventional cell", SymmetryTable.I(id.CenteringVectors.Count), string.Empty),
            new InfoRow("a (primitive)", SymmetryTable.F(c[0]), "Å"),
            new InfoRow("b (primitive)", SymmetryTable.F(c[1]), "Å"),
            new InfoRow("c (primitive)", SymmetryTable.F(c[2]), "Å"),
            new InfoRow("α (primitive)", SymmetryTable.F(c[3], 3), "°"),
            new InfoRow("β (primitive)", SymmetryTable.F(c[4], 3), "°"),
            new InfoRow("γ (primitive)", SymmetryTable.F(c[5], 3), "°"),
        ];
    }

    private static string YesNo(bool value) => value ? "Yes" : "No";

    private static string Direction(int[] direction) =>
        "[" + string.Join(string.Empty, direction.Select(v => v < 0 ? "-" + (-v) : SymmetryTable.I(v))) + "]";
}
