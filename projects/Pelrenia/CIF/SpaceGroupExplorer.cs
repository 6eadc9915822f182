/*
 * Answers questions about one space group of the Symbols.SpaceGroups catalogue, addressed by its
 * array index, and rebuilds the group's operations with SpaceGroupOperations.FromSpaceGroup on
 * every call. Describe and Check derive reflection conditions from the operations themselves
 * (GeneralConditions) and from the orbits of Wyckoff positions at a generic point
 * (SpecialConditions). AssignAtoms gives each atom or shared site its Wyckoff letter, and Check
 * uses those sites to decide absences the operations alone do not explain. ListReflections and
 * Transform go through the injected cell reader: they read cell text, and Transform also writes
 * the new cell and reads it back. Settings searches candidate matrices for the basis change to
 * every other catalogue setting of the same ITC number, and Transform builds on that. The reader
 * is the only instance state; without it the two text-based methods return a diagnostic instead of
 * results.
 */
using System.Globalization;
using Pelrenia.Crystallography;
using Pelrenia.Objects.Atoms;
using Pelrenia.Results;

namespace Pelrenia.CIF;

/// <summary>
/// What a space group is and does, from the catalogue setting alone: its operations with their geometric
/// elements, its Wyckoff positions, the reflection conditions they give, its other settings and the change of
/// setting of a cell. Cell text is read with the given reader (reflection lists and transformations need it).
/// </summary>
public sealed class SpaceGroupExplorer : ISpaceGroupExplorer
{
    /// <summary>
    /// Shared threshold for matrix entries, fractional coordinates, determinants and phase tests.
    /// It is also the relative limit below which ListReflections calls an allowed reflection Weak.
    /// Same and Cancels use their own looser limits.
    /// </summary>
    private const double Tolerance = 1e-6;

    /// <summary>Free parameters of a Wyckoff position, chosen so that no accidental cancellation occurs.</summary>
    private static readonly double[] GenericPoint = [0.1237, 0.2719, 0.3813];

    /// <summary>
    /// Optional. Only ListReflections and Transform read it, and each returns a "No cell reader"
    /// diagnostic when it is null.
    /// </summary>
    private readonly ICellInscriptionReader? reader;

    public SpaceGroupExplorer(ICellInscriptionReader? reader) => this.reader = reader;

    /// <summary>
    /// Builds the full report: the operations with their geometric elements, the centring string,
    /// each Wyckoff position's orbit triplets and special conditions, and the general conditions
    /// with repeated texts dropped. An index outside Symbols.SpaceGroups throws on the array
    /// access.
    /// </summary>
    public SpaceGroupReport Describe(int spaceGroupIndex)
    {
        SpaceGroupInfo info = Symbols.SpaceGroups[spaceGroupIndex];
        SpaceGroupOperations group = SpaceGroupOperations.FromSpaceGroup(info);
        // Each centring vector is written as a triplet with a zero matrix, so only its constant
        // part shows; each is wrapped as (...)+ and they are joined with spaces.
        string centring = string.Join(" ", group.CenteringVectors.Select(v => "(" + Triplet(new double[3, 3], v) + ")+"));
        List<WyckoffPositionReport> positions = [.. info.WyckoffInfos.Select(w =>
            new WyckoffPositionReport(w.Multiplicity, w.Letter, w.Symmetry, Coordinates(w, group), SpecialConditions(w, group)))];
        return new SpaceGroupReport(SpaceGroupIdentification.For(spaceGroupIndex), [.. group.Operations.Select(DescribeOperation)],
            centring, positions, [.. GeneralConditions(group).Select(c => c.Report).DistinctBy(r => r.Text)]);
    }

    /// <summary>
    /// Groups the atoms into sites and uses the first atom's coordinates to find which Wyckoff
    /// position of the group the site occupies. When WyckoffServices finds none, the letter is '?',
    /// the multiplicity is the atom's own and the site symmetry is 1.
    /// </summary>
    public IReadOnlyList<AtomWyckoffSite> AssignAtoms(int spaceGroupIndex, IReadOnlyList<ResultsAtom> atoms)
    {
        WyckoffInfo[] infos = Symbols.SpaceGroups[spaceGroupIndex].WyckoffInfos;
        // The grouping key below is boxed to object so both branches share a type. Site elements
        // with a SiteIndex of zero or more meet under equal boxed indices. Every other atom,
        // including a site element with a negative index, forms a group keyed by itself.
        var wyckoff = new WyckoffServices();
        // The elements of one shared site are one site.
        return [.. atoms.GroupBy(a => a.IsSiteElement && a.SiteIndex >= 0 ? (object)a.SiteIndex : a).Select(site =>
        {
            ResultsAtom first = site.First();
            double x = first.X.Value, y = first.Y.Value, z = first.Z.Value;
            WyckoffInfo w = wyckoff.GetWyckoffInfo(infos, x, y, z);
            // The element list holds the distinct neutral elements of the group's atoms, so a
            // mixed site names each element once.
            return new AtomWyckoffSite(first.DisplayLabel, [.. site.Select(a => AtomMethods.GetNeutralElement(a.Type ?? string.Empty)).Distinct()],
                x, y, z, w?.Letter ?? '?', w?.Multiplicity ?? first.Multiplicity, w?.Symmetry ?? "1");
        })];
    }

    /// <summary>
    /// Classifies one reflection in stages. Any general condition it breaks makes it AbsentGeneral,
    /// with every such condition given as the reason, and 000 is returned Allowed at once.
    /// Otherwise it is AbsentSpecial only when every occupied site's orbit cancels at the generic
    /// point. The first site that contributes, or whose letter the group lacks, makes it Allowed,
    /// and so does an empty or null site list.
    /// </summary>
    public ReflectionCheck Check(int spaceGroupIndex, int h, int k, int l, IReadOnlyList<AtomWyckoffSite> occupied)
    {
        SpaceGroupInfo info = Symbols.SpaceGroups[spaceGroupIndex];
        SpaceGroupOperations group = SpaceGroupOperations.FromSpaceGroup(info);
        int[] hkl = [h, k, l];
        // Example: in a group with a 2₁ screw along b, 030 is left in place by the screw's
        // rotation and gets the phase 3 × 1/2, which is not whole, so the k = 2n condition is
        // reported.
        List<ReflectionConditionReport> general = [.. GeneralConditions(group).Where(c => Violates(c.Operation, hkl)).Select(c => c.Report).DistinctBy(r => r.Text)];
        if (general.Count > 0 || (h == 0 && k == 0 && l == 0))
            return new ReflectionCheck(h, k, l, general.Count > 0 ? ReflectionStatus.AbsentGeneral : ReflectionStatus.Allowed, general, []);

        // Absent by the special conditions: every occupied site, at any value of its free parameters, gives no
        // contribution.
        List<SiteConditionViolation> special = [];
        foreach (AtomWyckoffSite site in occupied ?? [])
        {
            WyckoffInfo w = info.WyckoffInfos.FirstOrDefault(p => p.Letter == site.Letter);
            // One site that still scatters makes the reflection observable, so the loop returns at
            // the first such site instead of collecting the rest.
            if (w is null || !Cancels(group, WyckoffServices.Apply(w, GenericPoint), hkl)) return Allowed();
            // The reason is the first listed special condition of that position that the
            // reflection breaks. When the cancellation comes from no listed condition, a generic
            // hkl report naming the position (multiplicity and letter, such as 4c) is used.
            ReflectionConditionReport condition = SpecialConditions(w, group).FirstOrDefault(c => Violates(c, hkl))
                ?? new ReflectionConditionReport("hkl", "contributions of the orbit cancel", [$"{w.Multiplicity}{w.Letter}"]);
            special.Add(new SiteConditionViolation(site.Label, site.Letter, condition));
        }
        return special.Count > 0 ? new ReflectionCheck(h, k, l, ReflectionStatus.AbsentSpecial, [], special) : Allowed();

        ReflectionCheck Allowed() => new(h, k, l, ReflectionStatus.Allowed, [], []);
    }

    /// <summary>
    /// Reads the cell, asking the reader for reflections down to the effective dMin at the range's
    /// wavelength, assigns the atoms to Wyckoff sites once, and checks every reflection against
    /// those sites. A failed read returns the reader's diagnostics, or a generic one when it gave
    /// none, with no rows.
    /// </summary>
    public ReflectionTable ListReflections(string cellText, ReflectionRange range)
    {
        // EffectiveDMin is taken once and used for the reader, the filter and the returned table
        // alike.
        double dMin = range.EffectiveDMin;
        if (reader is null)
            return new ReflectionTable([new CellDiagnostic(0, 0, "No cell reader is available.")], -1, dMin, range.Lambda, []);
        CellInscriptionResult read = reader.Read(cellText, new CellInscriptionOptions { Lambda = range.Lambda, ReflectionDMin = dMin });
        if (!read.Success)
            return new ReflectionTable(read.Diagnostics.Count > 0 ? read.Diagnostics : [new CellDiagnostic(0, 0, "The cell could not be read.")], read.SpaceGroupIndex, dMin, range.Lambda, []);
        IReadOnlyList<AtomWyckoffSite> sites = AssignAtoms(read.SpaceGroupIndex, read.Cell.Atoms ?? []);
        // The strongest F2 sets the scale for Weak; with no reflections it is 0 and the loop has
        // nothing to do.
        double strongest = read.Reflections.Count > 0 ? read.Reflections.Max(r => r.F2) : 0;
        List<ReflectionRow> rows = [];
        // Keeps only reflections whose d is not below dMin, even if the reader returned some
        // beyond it.
        foreach (CellReflection r in read.Reflections.Where(r => !(r.D < dMin)))
        {
            // Check decides the absences first; the intensity test after it only turns Allowed
            // into Weak, at F2 no more than 1e-6 of the strongest, for example 0.005 when the
            // strongest is 5000.
            ReflectionCheck check = Check(read.SpaceGroupIndex, r.H, r.K, r.L, sites);
            // Allowed by symmetry, but the atoms cancel: |F|² near zero.
            ReflectionStatus status = check.Status == ReflectionStatus.Allowed && r.F2 <= Tolerance * strongest ? ReflectionStatus.Weak : check.Status;
            // Bragg's law in degrees, 2θ = 2·asin(λ / 2d): with λ = 1.5406 and d = 2,
            // asin(0.38515) ≈ 22.65°, so 2θ ≈ 45.3°.
            double twoTheta = 2 * System.Math.Asin(range.Lambda / (2 * r.D)) * 180 / System.Math.PI;
            // Reason is read from a copy of the check whose Status is the adjusted one.
            rows.Add(new ReflectionRow(r.H, r.K, r.L, r.D, twoTheta, r.Multiplicity, r.F2, status, (check with { Status = status }).Reason));
        }
        return new ReflectionTable([], read.SpaceGroupIndex, dMin, range.Lambda, rows);
    }

    /// <summary>
    /// Lists every catalogue entry with the same ITC number as a table setting. The current entry
    /// gets the identity and a zero origin; the others get the (P, origin) that FindTransformation
    /// finds, or nulls when its search fails. The primitive cell of a centred lattice is added
    /// last.
    /// </summary>
    public IReadOnlyList<SettingOption> Settings(int spaceGroupIndex)
    {
        SpaceGroupInfo current = Symbols.SpaceGroups[spaceGroupIndex];
        SpaceGroupOperations from = SpaceGroupOperations.FromSpaceGroup(current);
        List<SettingOption> options = [];
        foreach (SpaceGroupInfo setting in Symbols.SpaceGroups.Where(g => g.ITCNumber == current.ITCNumber))
        {
            (double[,] p, double[] origin) = setting.Index == spaceGroupIndex
                ? (SettingTransformation.Identity, new double[3])
                : FindTransformation(from, SpaceGroupOperations.FromSpaceGroup(setting));
            // The setting code is Qualifier followed by Extension, or Extension alone. The label
            // is the bare number when the code is empty and number:code otherwise, such as 14:QE
            // for qualifier Q and extension E.
            string code = string.IsNullOrEmpty(setting.Qualifier) ? setting.Extension : setting.Qualifier + (string.IsNullOrEmpty(setting.Extension) ? "" : setting.Extension);
            options.Add(new SettingOption(SettingOptionKind.TableSetting, setting.Index, setting.HermannMauguin,
                string.IsNullOrEmpty(code) ? $"{setting.ITCNumber}" : $"{setting.ITCNumber}:{code}",
                SpaceGroupIdentification.For(setting.Index).SettingDescription, setting.Index == spaceGroupIndex, p, origin));
        }
        // The lattice letter is the first character of the Hall symbol after its optional leading
        // minus, which marks a centrosymmetric group. P, and any letter without a primitive basis,
        // adds no option.
        char centring = current.Hall.TrimStart('-')[0];
        if (PrimitiveBasis(centring) is double[,] primitive)
            options.Add(new SettingOption(SettingOptionKind.PrimitiveCell, -1, current.HermannMauguin, $"{current.ITCNumber}",
                $"primitive cell of the {centring}-centred lattice", false, primitive, new double[3]));
        return options;
    }

    /// <summary>
    /// Reads the cell, picks the basis change, rewrites the lattice and atoms in the new setting,
    /// and writes the result as cell text that the reader parses again. The target is a catalogue
    /// setting by index, the primitive cell, or else an explicit P and origin.
    /// </summary>
    public SettingTransformResult Transform(string cellText, SettingTarget target)
    {
        double[,] none = SettingTransformation.Identity;
        if (reader is null) return Failed("No cell reader is available.", -1);
        CellInscriptionResult read = reader.Read(cellText);
        if (!read.Success) return new SettingTransformResult(read.Diagnostics, read.SpaceGroupIndex, -1, none, new double[3], false, [], string.Empty, read);
        int source = read.SpaceGroupIndex;
        SettingOption? option = target.TargetIndex is int index
            ? Settings(source).FirstOrDefault(o => o.Kind == SettingOptionKind.TableSetting && o.Index == index)
            : target.Primitive ? Settings(source).FirstOrDefault(o => o.Kind == SettingOptionKind.PrimitiveCell) : null;
        // An option whose search found no P falls back to the target's own P. The origin likewise
        // falls back to the target's, then to zero.
        double[,]? p = option?.P ?? target.P;
        double[]? origin = option?.Origin ?? target.Origin ?? new double[3];
        // A missing or singular P (|det| below the tolerance) ends the call. On a lattice with no
        // primitive basis no option is found, so a primitive request stops here unless the target
        // supplies its own P.
        if (p is null || System.Math.Abs(SettingTransformation.Determinant(p)) < Tolerance)
            return Failed(target.Primitive ? "The lattice is already primitive." : "No transformation leads to that setting.", source);

        ResultsCell cell = read.Cell;
        double[] lattice = [cell.A.Value, cell.B.Value, cell.C.Value, cell.Alpha.Value, cell.Beta.Value, cell.Gamma.Value];
        // The new a, b, c, α, β, γ come from the old metric tensor transformed by P, so they
        // depend only on P and the old cell, not on the atoms.
        double[] parameters = Parameters(SettingTransformation.TransformMetric(Metric(lattice), p));
        // A setting of the catalogue keeps the asymmetric unit; any other basis writes every atom of the new cell in P1.
        bool expand = option is not { Kind: SettingOptionKind.TableSetting };
        // In P1 the index is that of the first catalogue entry with ITC number 1. A table setting
        // keeps its own index and its asymmetric unit.
        int targetIndex = expand ? Array.FindIndex(Symbols.SpaceGroups, g => g.ITCNumber == 1) : option!.Index;
        // A P with |det| above 1 makes a larger cell whose content needs images from neighbouring
        // old cells. In that case each position is tried shifted by -2 to 2 cells along every
        // axis; otherwise only the unshifted position is used.
        int reach = System.Math.Abs(SettingTransformation.Determinant(p)) > 1 + Tolerance ? 2 : 0;
        var atoms = new List<DBAtom>();
        foreach (ResultsAtom atom in cell.Atoms ?? [])
        {
            // Expanding starts from every symmetry-equivalent position the reader gave
            // (AllPositions, empty when null). A table setting moves only the listed coordinate.
            IEnumerable<double[]> positions = expand ? atom.AllPositions ?? [] : [[atom.X.Value, atom.Y.Value, atom.Z.Value]];
            var written = new List<double[]>();
            foreach (double[] x in positions)
                for (int n = 0; n < (2 * reach + 1) * (2 * reach + 1) * (2 * reach + 1); n++)
                {
                    int w = 2 * reach + 1;
                    // n is read as three base-w digits, each less reach: with reach 2 (w = 5), n =
                    // 37 gives the digits 2, 2, 1 and the shift (0, 0, -1).
                    double[] moved = [x[0] + n % w - reach, x[1] + n / w % w - reach, x[2] + n / (w * w) - reach];
                    // Each shifted point is carried into the new basis and reduced into the new
                    // cell, so points that land on the same site modulo whole cells meet.
                    double[] t = SettingTransformation.TransformCoordinates(p, origin, moved).Select(SymmetryOperation.Reduce).ToArray();
                    // Duplicates are found with Same, that is, modulo whole translations within
                    // 1e-4.
                    if (!written.Any(q => Same(q, t))) written.Add(t);
                    // A table setting writes one image per atom, so the shift loop stops after its
                    // first pass.
                    if (!expand) break;
                }
            // An atom with one image keeps its label. Several images are numbered in the order
            // found, as A_1, A_2 and so on, and occupancy and Uiso are copied to each.
            written.Select((t, i) => new DBAtom
            {
                Label = written.Count == 1 ? atom.Label : $"{atom.Label}_{i + 1}",
                Type = atom.Type,
                X = t[0], Y = t[1], Z = t[2],
                Occ = atom.Occupation.Value,
                Uiso = atom.Uiso.Value
            }).ToList().ForEach(atoms.Add);
        }
        var crystal = new DBCrystallographic { SpaceGroupIndex = targetIndex, Lattice = parameters, Z = 0, DBAtoms = atoms };
        // The writer receives a "Transformed:" line that gives P and the origin in text form.
        string text = CifMethods.WriteCellSin(crystal, null, null, "Transformed: " + SettingTransformation.Text(p, origin), false, null, true);
        // Reading the written text back gives the caller the cell as the reader sees it, and its
        // diagnostics become the result's.
        CellInscriptionResult readBack = reader.Read(text);
        return new SettingTransformResult(readBack.Diagnostics, source, targetIndex, p, origin, expand, parameters, text, readBack);

        SettingTransformResult Failed(string message, int from) =>
            new([new CellDiagnostic(0, 0, message)], from, -1, none, new double[3], false, [], string.Empty, null);
    }

    /// <summary>A symmetry operation with the geometric element it acts on, written as International Tables does.</summary>
    private static SymmetryOperationDescription DescribeOperation(SymmetryOperation op)
    {
        int[,] w = op.GetRotation();
        double[] t = [op.T(0), op.T(1), op.T(2)];
        int order = 1;
        // The order n is the smallest power of W that equals the identity. Crystallographic
        // rotations give 1, 2, 3, 4 or 6, which ends the loop.
        for (int[,] power = w; !IsIdentity(power); power = Multiply(power, w)) order++;
        // The intrinsic (screw or glide) part: the mean of the translations the powers of the operation add.
        double[] intrinsic = new double[3];
        int[,] wj = Identity();
        // Intrinsic part w_g = (1/n)·Σ W^j t over j < n. A 2₁ along b, with W = diag(-1, 1, -1)
        // and t = (0, 1/2, 0), gives ((0,1/2,0) + (0,1/2,0))/2 = (0, 1/2, 0), a screw. A 2-fold
        // with t = (1/2, 0, 0) gives (1/2,0,0) + (-1/2,0,0) = 0, a plain axis away from the
        // origin.
        for (int j = 0; j < order; j++, wj = Multiply(wj, w))
            for (int i = 0; i < 3; i++)
                intrinsic[i] += (wj[i, 0] * t[0] + wj[i, 1] * t[1] + wj[i, 2] * t[2]) / order;
        bool proper = op.Determinant == 1;
        // The rotation type follows from det W and its trace, as tabulated for crystallographic
        // operations. det -1 with trace 1 falls to the default: a mirror or glide plane.
        string type = (op.Determinant, op.Trace) switch
        {
            (1, 3) => "1", (1, 2) => "6", (1, 1) => "4", (1, 0) => "3", (1, -1) => "2",
            (-1, -3) => "-1", (-1, -2) => "-6", (-1, -1) => "-4", (-1, 0) => "-3", _ => "m"
        };
        bool glide = intrinsic.Any(v => System.Math.Abs(v) > Tolerance);
        // The points the operation keeps in place once its intrinsic part is taken off: (I - W) x = t - intrinsic.
        var system = new double[3, 4];
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++) system[i, j] = (i == j ? 1 : 0) - w[i, j];
            system[i, 3] = t[i] - intrinsic[i];
        }
        // Solve writes the fixed points as a parametric triplet such as x,0,1/4 for an axis, and
        // yields "none" when the system has no solution.
        string location = type == "1" ? string.Empty : Solve(system, "xyz");
        // A pure translation among the operations is a centring translation, shown as t(...) with
        // its unreduced intrinsic part; a zero translation is the identity.
        if (type == "1")
            return glide
                ? new SymmetryOperationDescription(op, $"t({Triplet(new double[3, 3], intrinsic, false)})", "centring translation")
                : new SymmetryOperationDescription(op, "1", "identity");
        if (type == "m")
        {
            string letter = GlideLetter(intrinsic);
            return new SymmetryOperationDescription(op, (glide ? $"{letter}({Triplet(new double[3, 3], intrinsic, false)})" : "m") + " " + location,
                glide ? $"{letter}-glide plane" : "mirror plane");
        }
        // Improper types drop the minus sign in the name, so -4 becomes a 4-fold rotoinversion
        // axis, while -1 is named the inversion centre.
        string name = type == "-1" ? "inversion centre"
            : proper ? $"{type}-fold {(glide ? "screw" : "rotation")} axis" : $"{type[1..]}-fold rotoinversion axis";
        return new SymmetryOperationDescription(op, type + (glide ? $"({Triplet(new double[3, 3], intrinsic, false)})" : string.Empty) + " " + location, name);
    }

    /// <summary>
    /// Names a glide from its intrinsic part. A single nonzero component of ±1/2 gives a, b or c by
    /// axis, so (0, 0, 1/2) gives c. Two or more nonzero components that are all ±1/4 or ±3/4 give
    /// d, all ±1/2 give n, and anything else gives g.
    /// </summary>
    private static string GlideLetter(double[] g)
    {
        bool[] half = [.. g.Select(v => System.Math.Abs(System.Math.Abs(v) - 0.5) < Tolerance)];
        bool[] quarter = [.. g.Select(v => System.Math.Abs(System.Math.Abs(v) - 0.25) < Tolerance || System.Math.Abs(System.Math.Abs(v) - 0.75) < Tolerance)];
        int nonzero = g.Count(v => System.Math.Abs(v) > Tolerance);
        if (nonzero == 1 && half.Any(b => b)) return "abc"[Array.IndexOf(half, true)].ToString();
        if (nonzero >= 2 && quarter.Count(b => b) == nonzero) return "d";
        if (nonzero >= 2 && half.Count(b => b) == nonzero) return "n";
        return "g";
    }

    /// <summary>The coordinate triplets of the orbit of a position under the operations of the first centring set.</summary>
    private static IReadOnlyList<string> Coordinates(WyckoffInfo w, SpaceGroupOperations group)
    {
        // The operations are taken as blocks of equal length, one per centring vector, and only
        // the first block is used. Max keeps the division defined for a group that lists no
        // centring vector.
        int firstSet = group.Operations.Count / System.Math.Max(1, group.CenteringVectors.Count);
        var triplets = new List<string>();
        var taken = new List<(string Matrix, double[] Offset)>();
        foreach (SymmetryOperation op in group.Operations.Take(firstSet))
        {
            var m = new double[3, 3];
            var o = new double[3];
            // Applying the operation to the representative Matrix·x + Offset gives R·Matrix·x +
            // (R·Offset + T): the new triplet's matrix m and offset o.
            for (int i = 0; i < 3; i++)
            {
                o[i] = op.T(i);
                for (int j = 0; j < 3; j++)
                {
                    o[i] += op.R(i, j) * w.Offset[j];
                    for (int k = 0; k < 3; k++) m[i, k] += op.R(i, j) * w.Matrix[j, k];
                }
            }
            // One point of the orbit per centring set: an image that a centring translation carries onto one listed is the same.
            string key = string.Join(",", m.Cast<double>().Select(v => System.Math.Round(v, 6)));
            // Matrices are compared as text rounded to six places, and offsets with Same, so
            // offsets match modulo whole cells.
            if (taken.Any(t => t.Matrix == key && group.CenteringVectors.Any(c => Same(t.Offset, [o[0] + c[0], o[1] + c[1], o[2] + c[2]])))) continue;
            taken.Add((key, o));
            triplets.Add(Triplet(m, o));
        }
        return triplets;
    }

    /// <summary>
    /// The conditions of one operation: on the reflections it leaves in place (h·W = h), h·w must be a whole number.
    /// Operations whose translation adds nothing on those reflections give none.
    /// </summary>
    private static List<(SymmetryOperation Operation, ReflectionConditionReport Report)> GeneralConditions(SpaceGroupOperations group)
    {
        var conditions = new List<(SymmetryOperation, ReflectionConditionReport)>();
        // Each operation is kept with its own report, even when several share one text, so Check
        // can test every operation with Violates. Describe and Check drop repeated texts
        // afterwards.
        foreach (SymmetryOperation op in group.Operations)
            if (Condition(op.GetRotation(), [op.T(0), op.T(1), op.T(2)]) is (string zone, string condition))
                conditions.Add((op, new ReflectionConditionReport(zone, condition, [DescribeOperation(op).GeometricDescription])));
        // Reports of one zone and condition merge, with every operation that gives them as origins.
        return [.. conditions.GroupBy(c => c.Item2.Text).SelectMany(g => g.Select(c => (c.Item1,
            new ReflectionConditionReport(c.Item2.ReflectionClass, c.Item2.Condition, [.. g.SelectMany(x => x.Item2.Origins).Distinct()]))))];
    }

    /// <summary>
    /// The extra conditions of a special position: the translations (other than the lattice's) that carry its orbit,
    /// at general values of its free parameters, onto itself.
    /// </summary>
    private static IReadOnlyList<ReflectionConditionReport> SpecialConditions(WyckoffInfo w, SpaceGroupOperations group)
    {
        List<double[]> orbit = Orbit(group, WyckoffServices.Apply(w, GenericPoint));
        var conditions = new List<ReflectionConditionReport>();
        foreach (double[] image in orbit)
        {
            // The candidate translations are the differences between each image and the first,
            // reduced into [0, 1).
            double[] shift = [.. Enumerable.Range(0, 3).Select(i => SymmetryOperation.Reduce(image[i] - orbit[0][i]))];
            // Zero shifts and lattice centring vectors add nothing beyond the general conditions,
            // so they are skipped.
            if (shift.All(v => v < Tolerance) || group.CenteringVectors.Any(c => Same(c, shift))) continue;
            // A shift counts only if it maps every point of the orbit onto another point of the
            // orbit.
            if (!orbit.All(p => orbit.Any(q => Same(q, [.. Enumerable.Range(0, 3).Select(i => SymmetryOperation.Reduce(p[i] + shift[i]))])))) continue;
            // The identity rotation leaves every reflection in place, so the zone here is always
            // hkl. A shift of (1/2, 1/2, 0), for example, yields h+k = 2n, kept once per condition
            // text.
            if (Condition(Identity(), shift) is (string zone, string condition) && !conditions.Any(c => c.Condition == condition))
                conditions.Add(new ReflectionConditionReport(zone, condition, [$"{w.Multiplicity}{w.Letter}"]));
        }
        return conditions;
    }

    /// <summary>The zone of reflections h with h·W = h, and the condition h·w ∈ ℤ written on it; null when it always holds.</summary>
    private static (string Zone, string Condition)? Condition(int[,] w, double[] t)
    {
        // (Wᵀ - I) h = 0, solved from the last index back so the zone keeps the first letters free (hhl, 0kl).
        var system = new double[3, 4];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++) system[i, j] = w[j, i] - (i == j ? 1 : 0);
        // The free indices become the columns of h. For a 2₁ along b, Wᵀ - I = diag(-2, 0, -2)
        // leaves only k free, so h = (0, k, 0).
        double[,] h = Parametrize(system, out _);
        // coefficients[f] is the factor of free index f in h·t; for that 2₁, t = (0, 1/2, 0) gives
        // (0, 1/2, 0).
        double[] coefficients = [.. Enumerable.Range(0, 3).Select(f => h[0, f] * t[0] + h[1, f] * t[1] + h[2, f] * t[2])];
        int denominator = 1;
        while (denominator <= 24 && coefficients.Any(c => System.Math.Abs(c * denominator - System.Math.Round(c * denominator)) > Tolerance)) denominator++;
        // Numerators are taken modulo the denominator and made non-negative, so -1/2 counts as
        // 1/2; in the example a = (0, 1, 0).
        int[] a = [.. coefficients.Select(c => (int)((System.Math.Round(c * denominator) % denominator + denominator) % denominator))];
        // No condition when the phase is always whole, when no denominator up to 24 fits, or when
        // every numerator vanishes modulo it.
        if (denominator == 1 || denominator > 24 || a.All(v => v == 0)) return null;
        // Dividing by the common divisor of the numerators and the denominator lowers the modulus,
        // so 2h+2k = 4n becomes h+k = 2n.
        int common = a.Aggregate(denominator, Gcd);
        denominator /= common;
        if (denominator == 1) return null;
        // One condition has many forms (3h+k = 4n is h+3k = 4n): the first coefficient is brought to its divisor with the denominator.
        int lead = a.First(v => v != 0) / common;
        int unit = Enumerable.Range(1, denominator).First(u => Gcd(u, denominator) == 1 && lead * u % denominator == Gcd(lead, denominator));
        a = [.. a.Select(v => v / common * unit % denominator)];
        // The zone is written row by row from h, so the 2₁ example gives the zone 0k0 and the
        // condition k = 2n.
        string zone = string.Concat(Enumerable.Range(0, 3).Select(i => Combination([h[i, 0], h[i, 1], h[i, 2]], 0, "hkl")));
        string sum = Combination([.. a.Select(v => (double)v)], 0, "hkl");
        return (zone, $"{sum} = {denominator}n");
    }

    /// <summary>
    /// Returns false for any reflection the rotation moves, testing h·W = h with h as a row vector.
    /// A reflection left in place is extinct when its phase h·t is not whole.
    /// </summary>
    private static bool Violates(SymmetryOperation op, int[] h)
    {
        for (int j = 0; j < 3; j++)
            if (h[0] * op.R(0, j) + h[1] * op.R(1, j) + h[2] * op.R(2, j) != h[j]) return false;
        double phase = h[0] * op.T(0) + h[1] * op.T(1) + h[2] * op.T(2);
        return System.Math.Abs(phase - System.Math.Round(phase)) > Tolerance;
    }

    /// <summary>Whether a reflection breaks a condition "zone: sum = m n", for reflections of its zone.</summary>
    private static bool Violates(ReflectionConditionReport condition, int[] h)
    {
        // Parses the "<sum> = <m>n" text that Condition builds; any other shape reports no
        // violation. The zone is not read, which suits the special conditions Check passes here,
        // since their zone is always hkl.
        string[] parts = condition.Condition.Split(" = ");
        if (parts.Length != 2 || !int.TryParse(parts[1].TrimEnd('n'), out int m)) return false;
        double value = 0;
        // Each term is an optional sign, an optional integer coefficient and one index letter.
        // With h+k = 2n and (1, 2, 0), the sum is 3, and 3/2 is not whole, so the reflection
        // breaks the condition.
        foreach (System.Text.RegularExpressions.Match term in System.Text.RegularExpressions.Regex.Matches(parts[0].Replace(" ", ""), @"([+-]?)(\d*)([hkl])"))
            value += (term.Groups[1].Value == "-" ? -1 : 1) * (term.Groups[2].Value == "" ? 1 : int.Parse(term.Groups[2].Value)) * h["hkl".IndexOf(term.Groups[3].Value)];
        return System.Math.Abs(value / m - System.Math.Round(value / m)) > Tolerance;
    }

    /// <summary>Whether the orbit of a point adds nothing to the reflection: Σ exp(2πi h·x) = 0.</summary>
    private static bool Cancels(SpaceGroupOperations group, double[] point, int[] h)
    {
        // Sums exp(2πi h·x) over the orbit's distinct points. The sum counts as zero when |Σ|² is
        // below 1e-8·N², that is, when |Σ| is under 1e-4 of the largest possible value N.
        List<double[]> orbit = Orbit(group, point);
        double re = 0, im = 0;
        foreach (double[] x in orbit)
        {
            double phase = 2 * System.Math.PI * (h[0] * x[0] + h[1] * x[1] + h[2] * x[2]);
            re += System.Math.Cos(phase);
            im += System.Math.Sin(phase);
        }
        return re * re + im * im < 1e-8 * orbit.Count * orbit.Count;
    }

    /// <summary>The orbit of a reflection: the distinct (hkl)·R over the rotation parts R of the group's operations.</summary>
    public static List<(int H, int K, int L)> Orbit(SpaceGroupOperations group, int h, int k, int l)
    {
        // Reflections transform as row vectors, h' = h·R, so R is read by columns. Translations do
        // not change the indices, and duplicates are dropped in first-seen order.
        var orbit = new List<(int H, int K, int L)>();
        foreach (SymmetryOperation op in group.Operations)
        {
            (int, int, int) image = (h * op.R(0, 0) + k * op.R(1, 0) + l * op.R(2, 0),
                h * op.R(0, 1) + k * op.R(1, 1) + l * op.R(2, 1), h * op.R(0, 2) + k * op.R(1, 2) + l * op.R(2, 2));
            if (!orbit.Contains(image)) orbit.Add(image);
        }
        return orbit;
    }

    private static List<double[]> Orbit(SpaceGroupOperations group, double[] point)
    {
        // Images are kept as ApplyToPoint returns them, not reduced into [0, 1). Duplicates are
        // recognised by Same, modulo whole translations.
        var orbit = new List<double[]>();
        foreach (SymmetryOperation op in group.Operations)
        {
            (double x, double y, double z) = op.ApplyToPoint(point[0], point[1], point[2]);
            double[] image = [x, y, z];
            if (!orbit.Any(p => Same(p, image))) orbit.Add(image);
        }
        return orbit;
    }

    /// <summary>
    /// The transformation (P, origin) that carries one setting of a group into another: small integer bases first,
    /// then the rhombohedral/hexagonal axes and the tetragonal C/F cells (a-b, a+b, c), with the origin shift that
    /// then matches the operations.
    /// </summary>
    private static (double[,]? P, double[]? Origin) FindTransformation(SpaceGroupOperations from, SpaceGroupOperations to)
    {
        // The target's rotations, keyed as text, form the set that each conjugated rotation must
        // belong to.
        var targetRotations = new HashSet<string>(to.Operations.Select(o => RotationKey(o.GetRotation())));
        // The candidates are every 3×3 matrix with entries -1, 0 or 1 (3⁹ = 19683 of them, decoded
        // by Digit) whose determinant is 1, ordered nearest the identity first so the simplest
        // basis wins. Four fixed bases for the rhombohedral and tetragonal relations follow them.
        IEnumerable<double[,]> candidates = Enumerable.Range(0, 19683)
            .Select(n => new double[,] { { Digit(n, 0), Digit(n, 1), Digit(n, 2) }, { Digit(n, 3), Digit(n, 4), Digit(n, 5) }, { Digit(n, 6), Digit(n, 7), Digit(n, 8) } })
            .Where(p => System.Math.Abs(SettingTransformation.Determinant(p) - 1) < Tolerance)
            .OrderBy(p => Enumerable.Range(0, 9).Count(i => p[i / 3, i % 3] != (i / 3 == i % 3 ? 1 : 0)))
            .Concat([new double[,] { { 1, 0, 1 }, { -1, 1, 1 }, { 0, -1, 1 } }, new double[,] { { 2 / 3.0, -1 / 3.0, -1 / 3.0 }, { 1 / 3.0, 1 / 3.0, -2 / 3.0 }, { 1 / 3.0, 1 / 3.0, 1 / 3.0 } },
                     new double[,] { { 1, 1, 0 }, { -1, 1, 0 }, { 0, 0, 1 } }, new double[,] { { 0.5, 0.5, 0 }, { -0.5, 0.5, 0 }, { 0, 0, 1 } }]);
        foreach (double[,] p in candidates)
        {
            double[,] q = SettingTransformation.Inverse(p);
            var moved = new List<SymmetryOperation>();
            bool integral = true;
            foreach (SymmetryOperation op in from.Operations)
            {
                // Each rotation, seen in the new basis, is P⁻¹·W·P. It must be integral and one of
                // the target's rotations, or the candidate is dropped.
                double[,] r = SettingTransformation.Multiply(SettingTransformation.Multiply(q, ToDouble(op.GetRotation())), p);
                int[,] rounded = new int[3, 3];
                for (int i = 0; i < 9 && integral; i++)
                {
                    rounded[i / 3, i % 3] = (int)System.Math.Round(r[i / 3, i % 3]);
                    integral = System.Math.Abs(r[i / 3, i % 3] - rounded[i / 3, i % 3]) < Tolerance;
                }
                if (!integral || !targetRotations.Contains(RotationKey(rounded))) { integral = false; break; }
                // The translation becomes P⁻¹·t, and one copy per target centring vector is added
                // so the set can be compared with the target's full operation list.
                double[] t = [.. Enumerable.Range(0, 3).Select(i => q[i, 0] * op.T(0) + q[i, 1] * op.T(1) + q[i, 2] * op.T(2))];
                foreach (double[] c in to.CenteringVectors)
                    moved.Add(new SymmetryOperation(rounded, [.. Enumerable.Range(0, 3).Select(i => SymmetryOperation.Reduce(t[i] + c[i]))]));
            }
            if (!integral) continue;
            // TryFindOriginShift looks for the shift s that makes the moved set match the target's
            // operations. The first candidate that succeeds is returned, and (null, null) when
            // none does.
            if (SpaceGroupOperations.TryFindOriginShift(moved, to.Operations, out double[] s))
                // x' + s in the target frame is P⁻¹(x - p) with p = -P s.
                return (p, [.. Enumerable.Range(0, 3).Select(i => SymmetryOperation.Reduce(-(p[i, 0] * s[0] + p[i, 1] * s[1] + p[i, 2] * s[2])))]);
        }
        return (null, null);

        // Gives the base-3 digit at that place, less 1. n = 5 is 12 in base 3, so it gives 1 at
        // place 0, 0 at place 1 and -1 at every higher place.
        static double Digit(int n, int place) => (n / (int)System.Math.Pow(3, place)) % 3 - 1;
    }

    /// <summary>The basis of the primitive cell of a centred lattice (columns: the new axes in the old ones).</summary>
    private static double[,]? PrimitiveBasis(char centring) => centring switch
    {
        'A' => new double[,] { { 1, 0, 0 }, { 0, 0.5, -0.5 }, { 0, 0.5, 0.5 } },
        'B' => new double[,] { { 0.5, 0, 0.5 }, { 0, 1, 0 }, { -0.5, 0, 0.5 } },
        'C' => new double[,] { { 0.5, 0.5, 0 }, { -0.5, 0.5, 0 }, { 0, 0, 1 } },
        'I' => new double[,] { { -0.5, 0.5, 0.5 }, { 0.5, -0.5, 0.5 }, { 0.5, 0.5, -0.5 } },
        'F' => new double[,] { { 0, 0.5, 0.5 }, { 0.5, 0, 0.5 }, { 0.5, 0.5, 0 } },
        'R' => new double[,] { { 2 / 3.0, -1 / 3.0, -1 / 3.0 }, { 1 / 3.0, 1 / 3.0, -2 / 3.0 }, { 1 / 3.0, 1 / 3.0, 1 / 3.0 } },
        _ => null
    };

    /// <summary>
    /// Metric tensor with G_ij = a_i·a_j·cos(angle between axes i and j), angles in degrees: α lies
    /// between b and c, β between a and c, γ between a and b. A cubic cell with a = 4 gives
    /// diag(16, 16, 16).
    /// </summary>
    private static double[,] Metric(double[] l)
    {
        double ca = System.Math.Cos(l[3] * System.Math.PI / 180), cb = System.Math.Cos(l[4] * System.Math.PI / 180), cg = System.Math.Cos(l[5] * System.Math.PI / 180);
        return new double[,] { { l[0] * l[0], l[0] * l[1] * cg, l[0] * l[2] * cb }, { l[0] * l[1] * cg, l[1] * l[1], l[1] * l[2] * ca }, { l[0] * l[2] * cb, l[1] * l[2] * ca, l[2] * l[2] } };
    }

    /// <summary>
    /// Inverse of Metric. Lengths are the roots of the diagonal, and each cosine is clamped to [-1,
    /// 1] before Acos so rounding cannot give NaN; diag(16, 16, 16) gives back 4, 4, 4, 90, 90, 90.
    /// </summary>
    private static double[] Parameters(double[,] g)
    {
        double a = System.Math.Sqrt(g[0, 0]), b = System.Math.Sqrt(g[1, 1]), c = System.Math.Sqrt(g[2, 2]);
        double Angle(double cos) => System.Math.Acos(System.Math.Clamp(cos, -1, 1)) * 180 / System.Math.PI;
        return [a, b, c, Angle(g[1, 2] / (b * c)), Angle(g[0, 2] / (a * c)), Angle(g[0, 1] / (a * b))];
    }

    /// <summary>
    /// Solves the augmented system from the last unknown back and writes each unknown as a constant plus the free
    /// ones by their letters (<c>x,x,1/4</c>); "none" when it has no solution.
    /// </summary>
    private static string Solve(double[,] system, string letters)
    {
        double[,] x = Parametrize(system, out double[]? constant);
        if (constant is null) return "none";
        // Each coordinate's constant part is reduced into [0, 1) before writing.
        return string.Join(",", Enumerable.Range(0, 3).Select(i => Combination([x[i, 0], x[i, 1], x[i, 2]], SymmetryOperation.Reduce(constant[i]), letters)));
    }

    /// <summary>
    /// Row-reduces [A | b], pivoting from the last column back. Returns, for each unknown, its coefficient on each
    /// free unknown (a free unknown is itself) and, in <paramref name="constant"/>, its constant part; null when inconsistent.
    /// </summary>
    private static double[,] Parametrize(double[,] system, out double[]? constant)
    {
        var m = (double[,])system.Clone();
        var pivotRow = new int[] { -1, -1, -1 };
        int row = 0;
        // Pivots are taken from the last column back so the earliest unknowns stay free. Each
        // pivot is the largest remaining entry of its column.
        for (int column = 2; column >= 0 && row < 3; column--)
        {
            int best = Enumerable.Range(row, 3 - row).OrderByDescending(r => System.Math.Abs(m[r, column])).First();
            // A column with no usable pivot belongs to a free unknown.
            if (System.Math.Abs(m[best, column]) < Tolerance) continue;
            for (int j = 0; j < 4; j++) (m[row, j], m[best, j]) = (m[best, j], m[row, j]);
            double pivot = m[row, column];
            for (int j = 0; j < 4; j++) m[row, j] /= pivot;
            for (int r = 0; r < 3; r++)
                if (r != row && System.Math.Abs(m[r, column]) > 0)
                {
                    double f = m[r, column];
                    for (int j = 0; j < 4; j++) m[r, j] -= f * m[row, j];
                }
            pivotRow[column] = row++;
        }
        constant = null;
        for (int r = row; r < 3; r++)
            if (System.Math.Abs(m[r, 3]) > Tolerance) return new double[3, 3];
        constant = new double[3];
        var x = new double[3, 3];
        for (int i = 0; i < 3; i++)
        {
            if (pivotRow[i] < 0) { x[i, i] = 1; continue; }
            constant[i] = m[pivotRow[i], 3];
            for (int f = 0; f < 3; f++)
                if (pivotRow[f] < 0) x[i, f] = -m[pivotRow[i], f];
        }
        // Each free unknown is scaled to the smallest multiple that keeps every coefficient whole (2x,x,z, not x,1/2x,z).
        for (int f = 0; f < 3; f++)
        {
            // The scale is searched from 1 to 12 and stays 1 when none fits.
            int scale = Enumerable.Range(1, 12).FirstOrDefault(n => Enumerable.Range(0, 3).All(i => System.Math.Abs(x[i, f] * n - System.Math.Round(x[i, f] * n)) < Tolerance), 1);
            for (int i = 0; i < 3; i++) x[i, f] *= scale;
        }
        return x;
    }

    /// <summary>A coordinate triplet, Matrix·(x, y, z) + offset, offsets brought into [0, 1) unless <paramref name="reduce"/> is false.</summary>
    private static string Triplet(double[,] m, double[] offset, bool reduce = true) =>
        string.Join(",", Enumerable.Range(0, 3).Select(i => Combination([m[i, 0], m[i, 1], m[i, 2]], reduce ? SymmetryOperation.Reduce(offset[i]) : offset[i], "xyz")));

    /// <summary>
    /// Writes Σ c_j·letter_j + constant. Terms near zero vanish, a coefficient of ±1 shows no
    /// number, and the constant is written only when nonzero or when nothing else was written.
    /// Coefficients (1, -1, 0) with constant 0.25 give x-y+ followed by 0.25 as
    /// DoubleCloseToStringFraction writes it.
    /// </summary>
    private static string Combination(double[] coefficients, double constant, string letters)
    {
        var text = new System.Text.StringBuilder();
        for (int j = 0; j < 3; j++)
        {
            double c = coefficients[j];
            if (System.Math.Abs(c) < Tolerance) continue;
            string magnitude = System.Math.Abs(System.Math.Abs(c) - 1) < Tolerance ? string.Empty : System.Math.Abs(c).DoubleCloseToStringFraction(false);
            text.Append(c < 0 ? "-" : text.Length > 0 ? "+" : string.Empty).Append(magnitude).Append(letters[j]);
        }
        if (System.Math.Abs(constant) > Tolerance || text.Length == 0)
            text.Append(constant < 0 ? "-" : text.Length > 0 ? "+" : string.Empty).Append(System.Math.Abs(constant).DoubleCloseToStringFraction(false));
        return text.ToString();
    }

    /// <summary>
    /// Tests equality modulo whole translations, within 1e-4 per component: 0.99995 matches 0.0,
    /// and 0.5 matches -0.5.
    /// </summary>
    private static bool Same(double[] a, double[] b) =>
        Enumerable.Range(0, 3).All(i => { double d = a[i] - b[i]; return System.Math.Abs(d - System.Math.Round(d)) < 1e-4; });

    /// <summary>
    /// Euclid's algorithm with a non-negative result. Gcd(0, 0) is 0, which Condition never meets
    /// because it starts from a denominator of at least 2.
    /// </summary>
    private static int Gcd(int a, int b) => b == 0 ? System.Math.Abs(a) : Gcd(b, a % b);

    private static int[,] Identity() => new[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

    private static bool IsIdentity(int[,] w) => RotationKey(w) == RotationKey(Identity());

    private static int[,] Multiply(int[,] a, int[,] b)
    {
        var r = new int[3, 3];
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                for (int k = 0; k < 3; k++) r[i, j] += a[i, k] * b[k, j];
        return r;
    }

    private static double[,] ToDouble(int[,] w)
    {
        var r = new double[3, 3];
        for (int i = 0; i < 9; i++) r[i / 3, i % 3] = w[i / 3, i % 3];
        return r;
    }

    /// <summary>
    /// Row-major text of the nine entries, used to compare and hash integer matrices.
    /// </summary>
    private static string RotationKey(int[,] w) => string.Join(",", w.Cast<int>());
}
