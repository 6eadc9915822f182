using System.Globalization;
using System.Text.RegularExpressions;
using BaseLibrary.Numbers;
using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects.AllCarriers;
using Pelrenia.Objects.Atoms;
using Pelrenia.Results;
using LatticeSystem = Pelrenia.Crystallography.Symbols.Lattice;
using static Pelrenia.Crystallography.Symbols;

namespace Pelrenia.Objects.Crystallography;

/// <summary>
/// The Cell object of a Pelrenia text: <c>Cell "symbol" a [b] [c] [angles]</c> (the free parameters of
/// the lattice system, as <c>CifMethods.WriteCellSinFirstLine</c> writes them), with its atoms and
/// <c>Z</c> as child lines. It places the atoms under the space group and generates the reflections
/// of the carrier's d range, without the systematic absences, with their multiplicity and |F|².
/// </summary>
public class Cell
{
    private readonly Node[] parameters;
    private double[] lattice;
    // The file of bond valence parameters of the pool the cell was read with; null for the built-in table.
    private readonly string bondValenceTablePath;

    public Cell(ObjectFields fields)
    {
        IPools pools = fields.Pools;
        bondValenceTablePath = (pools as Pools)?.BondValenceTablePath;
        var values = fields.Parameters;
        string symbol = values.Count > 0 ? values[0].Value.Trim('"') : string.Empty;
        SpaceGroup = SGMethods.GetSpaceGroup(symbol);
        System = SpaceGroup.ITCNumber != 0 ? SpaceGroup.Lattice
            : Enum.TryParse(symbol, true, out LatticeSystem named) ? named : LatticeSystem.Triclinic;
        // Without a group a lattice name takes P 1 in the lattice's metrics; any other symbol is the pool's error at its line.
        if (SpaceGroup.ITCNumber == 0 && !Enum.TryParse(symbol, true, out LatticeSystem _))
            (pools as IErrorSink)?.ErrorsWrite(fields.Line, 1004, "Cell", $"Unknown space group '{symbol}'.");
        if (SpaceGroup.ITCNumber == 0) SpaceGroup = Symbols.SpaceGroups[0];
        parameters = [.. values.Skip(1).Select(p => Read(pools, p.Value, fields.Line, p.Index))];
        foreach (ObjectFields child in fields.Children.Where(c => c.ObjectClass is not null))
        {
            if (string.Equals(child.ObjectClass, "Z", StringComparison.Ordinal))
            {
                Z = int.Parse(child.Parameters[0].Value, CultureInfo.InvariantCulture);
                continue;
            }
            bool labelled = child.Parameters.Count > 0 && child.Parameters[0].Value.StartsWith('"');
            string label = labelled ? child.Parameters[0].Value.Trim('"') : null;
            Node[] atomValues = [.. child.Parameters.Skip(labelled ? 1 : 0).Select(p => Read(pools, p.Value, child.Line, p.Index))];
            var atom = new AtomBase(child.ObjectClass, label, atomValues, child.Line);
            if (child.Children.FirstOrDefault(c => string.Equals(c.ObjectClass, "Uanis", StringComparison.Ordinal)) is { Parameters.Count: 6 } uanis)
                atom.UanisValues = [.. uanis.Parameters.Select(p => Read(pools, p.Value, uanis.Line, p.Index))];
            if (child.Children.FirstOrDefault(c => string.Equals(c.ObjectClass, "Nox", StringComparison.Ordinal)) is { Parameters.Count: 1 } nox)
                atom.NoxValue = Read(pools, nox.Parameters[0].Value, nox.Line, nox.Parameters[0].Index);
            // A Site holds its elements as child lines, each with its fraction of the site.
            if (string.Equals(child.ObjectClass, "Site", StringComparison.Ordinal))
                foreach (ObjectFields element in child.Children.Where(c => c.ObjectClass is not null && c.Parameters.Count > 0 && AtomMethods.TryCorrectAtomName(c.ObjectClass) is not null))
                    atom.Elements.Add(new SiteElement(element.ObjectClass, Read(pools, element.Parameters[0].Value, element.Line, element.Parameters[0].Index)));
            // A Va line is a void site: placed like an atom, it neither scatters nor weighs.
            (Pelrenia.Basic.Atoms.IsVoidSymbol(child.ObjectClass) ? Voids : Atoms).Add(atom);
        }
    }

    public SpaceGroupInfo SpaceGroup { get; }

    /// <summary>The lattice system the cell parameters follow.</summary>
    public LatticeSystem System { get; }

    public int Z { get; } = 1;

    public List<AtomBase> Atoms { get; } = [];

    /// <summary>The void sites (Va lines) of the cell.</summary>
    public List<AtomBase> Voids { get; } = [];

    /// <summary>The metrics; null before <see cref="PreCalculateNode"/>.</summary>
    public LatticeBase Lattice { get; private set; }

    /// <summary>The generated reflections by their order of decreasing d.</summary>
    public SortedDictionary<int, ReflectionHKL> Reflections { get; } = [];

    /// <summary>a, b, c (Å), alpha, beta, gamma (degrees).</summary>
    public double[] Parameters => lattice;

    /// <summary>Evaluates the cell parameters and atom values and places the atoms.</summary>
    public void PreCalculateNode()
    {
        double P(int i) => i < parameters.Length ? parameters[i].GetValue() : double.NaN;
        double a = P(0);
        lattice = System switch
        {
            LatticeSystem.Cubic => [a, a, a, 90, 90, 90],
            LatticeSystem.Tetragonal => [a, a, P(1), 90, 90, 90],
            LatticeSystem.Hexagonal => [a, a, P(1), 90, 90, 120],
            LatticeSystem.Rhombohedral => [a, a, a, P(1), P(1), P(1)],
            LatticeSystem.Orthorhombic => [a, P(1), P(2), 90, 90, 90],
            LatticeSystem.Monoclinic => SpaceGroup.AxisChoice() switch
            {
                1 => [a, P(1), P(2), 90, 90, P(3)],
                2 => [a, P(1), P(2), P(3), 90, 90],
                _ => [a, P(1), P(2), 90, P(3), 90]
            },
            _ => [a, P(1), P(2), P(3), P(4), P(5)]
        };
        Lattice = LatticeBase.LatticeConstruct(System, lattice, SpaceGroup.Index, SpaceGroup.AxisChoice());
        SpaceGroupOperations operations = SpaceGroupOperations.FromSpaceGroup(SpaceGroup);
        foreach (AtomBase atom in Atoms.Concat(Voids)) atom.Calculate(operations, SpaceGroup);
    }

    /// <summary>Generates the reflections between the carrier's dMin and dMax.</summary>
    public void PreCalcule(CarrierExperimental carrier)
    {
        Reflections.Clear();
        double dMin = carrier.carrierCalc.dMin, dMax = carrier.carrierCalc.dMax;
        if (!(dMin > 0) || Lattice?.GS is null) return;
        SpaceGroupOperations operations = SpaceGroupOperations.FromSpaceGroup(SpaceGroup);
        byte number = SpaceGroup.ITCNumber;
        Laue laue = SGMethods.GetLaue(ref number) ?? Laue.L_1;
        var seen = new HashSet<(int, int, int)>();
        var found = new List<ReflectionHKL>();
        int[] max = [(int)(lattice[0] / dMin), (int)(lattice[1] / dMin), (int)(lattice[2] / dMin)];
        for (int h = -max[0]; h <= max[0]; h++)
            for (int k = -max[1]; k <= max[1]; k++)
                for (int l = -max[2]; l <= max[2]; l++)
                {
                    if ((h, k, l) == (0, 0, 0) || seen.Contains((h, k, l))) continue;
                    double d = D(h, k, l);
                    if (d < dMin || d > dMax) continue;
                    var (equivalents, multiplicity) = Lattice.GetListHKL([h, k, l], laue);
                    // The form is shown by its member of largest indices: 111 rather than -1-1-1.
                    (int H, int K, int L) shown = (h, k, l);
                    foreach (int[] e in equivalents)
                        foreach ((int, int, int) member in new[] { (e[0], e[1], e[2]), (-e[0], -e[1], -e[2]) })
                        {
                            seen.Add(member);
                            if (member.CompareTo(shown) > 0) shown = member;
                        }
                    if (IsAbsent(operations, h, k, l)) continue;
                    found.Add(new ReflectionHKL(shown.H, shown.K, shown.L, d, multiplicity) { F2 = F2(h, k, l, d) });
                }
        int key = 0;
        foreach (ReflectionHKL r in found.OrderByDescending(r => r.D).ThenByDescending(r => r.H).ThenByDescending(r => r.K).ThenByDescending(r => r.L))
            Reflections.Add(key++, r);
    }

    /// <summary>d (Å) of a reflection from the reciprocal metric.</summary>
    public double D(int h, int k, int l)
    {
        var g = Lattice.GS;
        double q = h * h * g[0, 0] + k * k * g[1, 1] + l * l * g[2, 2] + 2 * (h * k * g[0, 1] + h * l * g[0, 2] + k * l * g[1, 2]);
        return 1 / global::System.Math.Sqrt(q);
    }

    /// <summary>
    /// A reflection is systematically absent when an operation maps (hkl) onto itself with a
    /// translation whose phase h·t is not whole.
    /// </summary>
    private static bool IsAbsent(SpaceGroupOperations operations, int h, int k, int l)
    {
        foreach (SymmetryOperation op in operations.Operations)
        {
            if (h * op.R(0, 0) + k * op.R(1, 0) + l * op.R(2, 0) != h
                || h * op.R(0, 1) + k * op.R(1, 1) + l * op.R(2, 1) != k
                || h * op.R(0, 2) + k * op.R(1, 2) + l * op.R(2, 2) != l) continue;
            double phase = h * op.T(0) + k * op.T(1) + l * op.T(2);
            if (global::System.Math.Abs(phase - global::System.Math.Round(phase)) > 1e-6) return true;
        }
        return false;
    }

    /// <summary>|F|² of the cell's atoms (<see cref="CellMethods.CalculeStructureFactorPositionContributions"/>).</summary>
    private double F2(int h, int k, int l, double d)
    {
        (double a, double b) = CellMethods.CalculeStructureFactorPositionContributions([h, k, l], d, Atoms, Lattice.AS, Lattice.BS, Lattice.CS,
            new PositionTerm[CellMethods.CountPositionTerms(Atoms)]);
        return a * a + b * b;
    }

    /// <summary>Volume of the cell, Å³.</summary>
    public double GetVolume() => Lattice?.Volume ?? double.NaN;

    /// <summary>Density, g/cm³, from the atoms' weights, multiplicities and occupancies.</summary>
    public double CalculeDensity()
    {
        double mass = Atoms.Sum(a => a.Multiplicity * a.Occ * (a.IsSite
            ? a.Elements.Sum(e => e.Fraction * (e.Element?.Weigth ?? double.NaN))
            : a.Element?.Weigth ?? double.NaN));
        // 1 g/mol in 1 Å³ is 1.66054 g/cm³.
        return mass * 1.66053906660 / GetVolume();
    }

    /// <summary>
    /// Mass attenuation coefficient μ/ρ (cm²/g) of the cell: the atoms' μ/ρ (<see cref="AtomBase.SetASF"/>,
    /// <see cref="SiteElement.SetASF"/>) weighted by their mass fractions.
    /// </summary>
    public double CalculeMassAttenuation()
    {
        double mass = 0, attenuation = 0;
        foreach (AtomBase atom in Atoms)
            foreach ((double fraction, AtomicWeightInfo element, AtomInfo info) in atom.IsSite
                ? atom.Elements.Select(e => (e.Fraction, e.Element, e.ASF))
                : [(1.0, atom.Element, atom.ASF)])
            {
                double m = atom.Multiplicity * atom.Occ * fraction * (element?.Weigth ?? double.NaN);
                mass += m;
                attenuation += m * (info?.Abs ?? double.NaN);
            }
        return attenuation / mass;
    }

    /// <summary>
    /// Writes the cell, its group and its atoms into the results, the bonds and angles about each atom (neighbours
    /// within 1.2 times the sum of the covalent radii, as the Interpreter finds them) and, with an analyzer, the
    /// bond valence sums and coordination polyhedra of the sites.
    /// </summary>
    public void GetResults(ResultsCell results, CarrierExperimental carrier, CarrierPhase carrierPhase, CoordinationPolyhedraAnalyzer analyzer = null)
    {
        results.A = new NumberESD(lattice[0], 0);
        results.B = new NumberESD(lattice[1], 0);
        results.C = new NumberESD(lattice[2], 0);
        results.Alpha = new NumberESD(lattice[3], 0);
        results.Beta = new NumberESD(lattice[4], 0);
        results.Gamma = new NumberESD(lattice[5], 0);
        results.Volume = new NumberESD(GetVolume(), 0);
        results.Density = new NumberESD(CalculeDensity(), 0);
        results.Lattice = System.ToString();
        results.SGHM = SpaceGroup.HermannMauguin;
        results.SGHall = SpaceGroup.Hall;
        results.SGNum = SpaceGroup.ITCNumber;
        results.Laue = SGMethods.GetLaueSymbol(SpaceGroup.ITCNumber);
        results.SymmetryOperations = [.. SpaceGroupOperations.FromSpaceGroup(SpaceGroup).Operations.Select(o => o.ToXyzString())];
        // A Site gives one row per element, each with its share of the site's occupancy.
        ResultsAtom Row(AtomBase a, string type, double occupancy, int site = -1) => new()
        {
            Label = a.Label,
            Type = type,
            IsSiteElement = site >= 0,
            SiteIndex = site,
            Multiplicity = a.Multiplicity,
            Wyckoff = a.Wyckoff?.Letter ?? '\0',
            Symmetry = a.Wyckoff?.Symmetry,
            X = new NumberESD(a.X, 0),
            Y = new NumberESD(a.Y, 0),
            Z = new NumberESD(a.Z, 0),
            Occupation = new NumberESD(occupancy, 0),
            Uiso = new NumberESD(a.Uiso, 0),
            Uanis = a.Uanis,
            AllPositions = [.. a.Positions],
            PositionRotations = [.. a.PositionOperations.Select(o => Enumerable.Range(0, 9).Select(i => (double)o.R(i / 3, i % 3)).ToArray())]
        };
        results.Atoms = [.. Atoms.SelectMany((a, k) => a.IsSite
            ? a.Elements.Select(e => Row(a, e.Type, a.Occ * e.Fraction, k))
            : [Row(a, a.Type, a.Occ)])];
        results.Voids = Voids.Count > 0 ? [.. Voids.Select(v => Row(v, v.Type, v.Occ))] : null;
        BondValenceTable table = BondValenceTable.FromFile(bondValenceTablePath);
        // The oxidation state of each row from its atom's Nox line, NaN for none (the elements of a Site have none). A type
        // written without a charge bonds as the ion its Nox line makes of it (Al, Nox 3: Al3+), so two ions of one sign are no bond.
        double[] nox = [.. Atoms.SelectMany(a => a.IsSite ? a.Elements.Select(_ => double.NaN) : [a.NoxValue?.GetValue() ?? double.NaN])];
        string Ion(string type, double ox) => !double.IsFinite(ox) || ox == 0 || double.IsFinite(BondValenceTable.Oxidation(type)) ? type
            : type.GetNeutralElement() + (global::System.Math.Abs(ox) == 1 ? "" : global::System.Math.Abs(ox).ToString(CultureInfo.InvariantCulture)) + (ox > 0 ? "+" : "-");
        BondGeometryMethods.Compute(table, [.. results.Atoms.Select((r, k) => new BondSite(r.DisplayLabel, Ion(r.Type, nox[k]),
                (short)(Array.FindIndex(AtomicWeight.AtomicInfos, e => e.Symbol == r.Type.GetNeutralElement()) + 1), r.AllPositions, !string.IsNullOrWhiteSpace(r.Label)))],
            CrystallographyMethods.BuildMetric(lattice), results.BondDistances, results.BondAngles, 1.2);
        // The elements of a Site share its position: no angle between two of them at the same image.
        results.BondAngles.RemoveAll(a => results.Atoms[a.Neighbor1SiteIndex].SiteIndex >= 0 && results.Atoms[a.Neighbor1SiteIndex].SiteIndex == results.Atoms[a.Neighbor2SiteIndex].SiteIndex
            && a.Neighbor1PositionIndex == a.Neighbor2PositionIndex && a.Neighbor1Shift.SequenceEqual(a.Neighbor2Shift));
        // Each neighbour's symmetry code n_pqr, by the Interpreter's rule, from the atom of each row (a Site's elements share the Site's atom).
        AtomBase[] rows = [.. Atoms.SelectMany(a => a.IsSite ? a.Elements.Select(_ => a) : [a])];
        var operations = SpaceGroupOperations.FromSpaceGroup(SpaceGroup).Operations;
        string Code(int central, int site, int position, int[] shift) => BondGeometryMethods.SymmetryCode(operations,
            [rows[central].X, rows[central].Y, rows[central].Z], rows[central].Positions[0], [rows[site].X, rows[site].Y, rows[site].Z], rows[site].Positions[position],
            position, shift, out _, out _);
        foreach (ResultsBondDistance bond in results.BondDistances)
            bond.Symmetry = Code(bond.CentralSiteIndex, bond.NeighborSiteIndex, bond.NeighborPositionIndex, bond.LatticeShift);
        foreach (ResultsBondAngle angle in results.BondAngles)
            (angle.Symmetry1, angle.Symmetry2) = (Code(angle.CentralSiteIndex, angle.Neighbor1SiteIndex, angle.Neighbor1PositionIndex, angle.Neighbor1Shift),
                Code(angle.CentralSiteIndex, angle.Neighbor2SiteIndex, angle.Neighbor2PositionIndex, angle.Neighbor2Shift));
        analyzer?.Analyze(results, table, nox);
    }

    /// <summary>
    /// A parameter as a node. A variable declared where it stands, <c>(name = expression)</c>
    /// (alone or inside the parameter, as in <c>-(x = 0.1)</c>), is registered in the pool for the
    /// parameters after it and read as its name.
    /// </summary>
    private static Node Read(IPools pools, string text, int line, int index)
    {
        if (pools is null) return new Node(double.Parse(text, CultureInfo.InvariantCulture));
        if (pools is Pools pool)
            text = Declaration.Replace(text, m =>
            {
                string name = m.Groups[1].Value;
                if (pool.FindVariable(name) is null)
                {
                    var variable = new Variable(name, ReadOrRecord(pools, m.Groups[2].Value, line, index));
                    variable.SetIndexPool(pool.VariableKeys.Length == 0 ? 0 : global::System.Math.Max(0, pool.VariableKeys[^1] + 1));
                    pool.VariablesTryAdd(variable);
                }
                return name;
            });
        return ReadOrRecord(pools, text, line, index);
    }

    // A slip in a parameter (a stray character, an unknown name) is the pool's error at its line, as
    // ObjectBase records one, and the parameter reads as no number: the reader reports it as a diagnostic.
    private static Node ReadOrRecord(IPools pools, string text, int line, int index)
    {
        try
        {
            return pools.ReadNode(text, line, index);
        }
        catch (FormatException e)
        {
            ((IErrorSink)pools).ErrorsWrite(line, 1200, "Cell", e.Message);
            return new Node(double.NaN);
        }
    }

    private static readonly Regex Declaration = new(@"\(\s*([A-Za-z_]\w*)\s*=\s*([^()=]+)\)");
}
