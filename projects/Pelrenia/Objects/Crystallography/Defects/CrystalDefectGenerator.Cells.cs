using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BaseLibrary.Numbers;
using Pelrenia.Results;

namespace Pelrenia.Objects.Crystallography.Defects;

/// <summary>Builds the block of a defect request from a crystal cell.</summary>
public interface ICrystalDefectGenerator
{
    DefectBlock Generate(ResultsCell cell, DefectRequest request, CancellationToken token);
}

/// <summary>Builds the frames of an animated defect mechanism from a crystal cell.</summary>
public interface IDefectAnimationGenerator
{
    DefectAnimation Generate(ResultsCell cell, DefectAnimationRequest request, CancellationToken token);
}

public sealed partial class CrystalDefectGenerator : ICrystalDefectGenerator, IDefectAnimationGenerator
{
    public DefectBlock Generate(ResultsCell cell, DefectRequest request, CancellationToken token) =>
        Generate(CellOf(cell), request, token);

    public DefectAnimation Generate(ResultsCell cell, DefectAnimationRequest request, CancellationToken token) =>
        Generate(CellOf(cell), request, token);

    /// <summary>The free radius of each void row of the cell, where a void analysis gives them.</summary>
    partial void VoidRadii(ResultsCell cell, ref IReadOnlyList<double>? radii);

    /// <summary>The cell's lattice, every position of its atoms and of its voids (Va), with each void's analysed radius.</summary>
    private DefectCrystalCell CellOf(ResultsCell cell)
    {
        IReadOnlyList<double>? radii = null;
        if (cell.Voids is { Count: > 0 })
            VoidRadii(cell, ref radii);
        IEnumerable<DefectCellSite> Sites(List<ResultsAtom>? rows, bool isVoid) =>
            (rows ?? []).SelectMany((row, i) => row is null ? Enumerable.Empty<DefectCellSite>()
                : Positions(row).Select(p => new DefectCellSite(isVoid ? "Va" : ElementOf(row), p)
                {
                    Radius = isVoid && radii is not null && radii.Count == rows!.Count ? radii[i] : double.NaN,
                }));
        return new DefectCrystalCell(Value(cell.A), Value(cell.B), Value(cell.C), Value(cell.Alpha), Value(cell.Beta), Value(cell.Gamma))
        {
            Sites = Sites(cell.Atoms, false).ToList(),
            Voids = Sites(cell.Voids, true).ToList(),
        };
    }

    private static IEnumerable<DefectVector> Positions(ResultsAtom row) =>
        row.AllPositions is { Length: > 0 } all && all.All(p => p is { Length: >= 3 })
            ? all.Select(p => new DefectVector(p[0], p[1], p[2]))
            : [new DefectVector(Value(row.X), Value(row.Y), Value(row.Z))];

    /// <summary>The element symbol that leads the atom's type (O2- gives O) or, without a type, its label (Fe1 gives Fe).</summary>
    private static string ElementOf(ResultsAtom row)
    {
        string name = string.IsNullOrWhiteSpace(row.Type) ? row.Label ?? string.Empty : row.Type.Trim();
        int length = name.Length > 0 && char.IsLetter(name[0]) ? 1 : 0;
        while (length > 0 && length < name.Length && char.IsLower(name[length]))
            length++;
        return length > 0 ? name[..length] : name;
    }

    private static double Value(NumberESD number) => number.HasValue ? number.Value : double.NaN;
}
