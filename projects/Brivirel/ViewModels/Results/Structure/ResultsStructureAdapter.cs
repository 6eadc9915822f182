/*
 * Turns one results cell into the input of the crystal structure view: the atoms, the bonds, the
 * coordination polyhedra, the voids, the displacement tensors, on-demand bond candidates and
 * coordination shells, plus text for each picked object. Atom rows become entries (Entries), and
 * the entry positions are merged into rendered atoms (Atoms). Merging fills each entry's AtomOf
 * and OffsetOf, and Bonds, Place, Sources and CoordinationSource all read those two arrays, so
 * Atoms must run before any of them. Void rows go through the same two steps and are appended
 * after the host atoms. Indices below hostCount are therefore host atoms. Describer and
 * CoordinationSource keep the lists built here and read them later, when the view asks.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Math;
using BaseLibrary.Numbers;
using Brivirel.Models.Results;
using Pelrenia.Math;
using Pelrenia.Math.Matrix;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;
using Pelrenia.Results.Text;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
///  Builds the <see cref="CrystalStructure"/> of the crystal structure view from results.
/// </summary>
/// <remarks>
///  Rows of one site are merged into one entry, positions that coincide up to
///  whole lattice translations into one atom, and all rows of one atom into a
///  mixed atom whose label joins the labels of its entries.
/// </remarks>
internal static partial class ResultsStructureAdapter
{
    /// <summary>
    /// Resolves the displacement tensor service from the constant container and creates a default
    /// service when none is registered.
    /// </summary>
    public static ResultsStructureInput? FromCell(ResultsCell cell)
    {
        return FromCell(cell, Locator.ConstantContainer.Resolve<IDisplacementTensorService>() ?? new DisplacementTensorService());
    }

    /// <summary>
    /// Resolves the void analysis service the same way. A null tensor service passed here leaves
    /// the result without displacements.
    /// </summary>
    public static ResultsStructureInput? FromCell(ResultsCell cell, IDisplacementTensorService? tensors)
    {
        return FromCell(cell, tensors, Locator.ConstantContainer.Resolve<IVoidAnalysisService>() ?? new VoidAnalysisService());
    }

    /// <summary>
    /// Returns null when the cell or its atom list is null or empty, or when the lattice parameters
    /// give an invalid cell. The steps below build shared lists in a fixed order, and later steps
    /// read what earlier steps added.
    /// </summary>
    public static ResultsStructureInput? FromCell(ResultsCell cell, IDisplacementTensorService? tensors, IVoidAnalysisService? voids)
    {
        List<ResultsAtom>? rows = cell?.Atoms;
        if (rows is null || rows.Count == 0)
        {
            return null;
        }

        // A missing lattice parameter is passed on as NaN, through Value.
        CrystalCell crystalCell = SuiteSceneCell.ForLattice(Value(cell.A), Value(cell.B), Value(cell.C), Value(cell.Alpha), Value(cell.Beta), Value(cell.Gamma), cell.Lattice);
        if (!crystalCell.IsValid)
        {
            return null;
        }

        Metric metric = new(crystalCell);
        // Entries groups the rows. Atoms then assigns every entry position to an atom and writes
        // AtomOf and OffsetOf onto the entries.
        List<Entry> entries = Entries(rows);
        List<AtomBuild> builds = Atoms(entries);

        // atoms is kept parallel to builds: atoms[i] renders builds[i], and the void atoms
        // appended later keep this pairing.
        List<CrystalAtom> atoms = new(builds.Count);
        foreach (AtomBuild build in builds)
        {
            atoms.Add(ToCrystalAtom(build, cell.SiteValences));
        }

        // Taken before VoidAtoms appends the void builds, so hostCount separates host atoms (below
        // it) from voids (at or above it).
        int hostCount = builds.Count;
        // Appends to both builds and atoms, so it must run after the host atoms are converted.
        VoidSites voidSites = VoidAtoms(cell, voids, entries.Count, builds, atoms);

        // Only host entries are passed, so reported bonds never reach a void.
        List<CrystalBond> bonds = Bonds(cell.BondDistances, entries, atoms, metric);

        CrystalStructure structure = new(crystalCell, atoms, bonds);

        // With no valence statements every polyhedron step sees an empty list, and Polyhedra
        // returns no sites.
        List<ResultsSiteValence> valences = cell.SiteValences ?? [];
        (StructurePolyhedra? polyhedronSites, List<CrystalPolyhedron> polyhedra, List<PolyhedronCenter> centers) = Polyhedra(valences, entries, builds, hostCount, metric, cell.BondDistances ?? []);
        // The void polyhedra are appended after the valence polyhedra. Their source index starts
        // at valences.Count, and DescribePolyhedron relies on this to tell the two kinds apart.
        polyhedronSites = VoidPolyhedra(voidSites, valences.Count, builds, hostCount, metric, polyhedra, polyhedronSites);
        // Runs after the void sites are added, because the default choice looks at the sites after
        // the valence statements.
        polyhedronSites = WithDefaultSelection(polyhedronSites, centers);
        // A bond is only stored with the cell of its central and its neighbour,
        // so the bonds are repeated here for the equivalent atoms the cell shows.
        structure = structure with { Bonds = CrystalBondExpansion.ExtendToEquivalentAtoms(structure, 0.0001), Polyhedra = polyhedra };

        // The service may return null. A null service skips the computation.
        DisplacementTensors? tensorResult = tensors?.Compute(cell);
        // The tensors are looked up by row position through rowIndex, so a result whose atom count
        // differs from the row count cannot be matched and is dropped.
        if (tensorResult is not null && tensorResult.Atoms.Count != rows.Count)
        {
            tensorResult = null;
        }

        // Keyed by reference, so two rows with equal values keep their own indices. TryAdd keeps
        // the first index if one row instance appears twice, and null rows get no index.
        Dictionary<ResultsAtom, int> rowIndex = new(ReferenceEqualityComparer.Instance);
        for (int i = 0; i < rows.Count; i++)
        {
            if (rows[i] is { } row)
            {
                rowIndex.TryAdd(row, i);
            }
        }

        StructureDisplacements? displacements = tensorResult is null ? null : Displacements(builds, tensorResult, rowIndex);

        // The final structure, with expanded bonds and polyhedra, is copied into its own local for
        // the closure below.
        CrystalStructure expanded = structure;
        // The candidate search is deferred until the view first asks for it, and its result is
        // then cached.
        Lazy<IReadOnlyList<CrystalBond>> candidates = new(() => BondCandidates(entries, expanded));

        // bonds.Count is the number of reported bonds before expansion. Describer uses it to tell
        // a reported bond from an equivalent one, and CoordinationSource gets the same shared
        // entries and builds.
        return new ResultsStructureInput(structure, new Describer(structure, builds, cell.BondDistances ?? [], bonds.Count, tensorResult, rowIndex, valences, hostCount, voidSites), displacements, polyhedronSites, () => candidates.Value, new CoordinationSource(entries, builds, hostCount, crystalCell, atoms, cell.BondDistances ?? [], cell.BondAngles ?? []));
    }

    /// <summary>
    ///  Finds bonds the analyzer did not report, over every entry of the view.
    /// </summary>
    /// <param name="entries">Every atom of the view in its cell, in view order.</param>
    /// <param name="structure">The loaded structure with its automatic bonds.</param>
    private static IReadOnlyList<CrystalBond> BondCandidates(List<Entry> entries, CrystalStructure structure)
    {
        // Each entry becomes one site, typed by its first row, carrying all its positions together
        // with the atom and offset maps from Atoms.
        List<BondCandidateSite> sites = new();
        sites.AddRange(entries.Select(e => new BondCandidateSite(e.DisplayLabel, e.Rows[0].Type, e.Positions, e.AtomOf, e.OffsetOf)));
        return BondCandidates(sites, structure);
    }

    /// <summary>Bonds between the sites, within a range scaled by their covalent radii, that are not among the automatic bonds of the structure.</summary>
    public static IReadOnlyList<CrystalBond> BondCandidates(IReadOnlyList<BondCandidateSite> entries, CrystalStructure structure)
    {
        // Public entry point: callers other than FromCell supply their own sites. Their AtomOf and
        // OffsetOf must be parallel to their positions.
        ArgumentNullException.ThrowIfNull(entries);
        ArgumentNullException.ThrowIfNull(structure);

        // Used twice: as the absolute limit on a kept contact distance, and divided by the pair's
        // summed covalent radii as the last argument to the geometry routine. For radii 0.7 and
        // 0.7 that argument is 3.5 / 1.4 = 2.5.
        const double BondRadiusFactor = 3.5;

        CrystalCell cell = structure.Cell;
        // The geometry routine takes the metric as a 3×3 matrix, so the array from the cell
        // parameters is copied into one.
        double[,] metricArray = CrystallographyMethods.MetricArray([cell.A, cell.B, cell.C, cell.Alpha, cell.Beta, cell.Gamma]);
        iMatrix metric = new MatrixArrays(3, 3);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                metric[i, j] = metricArray[i, j];
            }
        }

        List<BondSite> sites = new(entries.Count);
        List<double> radii = new(entries.Count);
        foreach (BondCandidateSite e in entries)
        {
            // An element missing from the atomic table gets number 0.
            short number = AtomicNumber(ElementOf(e.Type));
            sites.Add(new BondSite(e.Label, e.Type ?? string.Empty, number, e.Positions, true));
            radii.Add(AtomicWeight.GetCovalentRadius(number));
        }

        List<CrystalBond> output = new();
        // Holds direction-free keys, so the same bond met from either end or from another pair is
        // output once.
        HashSet<(int, int, LatticeShift)> existing = new();
        List<ResultsBondDistance> distances = new();
        List<ResultsBondAngle> angles = new();
        // One table is used for every pair.
        BondValenceTable valenceTable = BondValenceTable.ForUser();

        // Pairs run with b ≥ a, including a site with itself, so contacts between equivalent
        // positions of one site are searched too.
        for (int a = 0; a < sites.Count; a++)
        {
            for (int b = a; b < sites.Count; b++)
            {
                double radius = radii[a] + radii[b];
                // The negated comparison also rejects a NaN radius. A site whose AtomOf is empty
                // has no atom to attach a bond to.
                if (!(radius > 0) || entries[a].AtomOf.Length == 0 || entries[b].AtomOf.Length == 0)
                {
                    continue;
                }

                // The geometry call sees only one or two sites, so its site indices 0 and 1 are
                // mapped back through rows to entry indices. A self pair passes the site once.
                int[] rows = a == b ? [a] : [a, b];
                // The distances and angles lists are passed to every call.
                BondGeometryMethods.Compute(valenceTable, [.. rows.Select(k => sites[k])], metric, distances, angles, BondRadiusFactor / radius);

                foreach (ResultsBondDistance d in distances)
                {
                    // The unsigned casts reject negative site indices as well as indices past the
                    // pair.
                    if (!(d.Distance <= BondRadiusFactor) ||
                        (uint)d.CentralSiteIndex >= (uint)rows.Length ||
                        (uint)d.NeighborSiteIndex >= (uint)rows.Length)
                    {
                        continue;
                    }

                    // The position indices refer to the rows of the site and of the pair.
                    BondCandidateSite centralEntry = entries[rows[d.CentralSiteIndex]];
                    BondCandidateSite neighborEntry = entries[rows[d.NeighborSiteIndex]];
                    // A negative position index is read as the neighbour's first position.
                    int neighborRow = d.NeighborPositionIndex < 0 ? 0 : d.NeighborPositionIndex;
                    if (!(neighborRow < neighborEntry.AtomOf.Length))
                    {
                        continue;
                    }

                    // A missing or malformed shift counts as zero.
                    int[] s = d.LatticeShift is { Length: 3 } ? d.LatticeShift : [0, 0, 0];
                    // The central end is taken at position 0 of its entry.
                    int first = centralEntry.AtomOf[0];
                    int second = neighborEntry.AtomOf[neighborRow];

                    // The reported shift, corrected for where both positions
                    // merged onto their atoms, is the shift to write down.
                    LatticeShift built = new LatticeShift(s[0], s[1], s[2])
                        + neighborEntry.OffsetOf[neighborRow]
                        - centralEntry.OffsetOf[0];

                    // An atom paired with itself without a shift is no bond.
                    if (first == second && built == LatticeShift.Zero)
                    {
                        continue;
                    }

                    // A key already added means this bond was found before, in either direction.
                    if (existing.Add(Key(first, second, built)))
                    {
                        output.Add(new CrystalBond(first, second, built) { SourceIndex = -1, IsAutomatic = false });
                    }
                }
            }
        }

        // With nothing found, the expansion and the filter are skipped.
        if (output.Count == 0)
        {
            return [];
        }

        // The structure's bonds are keyed the same way, so a candidate equal to an automatic bond
        // in either direction is filtered out after expansion.
        HashSet<(int First, int Second, LatticeShift Shift)> automatic = new(structure.Bonds.Select(b => Key(b.First, b.Second, b.Shift)));
        List<CrystalBond> candidates = [];
        candidates.AddRange(CrystalBondExpansion.ExtendToEquivalentAtoms(structure with { Bonds = output }, 0.0001)
            .Where(b => !automatic.Contains(Key(b.First, b.Second, b.Shift))));
        return candidates;
    }

    /// <summary>
    /// Scans the atomic table for the symbol, ignoring case, and takes its position plus one as the
    /// atomic number. Returns 0 when the symbol is absent.
    /// </summary>
    private static short AtomicNumber(string element)
    {
        AtomicWeightInfo[] infos = AtomicWeight.AtomicInfos;
        for (int i = 0; i < infos.Length; i++)
        {
            if (string.Equals(infos[i].Symbol, element, StringComparison.OrdinalIgnoreCase))
            {
                return (short)(i + 1);
            }
        }

        return 0;
    }

    /// <summary>The fill of a void polyhedron by the kind of the void: orange for octahedral, blue for tetrahedral, green for cubic and reddish purple otherwise.</summary>
    /// <param name="kind">The void kind named in the analysis.</param>
    internal static Rgba VoidPolyhedronColor(string kind) => kind switch
    {
        "octahedral" => new Rgba(230, 159, 0),
        "tetrahedral" => new Rgba(0, 114, 178),
        "cubic" => new Rgba(0, 158, 115),
        _ => new Rgba(204, 121, 167),
    };

    /// <summary>Every void site of the cell, added after the host atoms, with the analysis of each void.</summary>
    private static VoidSites VoidAtoms(ResultsCell cell, IVoidAnalysisService? service, int entryCount, List<AtomBuild> builds, List<CrystalAtom> atoms)
    {
        // Void rows are optional. Without them an empty VoidSites keeps the later void steps from
        // doing anything.
        List<ResultsAtom>? rows = cell.Voids;
        if (rows is null || rows.Count == 0)
        {
            return new VoidSites([], []);
        }

        // The analyses are matched to void rows by index, so they are used only when their count
        // equals the row count. Otherwise every void has a null analysis.
        IReadOnlyList<VoidAnalysis> computed = service?.Analyze(cell) ?? [];
        Dictionary<ResultsAtom, VoidAnalysis> analysisOf = new(ReferenceEqualityComparer.Instance);
        if (computed.Count == rows.Count)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i] is { } row)
                {
                    analysisOf.TryAdd(row, computed[i]);
                }
            }
        }

        // Void rows pass through the same grouping and merging, but with their own build list, so
        // voids merge with each other and never with host atoms.
        List<Entry> cavities = Entries(rows);
        List<AtomBuild> cavityBuilds = Atoms(cavities);
        // Void atoms are appended after the hosts. Every void AtomOf is shifted by the host count
        // to point into the combined list, for example local atom 0 with 12 hosts becomes 12.
        int offset = builds.Count;

        foreach (Entry cavity in cavities)
        {
            for (int i = 0; i < cavity.AtomOf.Length; i++)
            {
                cavity.AtomOf[i] += offset;
            }
        }

        foreach (AtomBuild build in cavityBuilds)
        {
            // Shifted by the number of host entries, so void site indices follow the host ones.
            build.EntryIndex += entryCount;
            builds.Add(build);

            // A merged void takes the analysis of its first entry's first row.
            VoidAnalysis? analysis = analysisOf.GetValueOrDefault(build.Entries[0].Rows[0]);
            double[] position = build.Position;
            // The label joins the labels of the merged entries with '/', and the element is "Va".
            atoms.Add(new CrystalAtom(string.Join('/', build.Entries.Select(e => e.DisplayLabel)), "Va", position[0], position[1], position[2])
            {
                IsVoid = true,
                Radius = analysis is { RadiusVoid: > 0 and var r } && double.IsFinite(r) ? r : null,
                SiteIndex = build.EntryIndex,
                SourceIndex = build.SourceRow,
            });
        }

        // The analyses are kept parallel to the void entries, so void i of Entries has analysis i.
        return new VoidSites(cavities, [.. cavities.Select(e => analysisOf.GetValueOrDefault(e.Rows[0]))]);
    }

    /// <summary>
    /// The earlier sites are copied first. Void site i is then appended with source index
    /// sourceBase + i, which is valences.Count + i.
    /// </summary>
    private static StructurePolyhedra? VoidPolyhedra(VoidSites voids, int sourceBase, List<AtomBuild> builds, int hostCount, Metric metric, List<CrystalPolyhedron> polyhedra, StructurePolyhedra? sites)
    {
        if (voids.Entries.Count == 0)
        {
            return sites;
        }

        List<PolyhedronSite> named = new(sites?.Sites ?? []);
        for (int i = 0; i < voids.Entries.Count; i++)
        {
            Entry entry = voids.Entries[i];
            VoidAnalysis? analysis = voids.Analyses[i];
            // The reason text tells a void without any analysis apart from one whose analysis has
            // no polyhedron.
            if (analysis?.Polyhedron is not { } polyhedron)
            {
                named.Add(new PolyhedronSite(entry.DisplayLabel, [], voids.Analyses[i] is null ? "No coordination polyhedron." : "Fewer than four atoms around the void: no polyhedron.", true));
                continue;
            }

            // Place may add polyhedra for some positions before failing at a later one. first
            // marks where this void's polyhedra begin, so the whole set can be removed.
            int first = polyhedra.Count;
            string? fail = Place(entry, polyhedron, sourceBase + i, builds, hostCount, metric, polyhedra);
            if (fail is not null)
            {
                polyhedra.RemoveRange(first, polyhedra.Count - first);
            }

            // A void polyhedron takes the fill of its void kind.
            Rgba fill = VoidPolyhedronColor(analysis.Kind);
            // Only the polyhedra added for this void are recoloured.
            for (int j = first; j < polyhedra.Count; j++)
            {
                polyhedra[j] = polyhedra[j] with { Color = fill };
            }

            int[] indices = [.. Enumerable.Range(first, polyhedra.Count - first)];
            // The site lists the indices of its own polyhedra. When there are none, the reason is
            // the Place message or a default text.
            named.Add(new PolyhedronSite(entry.DisplayLabel, indices, indices.Length == 0 ? fail ?? "The polyhedron does not match the cell positions." : null, true));
        }

        return new StructurePolyhedra(named);
    }

    /// <summary>
    /// Produces one named site per valence statement that has labels, apart from the skipped mixed
    /// components. chosen and centers stay parallel to the named sites, and the returned polyhedra
    /// are indexed by those sites.
    /// </summary>
    private static (StructurePolyhedra? Sites, List<CrystalPolyhedron> Polyhedra, List<PolyhedronCenter> Centers) Polyhedra(List<ResultsSiteValence> valences, List<Entry> entries, List<AtomBuild> builds, int hostCount, Metric metric, List<ResultsBondDistance> bonds)
    {
        List<CrystalPolyhedron> polyhedra = [];
        List<PolyhedronSite> named = [];
        List<PolyhedronCenter> centers = [];
        List<Entry?> chosen = [];
        HashSet<Entry> used = new(ReferenceEqualityComparer.Instance);
        // Every label that appears in a mixed site, compared ordinally.
        HashSet<string> mixedComponents = new(valences.Where(v => v.IsMixedSite).SelectMany(v => v.Labels), StringComparer.Ordinal);

        for (int v = 0; v < valences.Count; v++)
        {
            ResultsSiteValence valence = valences[v];
            if (valence.Labels.Count == 0)
            {
                continue;
            }

            // A site without a polyhedron whose labels all belong to a mixed
            // site is left to the mixed site.
            if (valence.Polyhedron is null && !valence.IsMixedSite && valence.Labels.All(mixedComponents.Contains))
            {
                continue;
            }

            // A mixed site is named by its labels joined with '+', for example "Fe1+Mg1".
            string label = string.Join('+', valence.Labels);
            // Entries are matched on the statement's first label only, against their aliases.
            List<Entry> matching = entries.FindAll(e => e.Aliases.Contains(valence.Labels[0], StringComparer.Ordinal));

            if (valence.Polyhedron is null)
            {
                // An entry is chosen for naming and for the centre only when exactly one entry
                // carries the label.
                Entry? single = matching.Count == 1 ? matching[0] : null;
                named.Add(new PolyhedronSite(label, [], valence.PolyhedronNote ?? "No coordination polyhedron."));
                chosen.Add(single);
                centers.Add(Center(valence, single, bonds, false));
                continue;
            }

            // Every unused entry under the label is tried; when more than one
            // fits, the site is ambiguous.
            List<(Entry Entry, List<CrystalPolyhedron> Found)> found = [];
            // With no matching entry the default reason is set. Otherwise it stays null until
            // Place reports a failure.
            string? fail = matching.Count == 0 ? "The polyhedron does not match the cell positions." : null;
            // Entries already claimed by earlier statements are skipped, so two statements with
            // the same label take different entries, in statement order.
            foreach (Entry candidate in matching.Where(e => !used.Contains(e)))
            {
                List<CrystalPolyhedron> temp = [];
                // The statement index v becomes the source index of the polyhedra.
                string? message = Place(candidate, valence.Polyhedron, v, builds, hostCount, metric, temp);
                // A placement counts only when it reports no error and produced at least one
                // polyhedron.
                if (message is null && temp.Count > 0)
                {
                    found.Add((candidate, temp));
                }
                else
                {
                    // The first failure message is kept.
                    fail ??= message;
                }
            }

            // When several entries fit, no polyhedron is drawn and no entry is chosen, so the site
            // is named from the statement alone.
            if (found.Count > 1)
            {
                named.Add(new PolyhedronSite(label, [], AmbiguousReason(valence.Labels[0])));
                chosen.Add(null);
                centers.Add(Center(valence, null, bonds, false));
                continue;
            }

            if (found.Count == 0)
            {
                Entry? single = matching.Count == 1 ? matching[0] : null;
                named.Add(new PolyhedronSite(label, [], fail ?? "The polyhedron does not match the cell positions."));
                chosen.Add(single);
                centers.Add(Center(valence, single, bonds, false));
                continue;
            }

            (Entry entry, List<CrystalPolyhedron> place) = found[0];
            // Claims the entry so that later statements with the same label skip it.
            used.Add(entry);
            int first = polyhedra.Count;
            polyhedra.AddRange(place);
            named.Add(new PolyhedronSite(label, [.. Enumerable.Range(first, place.Count)]));
            chosen.Add(entry);
            centers.Add(Center(valence, entry, bonds, true));
        }

        // null when no statement produced a site.
        return (named.Count == 0 ? null : new StructurePolyhedra(Named(named, chosen)), polyhedra, centers);
    }

    /// <summary>The sites under their display names made unique, with the former label kept and the composition shape of <see cref="SiteDisplayName.Shape(string)"/> where the name changed.</summary>
    private static List<PolyhedronSite> Named(List<PolyhedronSite> sites, List<Entry?> chosen)
    {
        // A display name is built for each site from the rows of its chosen entry, or from the
        // label alone when no entry was chosen. A missing or non-finite occupation is passed as
        // NaN.
        string[] names = [.. sites.Select((site, i) =>
        {
            Entry? entry = chosen[i];
            return SiteDisplayName.Of(site.Label, entry?.Rows.Select(r => new SiteDisplayName.Row(r.Label, r.Type, r.Occupation.HasValue && double.IsFinite(r.Occupation.Value) ? r.Occupation.Value : double.NaN)).ToList());
        })];
        // The Wyckoff rank of the chosen entry's first row lets Disambiguate tell apart sites that
        // get the same name.
        string[] ranks = [.. chosen.Select(e => e is { } entry ? SiteDisplayName.Wyckoff(entry.Rows[0].Multiplicity, entry.Rows[0].Wyckoff) : null)];
        string[] unique = SiteDisplayName.Disambiguate(names, ranks);
        // The label before renaming is kept as LegacyLabel. A composition shape is set only when
        // the display name differs from the label.
        return [.. sites.Select((site, i) => site with
        {
            Label = unique[i],
            LegacyLabel = site.Label,
            CompositionShape = names[i] == site.Label ? null : SiteDisplayName.Shape(unique[i]),
        })];
    }

    /// <summary>The central atom of one polyhedron: its element, whether the polyhedron is available, whether it is a cation, and whether it bonds to an anion.</summary>
    private static PolyhedronCenter Center(ResultsSiteValence valence, Entry? entry, List<ResultsBondDistance> bonds, bool available)
    {
        // The dominant element over the rows of the entry; the element of the
        // ion when no entry was matched.
        string atom = entry is null
            ? ElementOf(valence.Ion?.Split(',')[0])
            : entry.Rows.GroupBy(r => ElementOf(r.Type), StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(g => g.Sum(r => r.Occupation is { HasValue: true } occupation && double.IsFinite(occupation.Value) ? Math.Max(occupation.Value, 0) : 1)).First().Key;
        // The centre bonds to an anion when any reported distance has one of the statement's
        // labels as its central label and an anion type as its neighbour.
        bool hasAnionBond = bonds.Any(b => b is not null && valence.Labels.Contains(b.CentralLabel, StringComparer.Ordinal) && PolyhedronDefaultSelection.IsAnion(b.NeighborType));

        // The centre is treated as a cation only when the oxidation number is finite and positive.
        return new PolyhedronCenter(atom, available, double.IsFinite(valence.Nox) && valence.Nox > 0, hasAnionBond);
    }

    /// <summary>The default polyhedron choice applied to the sites with a central atom; the sites after them only tell whether one of them is shown by default.</summary>
    private static StructurePolyhedra? WithDefaultSelection(StructurePolyhedra? sites, List<PolyhedronCenter> centers)
    {
        // Leaves the sites as they are when there is nothing to choose from.
        if (sites is null || centers.Count == 0)
        {
            return sites;
        }

        // The sites after the centres are the void sites. Whether any of them is available and
        // shown by default is passed to Choose.
        bool selected = sites.Sites.Skip(centers.Count).Any(s => s.IsAvailable && s.ShownByDefault);
        // Marks beyond the centre count are never read: sites past marks.Length keep their flags.
        bool[] marks = PolyhedronDefaultSelection.Choose(centers, selected);

        List<PolyhedronSite> output = new();
        output.AddRange(sites.Sites.Select((s, i) => i < marks.Length ? s with { ShownByDefault = marks[i] } : s));
        return new StructurePolyhedra(output);
    }

    /// <summary>The message of an unresolved label shared by sites of different positions in the cell.</summary>
    internal static string AmbiguousReason(string label) =>
        "More than one site named " + label + " fits this polyhedron. The sites have the same label and equivalent positions in the cell. Give each site its own label in the model.";

    /// <summary>
    /// Returns null on success, or an error message otherwise. On success one polyhedron is added
    /// to output for each distinct atom that a drawable position of the entry lands on, and on
    /// failure the polyhedra already added are left in output.
    /// </summary>
    private static string? Place(Entry entry, ResultsCoordinationPolyhedron polyhedron, int source, List<AtomBuild> builds, int hostCount, Metric metric, List<CrystalPolyhedron> output)
    {
        // The vertices are turned into fractional offsets from the entry's first position.
        double[] centre = entry.Positions[0];
        double[][] offsets = new double[polyhedron.Vertices.Count][];
        for (int v = 0; v < offsets.Length; v++)
        {
            double[]? fraction = polyhedron.Vertices[v].Fractional;
            if (fraction is null || fraction.Length < 3)
            {
                return "The polyhedron does not match the cell positions.";
            }

            // For example, a vertex at (0.75, 0.5, 0.5) around a centre at (0.5, 0.5, 0.5) gives
            // the offset (0.25, 0, 0).
            offsets[v] = [fraction[0] - centre[0], fraction[1] - centre[1], fraction[2] - centre[2]];

            // The vertex must lie at its stated distance from the centre.
            if (!(Math.Abs(metric.Distance(offsets[v][0], offsets[v][1], offsets[v][2]) - polyhedron.Vertices[v].Distance) <= 0.001))
            {
                return "The polyhedron does not match the cell positions.";
            }
        }

        // A face that is null or names a vertex index outside the vertex list fails the whole
        // placement.
        int[][] faces = [.. polyhedron.Faces.Select(face => face.Vertices)];
        if (faces.Any(face => face is null || face.Any(v => v < 0 || v >= offsets.Length)))
        {
            return "The polyhedron does not match the cell positions.";
        }

        // Per-position rotation matrices of the first row, each 3×3 stored row-major in nine
        // numbers.
        double[][] rotations = entry.Rows[0].PositionRotations ?? [];
        // The rotations are used only when there is one per position and the first is the
        // identity, which lines them up with the positions index by index.
        bool paired = rotations.Length == entry.Positions.Length && IsIdentity(rotations[0]);
        HashSet<int> drawn = [];
        for (int p = 0; p < entry.Positions.Length; p++)
        {
            // Position 0 uses the identity. The other positions need a paired rotation, so without
            // one only position 0 is drawn.
            double[]? rotation = p == 0 ? Identity : paired ? rotations[p] : null;
            if (rotation is null || rotation.Length != 9)
            {
                continue;
            }

            // An atom that already got a polyhedron is skipped, so each atom gets at most one.
            int owner = entry.AtomOf[p];
            if (!drawn.Add(owner))
            {
                continue;
            }

            // The polyhedron is drawn around the atom's position, which can differ from the entry
            // position by whole lattice translations.
            double[] site = builds[owner].Position;
            PolyhedronVertex[] vertices = new PolyhedronVertex[offsets.Length];
            for (int v = 0; v < offsets.Length; v++)
            {
                // Each vertex is the atom position plus R times the offset. With the identity and
                // an offset of (0.25, 0, 0) around (0.5, 0.5, 0.5), the vertex is (0.75, 0.5,
                // 0.5).
                double[] position =
                {
                    site[0] + (rotation[0] * offsets[v][0]) + (rotation[1] * offsets[v][1]) + (rotation[2] * offsets[v][2]),
                    site[1] + (rotation[3] * offsets[v][0]) + (rotation[4] * offsets[v][1]) + (rotation[5] * offsets[v][2]),
                    site[2] + (rotation[6] * offsets[v][0]) + (rotation[7] * offsets[v][1]) + (rotation[8] * offsets[v][2]),
                };

                // The neighbour is the first host atom at the same position up
                // to whole lattice translations.
                int neighbour = builds.FindIndex(0, hostCount, b => Coincident(b.Position, position));
                // Any vertex without a host atom fails the whole placement.
                if (neighbour < 0)
                {
                    return "The polyhedron does not match the cell positions.";
                }

                // The vertex is stored as a host atom plus a whole shift. For a position of (1.75,
                // 0.5, 0.5) and a basis of (0.75, 0.5, 0.5), the shift is (1, 0, 0).
                double[] basis = builds[neighbour].Position;
                vertices[v] = new PolyhedronVertex(neighbour, new LatticeShift(
                    (int)Math.Round(position[0] - basis[0]),
                    (int)Math.Round(position[1] - basis[1]),
                    (int)Math.Round(position[2] - basis[2])));
            }

            // A rotation with a negative determinant mirrors the polyhedron, so each face's vertex
            // order is reversed to keep the face winding consistent.
            int[][] orientedFaces = GeometryMethods.Determinant3x3(rotation) < 0
                ? [.. faces.Select(face => Enumerable.Reverse(face).ToArray())]
                : faces;

            // The source index ties the polyhedron to its valence statement, or to its void.
            output.Add(new CrystalPolyhedron(owner, vertices, orientedFaces) { SourceIndex = source });
        }

        return null;
    }

    /// <summary>
    /// The 3×3 identity in the same row-major layout as the position rotations.
    /// </summary>
    private static readonly double[] Identity = [1, 0, 0, 0, 1, 0, 0, 0, 1];

    /// <summary>
    /// Nine entries, each within 1e-9 of the identity.
    /// </summary>
    private static bool IsIdentity(double[] r) => r is { Length: 9 } && r.Select((v, i) => Math.Abs(v - Identity[i]) < 1e-9).All(x => x);

    /// <summary>
    ///  The rows behind one atom, each with the displacement of the atom's
    ///  position looked up on that row's own tensor.
    /// </summary>
    private static IEnumerable<(Entry Entry, ResultsAtom Row, PositionDisplacement? Position, AtomDisplacementResult? Tensor)> Sources(
        int buildIndex, AtomBuild build, DisplacementTensors tensors, Dictionary<ResultsAtom, int> rowIndex)
    {
        // For each entry merged into the atom, the position index of that entry lying on this atom
        // is found. Because Atoms never puts two positions of one entry on the same atom, there is
        // at most one.
        foreach (Entry entry in build.Entries)
        {
            // The position of this atom within the entry.
            int position = Array.IndexOf(entry.AtomOf, buildIndex);
            foreach (ResultsAtom row in entry.Rows)
            {
                // A row without an index in rowIndex has no tensor.
                AtomDisplacementResult? tensor = rowIndex.TryGetValue(row, out int source) ? tensors.Atoms[source] : null;
                // The position index is used directly on the tensor's positions, which are read as
                // parallel to the entry's positions. An index out of range gives no displacement.
                PositionDisplacement? displacement = tensor is not null && position >= 0 && position < tensor.Positions.Count ? tensor.Positions[position] : null;
                yield return (entry, row, displacement, tensor);
            }
        }
    }

    /// <summary>The displacement tensors of every atom, and how many rows lack each part.</summary>
    private static StructureDisplacements Displacements(List<AtomBuild> builds, DisplacementTensors tensors, Dictionary<ResultsAtom, int> rowIndex)
    {
        // One list per build, including void builds. Void rows are not in rowIndex, so their lists
        // hold a single null tensor.
        IReadOnlyList<AtomDisplacement>[] total = new IReadOnlyList<AtomDisplacement>[builds.Count];
        IReadOnlyList<AtomDisplacement>[] thermal = new IReadOnlyList<AtomDisplacement>[builds.Count];
        IReadOnlyList<AtomDisplacement>[] staticPart = new IReadOnlyList<AtomDisplacement>[builds.Count];
        for (int b = 0; b < builds.Count; b++)
        {
            List<AtomDisplacement> totalPoses = [];
            List<AtomDisplacement> thermalPoses = [];
            List<AtomDisplacement> staticPoses = [];

            // Each distinct tensor once.
            foreach ((Entry entry, ResultsAtom row, PositionDisplacement? position, _) in Sources(b, builds[b], tensors, rowIndex))
            {
                string element = ElementOf(row.Type);
                // A row without data adds a null tensor, and AddDistinct keeps a single null per
                // list.
                AddDistinct(totalPoses, new AtomDisplacement(element, position?.Total.Cartesian6));
                AddDistinct(thermalPoses, new AtomDisplacement(element, position?.Thermal?.Cartesian6));
                AddDistinct(staticPoses, new AtomDisplacement(element, position?.Static?.Cartesian6));
            }

            total[b] = totalPoses;
            thermal[b] = thermalPoses;
            staticPart[b] = staticPoses;
        }

        // These counts are taken over the tensor results, one per row, not over atoms.
        int withoutTotal = 0;
        int withoutThermal = 0;
        int withoutStatic = 0;
        foreach (AtomDisplacementResult tensorResult in tensors.Atoms)
        {
            // A row without U, or without positions, counts as missing all three parts.
            PositionDisplacement? position = tensorResult.HasU && tensorResult.Positions.Count > 0 ? tensorResult.Positions[0] : null;
            if (position is null)
            {
                withoutTotal++;
            }

            if (position?.Thermal is null)
            {
                withoutThermal++;
            }

            if (position?.Static is null)
            {
                ++withoutStatic;
            }
        }

        // A part is present somewhere when fewer rows lack it than there are rows.
        int atoms = tensors.Atoms.Count;
        return new StructureDisplacements(total, thermal, staticPart)
        {
            WithoutTotalCount = withoutTotal,
            WithoutThermalCount = withoutThermal,
            WithoutStaticCount = withoutStatic,
            AnyThermal = withoutThermal < atoms,
            AnyStatic = withoutStatic < atoms,
        };
    }

    /// <summary>Adds a tensor not already in the list (same six Cartesian components).</summary>
    private static void AddDistinct(List<AtomDisplacement> list, AtomDisplacement item)
    {
        // A linear scan: each atom holds only a few tensors.
        foreach (AtomDisplacement existing in list)
        {
            if (SameTensor(existing.Cartesian6, item.Cartesian6))
            {
                return;
            }
        }

        list.Add(item);
    }

    /// <summary>Whether two symmetric tensors match within numerical noise.</summary>
    internal static bool SameTensor(double[]? a, double[]? b)
    {
        // Two nulls match. A null and a tensor do not.
        if (a is null || b is null)
        {
            return a is null && b is null;
        }

        // The tolerance is relative to the largest component magnitude. Components of 0.01 allow a
        // difference of 1e-11, and two all-zero tensors match.
        double scale = 0;
        double delta = 0;
        for (int i = 0; i < 6; i++)
        {
            scale = Math.Max(scale, Math.Max(Math.Abs(a[i]), Math.Abs(b[i])));
            delta = Math.Max(delta, Math.Abs(a[i] - b[i]));
        }

        return delta <= (1e-9 * scale);
    }

    private static List<Entry> Entries(List<ResultsAtom> rows)
    {
        // Rows that carry the same export site index are the symmetry-equivalent
        // positions of one asymmetric-unit atom; other rows merge by their
        // coordinates, so an atom exported without site indices still works.
        List<List<ResultsAtom>> groups = [];
        // Maps a site index to its group. Rows with a negative site index always start a new
        // group, and rows of one site need not be adjacent. For site indices 0, 0, 1, −1, −1, the
        // groups are {r0, r1}, {r2}, {r3}, {r4}.
        Dictionary<int, List<ResultsAtom>> bySite = [];
        foreach (ResultsAtom row in rows)
        {
            // Null rows are skipped.
            if (row is null)
            {
                continue;
            }

            if (row.SiteIndex >= 0 && bySite.TryGetValue(row.SiteIndex, out List<ResultsAtom>? owner))
            {
                owner.Add(row);
            }
            else
            {
                List<ResultsAtom> group = [row];
                groups.Add(group);
                if (row.SiteIndex >= 0)
                {
                    bySite[row.SiteIndex] = group;
                }
            }
        }

        List<Entry> entries = new(groups.Count);
        int bondOrdinal = 0;
        foreach (List<ResultsAtom> group in groups)
        {
            ResultsAtom first = group[0];
            // The group's positions come from its first row only.
            double[][]? allPositions = first.AllPositions;
            // All listed positions are used only when each of them has at least three coordinates.
            // Otherwise the entry gets only the single X, Y, Z position.
            bool paired = allPositions is not null && allPositions.Length > 0 && allPositions.All(p => p is not null && p.Length >= 3);
            double[][] positions = paired ? first.AllPositions! : [[Value(first.X), Value(first.Y), Value(first.Z)]];
            // An entry whose first position has a NaN coordinate is dropped. It is then not
            // counted for bond ordinals either.
            if (positions[0].Any(double.IsNaN))
            {
                continue;
            }

            // A labelled entry is known by its label. An unlabelled one is known by the distinct
            // non-blank types of its rows.
            string[] aliases = string.IsNullOrWhiteSpace(first.Label)
                ? [.. group.Select(r => r.Type).Where(t => !string.IsNullOrWhiteSpace(t)).Distinct(StringComparer.Ordinal)]
                : [first.Label];

            // Only an entry with all its positions gets a bond ordinal.
            entries.Add(new Entry { Rows = group, Positions = positions, BondOrdinal = paired ? bondOrdinal++ : -1, Aliases = aliases });
        }

        return entries;
    }

    /// <summary>
    /// Assigns every entry position to a rendered atom. Atoms are created in entry and position
    /// order, so the first position seen at a place defines that atom's position.
    /// </summary>
    private static List<AtomBuild> Atoms(List<Entry> entries)
    {
        // The site index of the entry's first row becomes the atom's SourceRow.
        static int RowIndexOf(Entry entry) => entry.Rows[0].SiteIndex;

        List<AtomBuild> builds = [];
        for (int e = 0; e < entries.Count; e++)
        {
            Entry entry = entries[e];
            int count = entry.Positions.Length;
            // Replaced on every call, parallel to the positions.
            entry.AtomOf = new int[count];
            entry.OffsetOf = new LatticeShift[count];
            for (int p = 0; p < count; p++)
            {
                double[] position = entry.Positions[p];

                // The first atom whose position differs by whole translations is
                // the one this position belongs to; the whole shift is remembered
                // for the bonds and polyhedra.
                int owner = -1;
                // Atoms that already hold this entry are skipped. Two positions of one entry that
                // coincide up to translation therefore get separate atoms, while positions of
                // different entries can share one.
                for (int a = 0; a < builds.Count && owner < 0; a++)
                {
                    if (!builds[a].Entries.Contains(entry) && Coincident(builds[a].Position, position))
                    {
                        owner = a;
                    }
                }

                if (owner < 0)
                {
                    // No atom matched, so the position starts a new atom. The atom holds the
                    // entry's own position array, not a copy.
                    builds.Add(new AtomBuild(position, RowIndexOf(entry)) { EntryIndex = e });
                    owner = builds.Count - 1;
                }

                if (!builds[owner].Entries.Contains(entry))
                {
                    builds[owner].Entries.Add(entry);
                }

                // Coincident guarantees that the difference is close to whole numbers, so rounding
                // gives the shift. A position of (0.25, 1.5, 0) on an atom at (0.25, 0.5, 0) gets
                // the offset (0, 1, 0).
                double[] basis = builds[owner].Position;
                entry.AtomOf[p] = owner;
                entry.OffsetOf[p] = new LatticeShift(
                    (int)Math.Round(position[0] - basis[0]),
                    (int)Math.Round(position[1] - basis[1]),
                    (int)Math.Round(position[2] - basis[2]));
            }
        }

        return builds;
    }

    /// <summary>Exact comparison would split rows that merge only by rounding noise.</summary>
    private static bool Coincident(double[] a, double[] b)
    {
        // Each fractional coordinate may be off by 0.001 after whole translations are removed. For
        // 0.9995 and −0.0004 the difference is 0.9999, which rounds to 1 and leaves 0.0001, so the
        // two coincide.
        const double Tolerance = 0.001;
        for (int i = 0; i < 3; i++)
        {
            double delta = a[i] - b[i];
            if (Math.Abs(delta - Math.Round(delta)) > Tolerance)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Builds the rendered atom from all rows of all merged entries. The label joins the entry
    /// labels with '/', and the element is the share with the largest fraction.
    /// </summary>
    private static CrystalAtom ToCrystalAtom(AtomBuild build, List<ResultsSiteValence> valences)
    {
        // Occupancy is summed per element over every row of every entry of the atom.
        List<ElementShare> shares = [];
        List<(double Radius, double Weight)> radii = [];
        foreach (Entry entry in build.Entries)
        {
            foreach (ResultsAtom row in entry.Rows)
            {
                string element = ElementOf(row.Type);
                // A missing or non-finite occupation counts as 1. A negative one counts as 0.
                double occupation = row.Occupation.HasValue && double.IsFinite(row.Occupation.Value) ? Math.Max(row.Occupation.Value, 0) : 1;
                // Elements are compared ordinally, so case differences in the type produce
                // separate shares.
                int mixed = shares.FindIndex(s => string.Equals(s.Element, element, StringComparison.Ordinal));
                if (mixed >= 0)
                {
                    shares[mixed] = shares[mixed] with { Fraction = shares[mixed].Fraction + occupation };
                }
                else
                {
                    shares.Add(new ElementShare(element, occupation));
                }

                radii.Add((ShannonRadius(row, entry, element, valences), occupation));
            }
        }

        // Fractions are scaled down only when their sum exceeds 1. Fe 0.8 and Mg 0.4 give a total
        // of 1.2, so the fractions become 0.667 and 0.333 and the occupancy is 1. A sum below 1 is
        // kept as the occupancy.
        double total = shares.Sum(s => s.Fraction);
        if (total > 1)
        {
            shares = [.. shares.Select(s => s with { Fraction = s.Fraction / total })];
        }

        // On a tie, the share that appeared first wins.
        ElementShare dominant = shares.OrderByDescending(s => s.Fraction).First();

        // The ion radius is averaged weighted by occupation, and left out when
        // any row has no radius.
        double? radius = null;
        // A radius is set only when every row has a finite positive radius. Radii 0.78 and 0.72
        // with weights 0.5 each give 0.75. All weights zero falls back to the plain average.
        if (radii.Count > 0 && radii.All(r => double.IsFinite(r.Radius) && r.Radius > 0))
        {
            double weight = radii.Sum(r => r.Weight);
            radius = weight > 0 ? radii.Sum(r => r.Radius * r.Weight) / weight : radii.Average(r => r.Radius);
        }

        double[] position = build.Position;
        return new CrystalAtom(string.Join('/', build.Entries.Select(e => e.DisplayLabel)), dominant.Element, position[0], position[1], position[2])
        {
            Occupancy = Math.Min(total, 1),
            Shares = shares,
            Radius = radius,
            SiteIndex = build.EntryIndex,
            SourceIndex = build.SourceRow,
        };
    }

    /// <summary>The ion's Shannon radius found by its site-valence statement: the one naming the ion first, else the single statement of a one-row entry.</summary>
    private static double ShannonRadius(ResultsAtom row, Entry entry, string element, List<ResultsSiteValence>? valences)
    {
        // Without a charge in the row type, or without statements, there is no radius.
        int? charge = ChargeOf(row.Type);
        if (charge is null || valences is null)
        {
            return double.NaN;
        }

        // Mixed-site statements are left out, and a statement qualifies by naming any alias of the
        // entry.
        List<ResultsSiteValence> candidates = valences.Where(v => !v.IsMixedSite && v.Labels.Any(l => entry.Aliases.Contains(l, StringComparer.Ordinal))).ToList();
        // The statement whose ion equals the row type, ignoring case, is preferred. Failing that,
        // the only candidate is taken, and only for a one-row entry.
        ResultsSiteValence? match = candidates.FirstOrDefault(v => string.Equals(v.Ion, row.Type, StringComparison.OrdinalIgnoreCase))
            ?? (candidates.Count == 1 && entry.Rows.Count == 1 ? candidates[0] : null);
        // A coordination number of zero or less gives no radius.
        return match is not null && match.CoordinationNumber > 0
            ? ShannonRadii.IonicRadius(element, charge.Value, match.CoordinationNumber)
            : double.NaN;
    }

    /// <summary>
    /// An absent value becomes NaN, which later checks treat as missing.
    /// </summary>
    private static double Value(NumberESD number) => number.HasValue ? number.Value : double.NaN;

    /// <summary>
    /// Maps each reported distance onto a pair of host atoms and a shift. A bond is kept only when
    /// it resolves, lies within 0.001 of its reported length, and has not been added before in
    /// either direction.
    /// </summary>
    private static List<CrystalBond> Bonds(List<ResultsBondDistance>? distances, List<Entry> entries, List<CrystalAtom> atoms, Metric metric)
    {
        const double Tolerance = 0.001;

        // Each reported bond is mapped onto the atoms of the entries its labels
        // name, and every distinct (first, second, shift) is kept once.
        List<CrystalBond> output = [];
        if (distances is null)
        {
            return output;
        }

        // Several entries can share one alias. Resolve then uses the bond ordinal to pick among
        // them.
        Dictionary<string, List<Entry>> byAlias = new(StringComparer.Ordinal);
        foreach (Entry entry in entries)
        {
            foreach (string alias in entry.Aliases)
            {
                if (!byAlias.TryGetValue(alias, out List<Entry>? list))
                {
                    byAlias[alias] = list = [];
                }

                list.Add(entry);
            }
        }

        HashSet<(int, int, LatticeShift)> found = [];
        for (int b = 0; b < distances.Count; b++)
        {
            ResultsBondDistance bond = distances[b];
            Entry? central = Resolve(bond.CentralLabel, bond.CentralSiteIndex);
            Entry? neighbor = Resolve(bond.NeighborLabel, bond.NeighborSiteIndex);
            if (central is null || neighbor is null)
            {
                continue;
            }

            // The position index refers to the positions of the neighbour's
            // entry, so it addresses the atom of that position too.
            int neighborRow = bond.NeighborPositionIndex < 0 ? 0 : bond.NeighborPositionIndex;
            // A position index past the neighbour's positions, or a central entry with no atoms,
            // drops the bond.
            if (!(neighborRow < neighbor.AtomOf.Length) || central.AtomOf.Length == 0)
            {
                continue;
            }

            // The reported lattice shift, corrected for where the two positions
            // merged onto their atoms.
            int[] shift = bond.LatticeShift is { Length: 3 } ? bond.LatticeShift : [0, 0, 0];
            int first = central.AtomOf[0];
            int second = neighbor.AtomOf[neighborRow];
            // With a reported shift of (1, 0, 0), a neighbour offset of (0, −1, 0) and a central
            // offset of (0, 0, 0), the bond is written as (1, −1, 0) between the two atoms.
            LatticeShift built = new LatticeShift(shift[0], shift[1], shift[2]) + neighbor.OffsetOf[neighborRow] - central.OffsetOf[0];
            CrystalAtom fa = atoms[first];
            CrystalAtom fb = atoms[second];
            if (first == second && built == LatticeShift.Zero)
            {
                continue;
            }

            // Every bond with the same endpoints and shift is one segment, so the
            // reported direction is skipped when it returns.
            double actual = metric.Distance(fb.X + built.A - fa.X, fb.Y + built.B - fa.Y, fb.Z + built.C - fa.Z);
            // The distance check comes first, so a direction that fails it does not block a later
            // direction that passes.
            if (!(Math.Abs(actual - bond.Distance) <= Tolerance) || !found.Add(Key(first, second, built)))
            {
                continue;
            }

            // The index into the reported distances, which DescribeBond reads back.
            output.Add(new CrystalBond(first, second, built) { SourceIndex = b });
        }

        return output;

        // The entry a bond endpoint names: the only entry under the label, or
        // the one whose bond ordinal is the reported site index.
        Entry? Resolve(string? label, int siteIndex)
        {
            // An unknown or null label gives no entry. A single entry under the label is taken
            // whatever the site index is. Among several entries, one whose ordinal matches is
            // needed, else the result is null.
            if (label is null || !byAlias.TryGetValue(label, out List<Entry>? matches))
            {
                return null;
            }

            if (matches.Count == 1)
            {
                return matches[0];
            }

            return matches.FirstOrDefault(e => e.BondOrdinal == siteIndex);
        }
    }

    /// <summary>The key of a bond, the same for both of its directions.</summary>
    private static (int, int, LatticeShift) Key(int first, int second, LatticeShift shift)
    {
        // The smaller atom index comes first. A bond from an atom to itself keeps the direction
        // whose shift is positive. (5, 2, (1, 0, 0)) becomes (2, 5, (−1, 0, 0)), and (3, 3, (0,
        // −1, 0)) becomes (3, 3, (0, 1, 0)).
        if (first < second || (first == second && Positive(shift)))
        {
            return (first, second, shift);
        }

        return (second, first, LatticeShift.Zero - shift);
    }

    /// <summary>
    /// Positive when the first non-zero component is positive. The zero shift also counts as
    /// positive.
    /// </summary>
    private static bool Positive(LatticeShift s) => s.A > 0 || (s.A == 0 && (s.B > 0 || (s.B == 0 && s.C >= 0)));

    /// <summary>The atoms around one atom with their crystallographically equivalents, and the angles of every pair.</summary>
    /// <remarks>
    ///  The bonds and the angles are resolved per atom: the bond ordinals of the
    ///  merged entries decide which contacts belong.
    /// </remarks>
    private sealed class CoordinationSource : ICoordinationShellSource
    {
        /// <summary>
        /// The lists are shared with the adapter's result. Sites, bySite and metric are built once,
        /// on the first Shell call.
        /// </summary>
        private readonly List<Entry> entries;
        private readonly List<AtomBuild> builds;
        private readonly int hostCount;
        private readonly CrystalCell cell;
        private readonly List<CrystalAtom> atoms;
        private readonly List<ResultsBondDistance> tableDistances;
        private readonly List<ResultsBondAngle> tableAngles;

        // Sites of the reported pairs, in the order of the report indices.
        private List<BondSite>? sites;
        private Entry[] bySite = [];
        private iMatrix metric = new MatrixArrays(3, 3);

        public CoordinationSource(List<Entry> entries, List<AtomBuild> builds, int hostCount, CrystalCell cell, List<CrystalAtom> atoms, List<ResultsBondDistance> tableDistances, List<ResultsBondAngle> tableAngles)
        {
            this.entries = entries;
            this.builds = builds;
            this.hostCount = hostCount;
            this.cell = cell;
            this.atoms = atoms;
            this.tableDistances = tableDistances;
            this.tableAngles = tableAngles;
        }

        /// <summary>
        /// Returns null for voids and indices out of range, for atoms with no entry that has a bond
        /// ordinal, and for an atom its chosen entry does not land on.
        /// </summary>
        public CoordinationSphere? Shell(int atom)
        {
            if ((uint)atom >= (uint)hostCount || (uint)atom >= (uint)builds.Count)
            {
                return null;
            }

            // The first entry that was reported as pairs speaks for the merged atom.
            Entry? center = builds[atom].Entries
                .FirstOrDefault(e => e.BondOrdinal >= 0);
            if (center is null)
            {
                return null;
            }

            // The position of the chosen entry that lies on this atom. The shell is computed
            // around that position.
            int position = Array.IndexOf(center.AtomOf, atom);
            if (position < 0)
            {
                return null;
            }

            // Must run before the geometry call, which reads sites and metric.
            EnsureSites();

            List<ResultsBondDistance> distances = [];
            List<ResultsBondAngle> angles = [];

            // The central site is addressed by its bond ordinal and the position found above.
            BondGeometryMethods.CoordinationShell(BondValenceTable.ForUser(), sites!, metric, center.BondOrdinal, position, distances, angles, 1.15);

            // A neighbour stands at several positions of the shell when the cell
            // maps onto itself, so contacts are joined per atom and shift.
            List<CoordinationNeighbor> neighbors = [];
            List<List<string>> labels = [];
            // Maps (atom, shift) to an index in neighbors. labels stays parallel to neighbors and
            // gathers every entry label seen at that spot.
            Dictionary<(int Atom, LatticeShift Shift), int> at = [];
            foreach (ResultsBondDistance d in distances)
            {
                (int Atom, LatticeShift Shift)? neighbor = Neighbor(center, position, d.NeighborSiteIndex, d.NeighborPositionIndex, d.LatticeShift);
                // Contacts that do not resolve, and the atom itself without a shift, are skipped.
                if (neighbor is not { } resolved || (resolved.Atom == atom && resolved.Shift == LatticeShift.Zero))
                {
                    continue;
                }

                // Neighbor has already checked this site index against bySite.
                string label = bySite[d.NeighborSiteIndex].DisplayLabel;
                if (at.TryGetValue(resolved, out int shared))
                {
                    if (!labels[shared].Contains(label, StringComparer.Ordinal))
                    {
                        labels[shared].Add(label);
                    }
                }
                else
                {
                    at[resolved] = neighbors.Count;
                    labels.Add([label]);
                    neighbors.Add(new CoordinationNeighbor(resolved.Atom, resolved.Shift, label, d.Distance, DistanceText(center, position, d)));
                }
            }

            // A neighbour reached through two entries gets both labels, for example "O1/O2".
            for (int n = 0; n < neighbors.Count; n++)
            {
                neighbors[n] = neighbors[n] with { Label = string.Join('/', labels[n]) };
            }

            List<CoordinationAngle> output = [];
            // Pairs are keyed by their sorted indices, so an angle met in either order is kept
            // once.
            HashSet<(int A, int B)> done = [];

            // Each pair of joined neighbours gets one angle.
            foreach (ResultsBondAngle angle in angles)
            {
                (int, LatticeShift)? a = Neighbor(center, position, angle.Neighbor1SiteIndex, angle.Neighbor1PositionIndex, angle.Neighbor1Shift);
                (int, LatticeShift)? b = Neighbor(center, position, angle.Neighbor2SiteIndex, angle.Neighbor2PositionIndex, angle.Neighbor2Shift);
                // Both ends must resolve to different joined neighbours, and the pair must be new.
                if (a is not { } first || b is not { } second ||
                    !at.TryGetValue(first, out int one) || !at.TryGetValue(second, out int two) || one == two ||
                    !done.Add((Math.Min(one, two), Math.Max(one, two))))
                {
                    continue;
                }

                // The angle refers to neighbours by their index in the list built above.
                output.Add(new CoordinationAngle(Math.Min(one, two), Math.Max(one, two), angle.Angle, AngleText(center, position, angle)));
            }

            // The shell is labelled with the atom's rendered label.
            return new CoordinationSphere(atom, atoms[atom].Label, neighbors, output);
        }

        /// <summary>Maps a reported contact onto the atom and the shift it stands on, like the candidate generator.</summary>
        private (int Atom, LatticeShift Shift)? Neighbor(Entry center, int p, int site, int position, int[]? lattice)
        {
            // The unsigned cast rejects negative site indices.
            if ((uint)site >= (uint)bySite.Length || bySite[site] is not { } other)
            {
                return null;
            }

            int row = position < 0 ? 0 : position;
            if (row >= other.AtomOf.Length)
            {
                return null;
            }

            int[] s = lattice is { Length: 3 } ? lattice : [0, 0, 0];
            // The same shift correction as for bonds, taken relative to the central position p
            // rather than to position 0.
            return (other.AtomOf[row], new LatticeShift(s[0], s[1], s[2]) + other.OffsetOf[row] - center.OffsetOf[p]);
        }

        private string DistanceText(Entry center, int p, ResultsBondDistance d)
        {
            // At position 0 the table row must match by neighbour site, position and shift. At
            // other positions it is found by neighbour site and a distance within 1e-6.
            int site = center.BondOrdinal;
            ResultsBondDistance? table = p == 0
                ? tableDistances.FirstOrDefault(t => t.CentralSiteIndex == site && t.NeighborSiteIndex == d.NeighborSiteIndex && t.NeighborPositionIndex == d.NeighborPositionIndex && SameShift(t.LatticeShift, d.LatticeShift))
                : tableDistances.FirstOrDefault(t => t.CentralSiteIndex == site && t.NeighborSiteIndex == d.NeighborSiteIndex && Math.Abs(t.Distance - d.Distance) <= 1e-6);
            // The text with its standard uncertainty is used only when a table row exists with a
            // finite uncertainty and gives non-empty text. Otherwise the distance is printed with
            // four decimals, such as "2.1034".
            return table is not null && double.IsFinite(table.DistanceEsd) && new BondDistanceResultsToShow(table).DistanceWithEsdText is { Length: > 0 } text ? text : d.Distance.ToString("F4", CultureInfo.InvariantCulture);
        }

        private string AngleText(Entry center, int p, ResultsBondAngle a)
        {
            int site = center.BondOrdinal;
            // At position 0 the ends must match exactly, in either order. Elsewhere the angle must
            // lie within 0.0001 and the two neighbour sites must match in either order.
            ResultsBondAngle? table = p == 0
                ? tableAngles.FirstOrDefault(t => t.CentralSiteIndex == site && (SameEnd(t, a, false) || SameEnd(t, a, true)))
                : tableAngles.FirstOrDefault(t => t.CentralSiteIndex == site && Math.Abs(t.Angle - a.Angle) <= 0.0001 && ((t.Neighbor1SiteIndex == a.Neighbor1SiteIndex && t.Neighbor2SiteIndex == a.Neighbor2SiteIndex) || (t.Neighbor1SiteIndex == a.Neighbor2SiteIndex && t.Neighbor2SiteIndex == a.Neighbor1SiteIndex)));
            // Falls back to two decimals, such as "109.47".
            return table is not null && double.IsFinite(table.AngleEsd) && new BondAngleResultsToShow(table).AngleWithEsdText is { Length: > 0 } text ? text : a.Angle.ToString("F2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compares the table angle with the given one, with the given one's ends swapped or not.
        /// </summary>
        private static bool SameEnd(ResultsBondAngle t, ResultsBondAngle a, bool swapped)
        {
            (int First, int FirstPosition, int[]? FirstShift, int Second, int SecondPosition, int[]? SecondShift) end = swapped
                ? (a.Neighbor2SiteIndex, a.Neighbor2PositionIndex, a.Neighbor2Shift, a.Neighbor1SiteIndex, a.Neighbor1PositionIndex, a.Neighbor1Shift)
                : (a.Neighbor1SiteIndex, a.Neighbor1PositionIndex, a.Neighbor1Shift, a.Neighbor2SiteIndex, a.Neighbor2PositionIndex, a.Neighbor2Shift);
            return t.Neighbor1SiteIndex == end.First && t.Neighbor1PositionIndex == end.FirstPosition && SameShift(t.Neighbor1Shift, end.FirstShift)
                && t.Neighbor2SiteIndex == end.Second && t.Neighbor2PositionIndex == end.SecondPosition && SameShift(t.Neighbor2Shift, end.SecondShift);
        }

        /// <summary>
        /// A missing or malformed shift counts as zero on both sides.
        /// </summary>
        private static bool SameShift(int[]? a, int[]? b)
        {
            int[] x = a is { Length: 3 } ? a : [0, 0, 0];
            int[] y = b is { Length: 3 } ? b : [0, 0, 0];
            return x[0] == y[0] && x[1] == y[1] && x[2] == y[2];
        }

        private void EnsureSites()
        {
            if (sites is not null)
            {
                return;
            }

            // Sites are looked up by the report's index, which is the bond ordinal
            // over the entries reported as pairs.
            List<Entry> reported = entries.Where(e => e.BondOrdinal >= 0).OrderBy(e => e.BondOrdinal).ToList();
            int siteCount = reported.Count == 0 ? 0 : reported[^1].BondOrdinal + 1;
            bySite = new Entry[siteCount];
            List<BondSite> output = new(siteCount);
            foreach (Entry entry in reported)
            {
                bySite[entry.BondOrdinal] = entry;
                // The type comes from the first table distance that names the site, as centre and
                // then as neighbour, and otherwise from the first row.
                string? type = tableDistances.FirstOrDefault(d => d.CentralSiteIndex == entry.BondOrdinal)?.CentralType
                    ?? tableDistances.FirstOrDefault(d => d.NeighborSiteIndex == entry.BondOrdinal)?.NeighborType
                    ?? entry.Rows[0].Type
                    ?? string.Empty;

                // A labelled entry goes by its display label, any other by its type.
                bool labeled = !string.IsNullOrWhiteSpace(entry.Rows[0].Label);
                // Labelled entries are identified by their display label. Unlabelled ones go by
                // their type.
                output.Add(new BondSite(labeled ? entry.DisplayLabel : type, type, AtomicNumber(ElementOf(type)), entry.Positions, labeled));
            }

            // The metric is built from the cell parameters in the same way as in the candidate
            // search.
            double[,] g = CrystallographyMethods.MetricArray([cell.A, cell.B, cell.C, cell.Alpha, cell.Beta, cell.Gamma]);
            metric = new MatrixArrays(3, 3);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    metric[i, j] = g[i, j];
                }
            }

            // Assigned last, so sites being non-null means bySite and metric are ready.
            sites = output;
        }
    }

    /// <summary>The void entries and the analysis of each.</summary>
    private sealed record VoidSites(List<Entry> Entries, List<VoidAnalysis> Analyses);

    /// <summary>The rows of one site with its positions.</summary>
    private sealed class Entry
    {
        /// <summary>
        /// Never empty: a group starts with the row that created it.
        /// </summary>
        public required List<ResultsAtom> Rows { get; init; }
        /// <summary>
        /// The first position is the reference point for bonds and for polyhedron offsets.
        /// </summary>
        public required double[][] Positions { get; init; }

        /// <summary>The index of the entry among those that carry all their positions; <c>-1</c> otherwise.</summary>
        public int BondOrdinal { get; init; }

        /// <summary>The atom each position of the entry lies on, parallel to <see cref="Positions"/>.</summary>
        public int[] AtomOf { get; set; } = [];

        /// <summary>Each position's lattice translation from its atom's position, parallel to <see cref="Positions"/>.</summary>
        public LatticeShift[] OffsetOf { get; set; } = [];

        /// <summary>
        /// The names that valence statements and bond labels are matched against.
        /// </summary>
        public required string[] Aliases { get; init; }
        /// <summary>
        /// An entry shows the label of its first row.
        /// </summary>
        public string DisplayLabel => Rows[0].DisplayLabel;
    }

    /// <summary>One rendered atom and the entries whose positions it covers.</summary>
    private sealed class AtomBuild
    {
        /// <summary>
        /// Entries starts empty. Atoms adds the entry that created the atom and every later entry
        /// landing on it.
        /// </summary>
        public AtomBuild(double[] position, int sourceRow)
        {
            Position = position;
            SourceRow = sourceRow;
            Entries = [];
        }

        /// <summary>
        /// The position of the first entry position that created the atom. All merged positions
        /// differ from it by whole translations.
        /// </summary>
        public double[] Position { get; }

        /// <summary>The site index of the first row of the entry the atom came out of.</summary>
        public int SourceRow { get; }

        /// <summary>
        /// The entries whose positions land on this atom, in the order they were merged.
        /// </summary>
        public List<Entry> Entries { get; }

        /// <summary>The index of the entry the atom came out of.</summary>
        public int EntryIndex { get; set; }
    }

    /// <summary>Fractional differences and distances through the cell metric.</summary>
    private sealed class Metric
    {
        /// <summary>
        /// The metric tensor of the cell, built from its six parameters.
        /// </summary>
        private readonly double[,] g;

        public Metric(CrystalCell cell)
        {
            g = CrystallographyMethods.MetricArray([cell.A, cell.B, cell.C, cell.Alpha, cell.Beta, cell.Gamma]);
        }

        /// <summary>
        /// The length of a fractional difference vector in the cell's units.
        /// </summary>
        public double Distance(double x, double y, double z) => CrystallographyMethods.MetricLength(g, x, y, z);
    }

    /// <summary>The structure description and the displacement descriptions of one model, over its builds; a row reaches its atom through the entry it was merged from.</summary>
    private sealed class Describer : ICrystalStructureDescriber, ICrystalDisplacementDescriber, ICrystalPolyhedronDescriber
    {
        private readonly CrystalStructure structure;
        private readonly List<AtomBuild> builds;
        private readonly List<ResultsBondDistance> distances;
        /// <summary>
        /// The number of reported bonds. Bonds at or above this index were added by symmetry
        /// expansion.
        /// </summary>
        private readonly int givenCount;
        private readonly DisplacementTensors? tensors;
        private readonly Dictionary<ResultsAtom, int> rowIndex;
        private readonly List<ResultsSiteValence>? valences;
        /// <summary>
        /// Atom indices at or above hostCount are voids.
        /// </summary>
        private readonly int hostCount;
        private readonly VoidSites voids;

        public Describer(CrystalStructure structure, List<AtomBuild> builds, List<ResultsBondDistance> distances, int givenCount, DisplacementTensors? tensors, Dictionary<ResultsAtom, int> rowIndex, List<ResultsSiteValence>? valences, int hostCount, VoidSites voids)
        {
            this.structure = structure;
            this.builds = builds;
            this.distances = distances;
            this.givenCount = givenCount;
            this.tensors = tensors;
            this.rowIndex = rowIndex;
            this.valences = valences;
            this.hostCount = hostCount;
            this.voids = voids;
        }

        /// <summary>The description of one void, or of the polyhedron around it.</summary>
        private string DescribeVoid(int voidIndex, bool polyhedron)
        {
            // The first line names the void and its kind. The following lines give the shape,
            // coordination, distances, radii and counts, each printing "not applicable" when
            // missing.
            Entry cavity = voids.Entries[voidIndex];
            StringBuilder output = new();
            output.Append(polyhedron ? "Polyhedron around void " : "Void ").Append(cavity.DisplayLabel);

            VoidAnalysis? analysis = voids.Analyses[voidIndex];
            if (analysis is null)
            {
                // A void without an analysis gets only its name.
                return output.Append(" (no analysis)").ToString();
            }

            output.Append(" (").Append(analysis.Kind).AppendLine(")");
            output.Append("Polyhedron ").Append(analysis.ShapeName ?? "not applicable");
            if (double.IsFinite(analysis.ShapeMeasure))
            {
                output.Append(", shape measure ").Append(analysis.ShapeMeasure.ToString("F2", CultureInfo.InvariantCulture));
            }

            output.AppendLine();
            output.Append("Coordination number ").AppendLine(analysis.CoordinationNumber.ToString(CultureInfo.InvariantCulture));
            output.Append("Distances ").AppendLine(Distances(analysis.Distances));
            output.Append("r_v ").Append(Length(analysis.RadiusVoid)).Append(", r_h ").Append(Length(analysis.RadiusHost)).Append(", r_v/r_h ").AppendLine(double.IsFinite(analysis.Ratio) ? analysis.Ratio.ToString("F4", CultureInfo.InvariantCulture) : "not applicable");
            output.Append("Voids per cell ").Append(analysis.PerCell.ToString(CultureInfo.InvariantCulture)).Append(", per atom ").Append(double.IsFinite(analysis.PerHostAtom) ? analysis.PerHostAtom.ToString("0.###", CultureInfo.InvariantCulture) : "not applicable");
            return output.ToString();

            // Four decimals with Å, or "not applicable" when not finite.
            static string Length(double value) => double.IsFinite(value) ? value.ToString("F4", CultureInfo.InvariantCulture) + " Å" : "not applicable";

            // Equal consecutive distances listed once with their multiplicity.
            static string Distances(IReadOnlyList<double> distances)
            {
                // Only consecutive distances are grouped. Distances 2.0, 2.0 and 2.3 print as "2 ×
                // 2.0000, 2.3000 Å", but an unsorted list can repeat a value.
                if (distances.Count == 0)
                {
                    return "not applicable";
                }

                List<(double Distance, int Count)> groups = [];
                foreach (double distance in distances)
                {
                    if (groups.Count > 0 && Math.Abs(groups[^1].Distance - distance) < 1e-4)
                    {
                        groups[^1] = (groups[^1].Distance, groups[^1].Count + 1);
                    }
                    else
                    {
                        groups.Add((distance, 1));
                    }
                }

                return string.Join(", ", groups.Select(g => (g.Count > 1 ? g.Count.ToString(CultureInfo.InvariantCulture) + " × " : string.Empty) + g.Distance.ToString("F4", CultureInfo.InvariantCulture))) + " Å";
            }
        }

        /// <summary>The site name, the oxidation number and the computed descriptors of one polyhedron.</summary>
        public string DescribePolyhedron(int polyhedronIndex)
        {
            // Out of range gives empty text.
            if ((uint)polyhedronIndex >= (uint)structure.Polyhedra.Count)
            {
                return string.Empty;
            }

            // SourceIndex is the index of the valence statement the polyhedron
            // was read from; void polyhedra follow the valence statements.
            int statement = structure.Polyhedra[polyhedronIndex].SourceIndex;
            // With 3 statements and 2 voids, source index 4 is void 1 and is described as a void
            // polyhedron.
            if (statement >= (valences?.Count ?? 0) && statement - (valences?.Count ?? 0) < voids.Entries.Count)
            {
                return DescribeVoid(statement - (valences?.Count ?? 0), true);
            }

            // Any other index beyond the statements has no description.
            if ((uint)statement >= (uint)(valences?.Count ?? 0))
            {
                return string.Empty;
            }

            ResultsSiteValence valence = valences![statement];
            ResultsCoordinationPolyhedron? polyhedron = valence.Polyhedron;
            StringBuilder output = new();
            output.Append("Polyhedron around ").Append(string.Join('+', valence.Labels));
            if (!string.IsNullOrWhiteSpace(valence.Ion))
            {
                output.Append(" (").Append(valence.Ion).Append(')');
            }

            output.AppendLine();
            // Each value is printed with its format and unit, or as "not applicable" when not
            // finite.
            output.Append("Coordination number ").Append(valence.CoordinationNumber.ToString(CultureInfo.InvariantCulture)).Append(", ECoN ").AppendLine(Number(valence.EffectiveCoordinationNumber, "F3"));
            output.Append("Mean distance ").Append(Number(valence.MeanDistance, "F4", " Å")).Append(", minimum ").AppendLine(Number(valence.MinDistance, "F4", " Å"));
            output.Append("Bond valence sum ").AppendLine(Number(valence.BondValenceSum, "F3"));
            output.Append("Volume ").AppendLine(Number(polyhedron?.Volume ?? double.NaN, "F3", " Å³"));
            output.Append("Baur distortion index ").AppendLine(Number(valence.BaurDistortion, "F4"));
            output.Append("Quadratic elongation <λ> ").AppendLine(Number(polyhedron?.QuadraticElongation ?? double.NaN, "F4"));
            output.Append("Bond angle variance σ² ").AppendLine(Number(polyhedron?.BondAngleVariance ?? double.NaN, "F2", " deg²"));
            output.Append("Central shift ").Append(Number(polyhedron?.CentralShift ?? double.NaN, "F4", " Å"));

            ResultsShapeMeasure? closest = valence.ClosestShape;
            if (closest is not null)
            {
                output.AppendLine().Append("Closest shape: ").Append(Shape(closest));
                // The first shape measure is taken as the closest one, so the others start from
                // the second.
                if (valence.ShapeMeasures.Count > 1)
                {
                    output.AppendLine().Append("Other shapes: ").Append(string.Join("; ", valence.ShapeMeasures.Skip(1).Select(Shape)));
                }
            }
            else
            {
                output.AppendLine().Append("Shape measure: ").Append("not applicable");
            }

            // The polyhedron note comes before the general note, and blank notes are left out.
            foreach (string note in new[] { valence.PolyhedronNote, valence.Note })
            {
                if (!string.IsNullOrWhiteSpace(note))
                {
                    output.AppendLine().Append(note);
                }
            }

            return output.ToString();

            static string Number(double value, string format, string unit = "") => double.IsFinite(value) ? value.ToString(format, CultureInfo.InvariantCulture) + unit : "not applicable";
            static string Shape(ResultsShapeMeasure m) => $"{m.Label} ({m.Name}) {Number(m.Measure, "F2")}";
        }

        /// <summary>
        /// Lists the chosen part of the tensor for each row merged into the atom, one block per
        /// row.
        /// </summary>
        public string DescribeDisplacement(int atomIndex, DisplacementVersion version)
        {
            // Voids have no displacement.
            if (tensors is null || (uint)atomIndex >= (uint)hostCount)
            {
                return string.Empty;
            }

            StringBuilder output = new();
            foreach ((Entry entry, ResultsAtom row, PositionDisplacement? position, AtomDisplacementResult? tensor) in Sources(atomIndex, builds[atomIndex], tensors, rowIndex))
            {
                if (output.Length > 0)
                {
                    output.AppendLine();
                }

                // Rows are named only when the atom has several entries or the entry has several
                // rows, for example "Fe1 Fe3+: ".
                string prefix = builds[atomIndex].Entries.Count > 1 || entry.Rows.Count > 1 ? entry.DisplayLabel + " " + row.Type + ": " : string.Empty;
                output.Append(prefix);
                DisplacementTensor? tensorToDescribe = version switch
                {
                    DisplacementVersion.Thermal => position?.Thermal,
                    DisplacementVersion.Static => position?.Static,
                    _ => position?.Total,
                };
                string tensorTitle = version switch
                {
                    DisplacementVersion.Thermal => "U thermal",
                    DisplacementVersion.Static => "U static",
                    _ => "U total",
                };
                // Missing data is reported per row. The extra note appears when the row has a
                // tensor but does not split it into parts.
                if (position is null || tensorToDescribe is null)
                {
                    output.Append(tensorTitle).Append(": no data");
                    if (version != DisplacementVersion.Total && position is not null)
                    {
                        output.Append(" (the model does not declare the parts of U)");
                    }

                    continue;
                }

                output.Append(tensorTitle).Append(" eigenvalues ").Append(Eigenvalues(tensorToDescribe.Eigenvalues)).Append(" Å²");
                // The max/min ratio is printed only for a positive definite tensor.
                if (tensorToDescribe.IsPositiveDefinite)
                {
                    output.Append(FormattableString.Invariant($"  max/min {tensorToDescribe.Anisotropy:F3}  Ueq {tensorToDescribe.Ueq:F5} Å²"));
                }
                else
                {
                    output.Append("  non-positive definite").Append(FormattableString.Invariant($"  Ueq {tensorToDescribe.Ueq:F5} Å²"));
                }

                // The Ueq breakdown is added only when the row declares at least one part.
                if (position.Thermal is not null || position.Static is not null)
                {
                    output.AppendLine().Append(prefix).Append("Ueq: total ").Append(Ueq(position.Total)).Append("  thermal ").Append(Ueq(position.Thermal)).Append("  static random ").Append(Ueq(position.StaticRandom)).Append("  static correlated ").Append(Ueq(position.StaticCorrelated));
                }

                if (tensor?.DebyeTemperature is { HasValue: true } debye)
                {
                    output.AppendLine().Append(prefix).Append("Debye temperature ").Append(debye.NumberText).Append(" K");
                }

                // Marks a position drawn with the refined tensor because its operation was not
                // found.
                if (!position.OperatorFound)
                {
                    output.AppendLine().Append(prefix).Append("The operation of this position was not found: drawn with the refined tensor");
                }
            }

            return output.ToString();
        }

        public string DescribeAtom(int atomIndex)
        {
            // Covers host atoms and voids. Each host row gets one line, followed by the position.
            if ((uint)atomIndex >= (uint)builds.Count)
            {
                return string.Empty;
            }

            // The atoms after the host atoms are voids.
            if (atomIndex >= hostCount)
            {
                // A void atom is found through its first entry. The void's position follows its
                // description on a new line.
                int cavity = voids.Entries.IndexOf(builds[atomIndex].Entries[0]);
                if (cavity < 0)
                {
                    return string.Empty;
                }

                CrystalAtom carrier = structure.Atoms[atomIndex];
                return DescribeVoid(cavity, false) + "\r\nx " + Fraction(carrier.X) + "  y " + Fraction(carrier.Y) + "  z " + Fraction(carrier.Z);
            }

            StringBuilder output = new();
            // Lists every row of every merged entry with its type, occupancy and Uiso when
            // present.
            foreach (Entry entry in builds[atomIndex].Entries)
            {
                foreach (ResultsAtom row in entry.Rows)
                {
                    output.Append(entry.DisplayLabel).Append("  ").Append(row.Type);
                    if (row.Occupation.HasValue)
                    {
                        output.Append("  occupancy ").Append(row.Occupation.NumberText);
                    }

                    if (row.Uiso.HasValue)
                    {
                        output.Append("  Uiso ").Append(row.Uiso.NumberText);
                    }

                    output.AppendLine();
                }
            }

            CrystalAtom atom = structure.Atoms[atomIndex];
            // The position stated in the results is that of the first row of the first entry.
            ResultsAtom reported = builds[atomIndex].Entries[0].Rows[0];
            if (reported.X.HasValue && reported.Y.HasValue && reported.Z.HasValue)
            {
                // The stated position, then this atom's own when it differs.
                output.Append("x ").Append(reported.X.NumberText).Append("  y ").Append(reported.Y.NumberText).Append("  z ").Append(reported.Z.NumberText);
                // SameFraction ignores whole translations, so 0.25 and 1.25 count as equal. A real
                // difference means the atom sits at an equivalent position, which is printed as
                // well.
                if (!SameFraction(atom.X, reported.X.Value) || !SameFraction(atom.Y, reported.Y.Value) || !SameFraction(atom.Z, reported.Z.Value))
                {
                    output.AppendLine().Append("This position: x ").Append(Fraction(atom.X)).Append("  y ").Append(Fraction(atom.Y)).Append("  z ").Append(Fraction(atom.Z));
                }
            }
            else
            {
                // Without a full stated position, only the atom's own position is printed.
                output.Append("x ").Append(Fraction(atom.X)).Append("  y ").Append(Fraction(atom.Y)).Append("  z ").Append(Fraction(atom.Z));
            }

            return output.ToString();

            static bool SameFraction(double a, double b)
            {
                double delta = Math.Abs(a - b);
                delta -= Math.Floor(delta);
                return delta < 0.0001 || delta > 0.9999;
            }
        }

        public string DescribeBond(int bondIndex)
        {
            if ((uint)bondIndex >= (uint)structure.Bonds.Count)
            {
                return string.Empty;
            }

            CrystalBond bond = structure.Bonds[bondIndex];
            string links = structure.Atoms[bond.First].Label + "-" + structure.Atoms[bond.Second].Label;
            // A bond without a reported source, such as a candidate with index −1, shows only the
            // atom labels.
            if ((uint)bond.SourceIndex >= (uint)distances.Count)
            {
                return links;
            }

            // Bonds after the reported ones are their symmetry equivalents.
            BondDistanceResultsToShow shown = new(distances[bond.SourceIndex]);
            string distance = string.IsNullOrEmpty(shown.DistanceWithEsdText) ? shown.DistanceText : shown.DistanceWithEsdText;
            string series = shown.Central + "-" + shown.Neighbor;
            // A reported bond shows its own series and symmetry. An expanded one names its atoms
            // and the reported bond it is equivalent to.
            return bondIndex < givenCount
                ? $"{series}  {distance} Å  {shown.Symmetry}"
                : $"{links}  {distance} Å\r\nEquivalent by symmetry to {series} ({shown.Symmetry})";
        }

        private static string Fraction(double value)
        {
            // Wraps into [0, 1): −0.25 prints as 0.75000, and 0.9999996 would round to 1.00000, so
            // it prints as 0.00000.
            double delta = value - Math.Floor(value);
            // Values just below one belong next to zero.
            if (delta > 0.999995)
            {
                delta = 0;
            }

            return delta.ToString("F5", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Eigenvalues at five decimals, separated by two spaces.
        /// </summary>
        private static string Eigenvalues(double[] values) => string.Join("  ", values.Select(v => v.ToString("F5", CultureInfo.InvariantCulture)));

        /// <summary>
        /// A missing part prints as "-".
        /// </summary>
        private static string Ueq(DisplacementTensor? tensor) => tensor is not null ? tensor.Ueq.ToString("F5", CultureInfo.InvariantCulture) : "-";
    }
}
