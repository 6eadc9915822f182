/*
 * Turns a parsed structure model into a viewer crystal structure and bond list. ToCrystalStructure
 * expands each occupied site into the symmetry images the editor reports, numbering atoms site by
 * site and then image by image. BondCandidates repeats that numbering so its indices point at the
 * same scene atoms. SceneBonds maps bond ends through the (site, image) index map and drops
 * duplicate bonds.
 */
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Results.Structure;
using Pelrenia.CIF;
using Pelrenia.Crystallography;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// Converts a parsed CIF model into viewer structure without loading the file again:
/// the diffraction simulation and the 3D view work on exactly the same geometry.
/// </summary>
public static class SimulatorStructureAdapter
{
    /// <summary>
    /// Builds the crystal scene of a simulated CIF.
    /// </summary>
    public static CrystalStructure ToCrystalStructure(
        StructureModel model,
        IStructureEditor editor,
        IReadOnlyList<StructureBond>? bonds = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(editor);

        List<CrystalAtom> atoms = new();
        // Maps each (site, image) pair to that atom's index in the atoms list; SceneBonds uses it
        // to turn bond ends into scene indices.
        var atomOf = new Dictionary<(int Site, int Image), int>();

        for (var siteIndex = 0; siteIndex < model.Sites.Count; siteIndex++)
        {
            var site = model.Sites[siteIndex];
            // An empty site adds no atoms and takes no index; BondCandidates skips the same sites
            // so the numbering stays aligned.
            if (site.Occupants.Count == 0)
                continue;

            // The element drawn is the occupant with the highest occupancy (the first one on a
            // tie); shares are listed only for mixed sites.
            var main = site.Occupants.MaxBy(o => o.Occupancy)!;
            IReadOnlyList<ElementShare>? shares = site.Occupants.Count > 1
                ? site.Occupants.Select(o => new ElementShare(o.Element, o.Occupancy)).ToList()
                : null;
            // The total of all occupants, so a site holding 0.6 and 0.3 shows 0.9.
            var occupancy = site.Occupants.Sum(o => o.Occupancy);

            // Without an anisotropic tensor, Uiso fills the three diagonal terms and the
            // off-diagonal terms are zero; one list is shared by every image of the site.
            IReadOnlyList<AtomDisplacement> displacements =
            [
                new AtomDisplacement(null, site.Uanis is null
                    ? new[] { site.Uiso, site.Uiso, site.Uiso, 0.0, 0.0, 0.0 }
                    : null)
            ];

            // Every symmetry image of the asymmetric-unit atom.
            var images = editor.GetSiteFreedom(model, siteIndex).Images;
            for (var imageIndex = 0; imageIndex < images.Count; imageIndex++)
            {
                // The index is taken before Add, so it equals the new atom's position.
                atomOf[(siteIndex, imageIndex)] = atoms.Count;
                atoms.Add(new CrystalAtom(site.Label, main.Element, images[imageIndex].X, images[imageIndex].Y, images[imageIndex].Z)
                {
                    Occupancy = occupancy,
                    Shares = shares,
                    SiteIndex = siteIndex,
                    SourceIndex = imageIndex,
                    Displacements = displacements,
                });
            }
        }

        var lattice = model.Lattice;
        return new CrystalStructure(
            SuiteSceneCell.ForLattice(lattice[0], lattice[1], lattice[2], lattice[3], lattice[4], lattice[5], LatticeName(model.SpaceGroupIndex)),
            atoms,
            SceneBonds(bonds, atomOf));
    }

    /// <summary>
    /// The unsigned cast turns a negative index into a large value, so it fails the bound check and
    /// yields null.
    /// </summary>
    private static string? LatticeName(int spaceGroupIndex) =>
        (uint)spaceGroupIndex < Symbols.SpaceGroups.Length ? Symbols.SpaceGroups[spaceGroupIndex].Lattice.ToString() : null;

    /// <summary>
    /// Symmetry-image atoms numbered exactly as <see cref="ToCrystalStructure"/> builds the scene,
    /// with per-image shifts; feeds the 3-D bond builder.
    /// </summary>
    public static IReadOnlyList<CrystalBond> BondCandidates(StructureModel model, IStructureEditor editor, CrystalStructure structure)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(editor);
        ArgumentNullException.ThrowIfNull(structure);

        var sites = new List<BondCandidateSite>();
        var atomIndex = 0;
        for (var i = 0; i < model.Sites.Count; i++)
        {
            var site = model.Sites[i];
            if (site.Occupants.Count == 0)
                continue;

            var main = site.Occupants.MaxBy(o => o.Occupancy)!;
            var images = editor.GetSiteFreedom(model, i).Images;
            // Continues the running counter: a site with 4 images after 6 atoms gets 6 to 9, all
            // with zero shift.
            var indices = Enumerable.Range(atomIndex, images.Count).ToArray();
            atomIndex += images.Count;
            sites.Add(new BondCandidateSite(
                site.Label,
                main.Element,
                images.Select(image => new[] { image.X, image.Y, image.Z }).ToArray(),
                indices,
                images.Select(_ => LatticeShift.Zero).ToArray()));
        }

        return ResultsStructureAdapter.BondCandidates(sites, structure);
    }

    private static List<CrystalBond> SceneBonds(IReadOnlyList<StructureBond>? bonds, Dictionary<(int Site, int Image), int> atomOf)
    {
        var scene = new List<CrystalBond>();
        if (bonds is null)
            return scene;

        var seen = new HashSet<(int, int, LatticeShift)>();
        foreach (var bond in bonds)
        {
            // A bond with an end that is not in the scene is skipped.
            if (!atomOf.TryGetValue((bond.A.Site, bond.A.Image), out var first) ||
                !atomOf.TryGetValue((bond.B.Site, bond.B.Image), out var second))
                continue;

            // The shift is B's cell translation relative to A's.
            var shift = new LatticeShift(
                bond.B.Ta - bond.A.Ta,
                bond.B.Tb - bond.A.Tb,
                bond.B.Tc - bond.A.Tc);
            // An atom bonded to itself in the same cell draws nothing.
            if (first == second && shift == LatticeShift.Zero)
                continue;
            // Key puts both directions of a bond into one form, so A to B with shift s and B to A
            // with −s are kept once.
            if (seen.Add(Key(first, second, shift)))
                scene.Add(new CrystalBond(first, second, shift));
        }
        return scene;
    }

    private static (int, int, LatticeShift) Key(int first, int second, LatticeShift shift)
    {
        // For example (5, 2, (1,0,0)) becomes (2, 5, (−1,0,0)).
        if (first < second || (first == second && Positive(shift)))
            return (first, second, shift);
        return (second, first, LatticeShift.Zero - shift);
    }

    /// <summary>
    /// Compares A, then B, then C by sign, and zero counts as positive, so s and −s give the same
    /// key when the two ends are one atom.
    /// </summary>
    private static bool Positive(LatticeShift s) =>
        s.A > 0 || (s.A == 0 && (s.B > 0 || (s.B == 0 && s.C >= 0)));
}
