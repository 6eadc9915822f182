using System.Globalization;
using Pelrenia.CIF;
using Pelrenia.Crystallography;
using Pelrenia.SearchMatch.Contracts;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Builds a <see cref="DBCrystal"/> from the structure a <b>COD search hit</b> already carries:
/// the cell, the space group, the formula and the atom sites of the export. Every site is
/// symmetrized onto its position in the group; no bonds are derived and the isotropic
/// displacement is left at zero.
/// </summary>
public static class CodCrystalStructureBuilder
{
    /// <summary>
    /// Builds the phase. Returns <c>null</c> when the entry carries no usable
    /// structure ( no cell, no atoms, an unrecognised space group ) so the caller can
    /// fall back to another source.
    /// </summary>
    public static DBCrystal? Build(CodStructureEntry entry)
    {
        if (entry is null)
        {
            return null;
        }

        SpaceGroupInfo group = ResolveSpaceGroup(entry);
        // A group that failed to resolve has ITC number zero, and a negative index means the
        // library has no table entry for it. Either way no sites can be symmetrized, so the caller
        // is sent to another source.
        if (group.ITCNumber == 0 || group.Index < 0)
        {
            return null;
        }

        double a;
        double b;
        double c;
        // All three edges must be present and strictly positive. The assignments run only after
        // every null check has passed, so a, b and c are always set before they are used below.
        if (entry.A is not { } av || entry.B is not { } bv || entry.C is not { } cv
            || (a = av) <= 0d || (b = bv) <= 0d || (c = cv) <= 0d)
        {
            return null;
        }

        // Missing angles default to 90 degrees. An entry that gives only edges is therefore read
        // as orthogonal.
        double alpha = entry.Alpha ?? 90d;
        double beta = entry.Beta ?? 90d;
        double gamma = entry.Gamma ?? 90d;

        // An empty unpack means the export carried no atom listing. That counts as "no usable
        // structure", not as an empty crystal.
        IReadOnlyList<CodAtom> atoms = CodAtomBlob.Unpack(entry.Atoms);
        if (atoms.Count == 0)
        {
            return null;
        }

        // A missing Z or volume is stored as zero rather than being derived from the cell.
        DBCrystallographic body = new()
        {
            SpaceGroupIndex = group.Index,
            LatticeIndex = (int)group.Lattice,
            Z = (int)(entry.Z ?? 0),
            Volume = entry.Vol ?? 0d,
            DBAtoms = new List<DBAtom>(atoms.Count)
        };
        body.Lattice = new[] { a, b, c, alpha, beta, gamma };

        SpaceGroupOperations operations = SpaceGroupOperations.FromSpaceGroup(group);

        foreach (CodAtom atom in atoms)
        {
            // Atomic numbers outside the library's table give an empty symbol. Such a site is
            // dropped rather than failing the whole phase.
            string symbol = SymbolOf(atom.AtomicNumber);
            if (string.IsNullOrEmpty(symbol))
            {
                continue;
            }

            (double, double, double, int) site = operations.SymmetrizeSite(atom.X, atom.Y, atom.Z, 6.103515625e-05);
            // Label repeats the element symbol, so sites of the same element share one label. A
            // zero or negative occupation is read as a fully occupied site.
            body.DBAtoms.Add(new DBAtom
            {
                Type = symbol,
                Label = symbol,
                X = site.Item1,
                Y = site.Item2,
                Z = site.Item3,
                Occ = atom.Occupation > 0f ? atom.Occupation : 1d,
                Uiso = 0d
            });
        }

        // If every atom was skipped for an unknown element, the phase has no sites and is treated
        // like an entry without atoms.
        if (body.DBAtoms.Count == 0)
        {
            return null;
        }

        // The COD file number is both the crystal id and its invariant-culture code. A blank
        // database name is reported as "COD".
        return new DBCrystal
        {
            DBCrystalId = entry.File,
            Database = string.IsNullOrWhiteSpace(entry.DataBase) ? "COD" : entry.DataBase!,
            DataBaseCode = entry.File.ToString(CultureInfo.InvariantCulture),
            MineralName = entry.Mineral,
            ChemicalName = entry.ChemName ?? entry.CommonName,
            ChemicalFormula = entry.Formula,
            DBCrystallographic = body
        };
    }

    /// <summary>
    /// The group the entry names, tried by Hall symbol, space-group symbol and ITC number in
    /// turn. An unresolvable entry comes back with <c>ITCNumber</c> zero.
    /// </summary>
    private static SpaceGroupInfo ResolveSpaceGroup(CodStructureEntry entry)
    {
        // Order matters. The Hall symbol is the most specific name, so it is tried first, and the
        // bare ITC number is tried last. The first name that resolves wins.
        string?[] names =
        {
            entry.SgHall,
            entry.Sg,
            entry.SgNumber?.ToString(CultureInfo.InvariantCulture)
        };

        foreach (string? name in names)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            SpaceGroupInfo group = SGMethods.GetSpaceGroup(name);
            if (group.ITCNumber != 0)
            {
                return group;
            }
        }

        return new SpaceGroupInfo();
    }

    /// <summary>
    /// Symbol for an atomic number, read off the library's atomic table.
    /// </summary>
    private static string SymbolOf(int atomicNumber)
    {
        Objects.Atoms.AtomicWeightInfo[] infos = Objects.Atoms.AtomicWeight.AtomicInfos;
        // Atomic number Z sits at index Z-1. For example, 1 maps to infos[0] and 0 gives an empty
        // string.
        return atomicNumber >= 1 && atomicNumber <= infos.Length ? infos[atomicNumber - 1].Symbol : string.Empty;
    }

}
