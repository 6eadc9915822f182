/*
 * Holds the fixed catalog of crystal defect entries: each CrystalDefectItem pairs a DefectKind
 * with a display name, a group label, a description ending in citation text, the preset keys it
 * accepts and an integer, plus optional init properties for animation mechanism, per-preset cell
 * counts, a NearDistance value and a cube reason. Entries sit in several static lists. Each wider
 * list is built by concatenating narrower ones, up to ScreenModels with all twenty-two entries.
 * Lookups pick an entry by DefectKind from the static list, or by animation mechanism from the
 * animated lists. Two helpers supply a default void kind and a default radius ratio, and nothing
 * here changes any list or table after type initialization.
 */
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Objects.Crystallography.Defects;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// Static initializers run in textual order. Every static readonly field an entry uses (Metals and
/// the cell dictionaries) and every list fed to Concat must therefore stay declared above its first
/// use. Moving one below would put a null into an entry, or make Concat throw while the type
/// initializes.
/// </summary>
internal static class CrystalDefectCatalog
{
    /// <summary>
    /// Group labels passed as the third constructor argument. Entries in All use the first three,
    /// and every entry in the mechanism lists uses Mechanisms, whichever list it sits in.
    /// </summary>
    public const string PointDefects = "Point defects";
    public const string Dislocations = "Dislocations";
    public const string PlanarDefects = "Planar defects";
    public const string Mechanisms = "Mechanisms (animated)";

    /// <summary>
    /// Citation suffixes appended, after a space, to the end of descriptions. Several descriptions
    /// write their citations inline instead of using these constants.
    /// </summary>
    private const string Callister = "Callister and Rethwisch, Materials Science and Engineering: An Introduction, 10th ed., ch. 4.";
    private const string CallisterSlip = "Callister and Rethwisch, Materials Science and Engineering: An Introduction, 10th ed., ch. 7.";
    private const string CallisterDiffusion = "Callister and Rethwisch, Materials Science and Engineering: An Introduction, 10th ed., ch. 5.";
    private const string PorterDiffusion = "Porter, Easterling and Sherif, Phase Transformations in Metals and Alloys, ch. 2.";
    private const string HullBacon = "Hull and Bacon, Introduction to Dislocations, 5th ed.";
    private const string HullBaconGlide = "Hull and Bacon, Introduction to Dislocations, 5th ed., ch. 3.";
    private const string HullBaconInteraction = "Hull and Bacon, Introduction to Dislocations, 5th ed., ch. 4.";
    private const string HullBaconFcc = "Hull and Bacon, Introduction to Dislocations, 5th ed., ch. 5.";
    private const string HullBaconBoundary = "Hull and Bacon, Introduction to Dislocations, 5th ed., ch. 9.";

    /// <summary>
    /// Preset keys for the vacancy, the two substitutional entries and vacancy migration. The same
    /// array is passed to all four entries.
    /// </summary>
    private static readonly string[] Metals =
    {
        "Copper",
        "AlphaIron",
        "AlphaPolonium",
        "Magnesium"
    };

    /// <summary>
    /// Per-preset block cell count for the edge and screw entries of All. Keys match ordinally, so
    /// the case must match the preset key exactly. AlphaPolonium has no row here, although both
    /// entries accept it.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, int> CubicDislocationBlockCells =
        new Dictionary<string, int>(System.StringComparer.Ordinal)
        {
            ["Copper"] = 4,
            ["AlphaIron"] = 5
        };

    /// <summary>
    /// Three counts per preset key, shared by the edge dislocation, edge glide and both rigid-slip
    /// entries. Every preset those entries accept has a row: edge takes all three, and the others
    /// take only AlphaPolonium.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DefectCellCounts> EdgeCells =
        new Dictionary<string, DefectCellCounts>(System.StringComparer.Ordinal)
        {
            ["AlphaPolonium"] = new(20, 20, 3),
            ["Copper"] = new(10, 10, 4),
            ["AlphaIron"] = new(14, 14, 4)
        };

    /// <summary>
    /// Only AlphaPolonium has a row, which is the one preset the annihilation entry accepts.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DefectCellCounts> AnnihilationCells =
        new Dictionary<string, DefectCellCounts>(System.StringComparer.Ordinal)
        {
            ["AlphaPolonium"] = new(20, 20, 4)
        };

    /// <summary>
    /// Shared by the screw dislocation and screw glide entries. Only AlphaPolonium has a row, while
    /// the screw dislocation entry also accepts Copper and AlphaIron.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DefectCellCounts> ScrewCells =
        new Dictionary<string, DefectCellCounts>(System.StringComparer.Ordinal)
        {
            ["AlphaPolonium"] = new(20, 20, 4)
        };

    /// <summary>
    /// Reason texts, written in Portuguese unlike the English descriptions, are assigned to
    /// CubeReason. PointCubeReason is shared by seven entries and PlanarCubeReason by six, while
    /// each of the other three is used by one entry.
    /// </summary>
    private const string ScrewCubeReason =
        "Cobre e ferro alfa no cubo: a linha da helice e [1-10] no cfc (0 em c) e [111] no ccc (0,58 nos tres eixos), entao nenhum eixo da cela fica ao longo da linha e nenhum so repete.";

    private const string DissociationCubeReason =
        "Bloco de antes: a fita da prata (78,1 A) pede 17 x 17 x 3 celas, 3468 atomos, acima do teto de 3000; a macla com 8 camadas pede 5 celas em c. O bloco de antes cresce com a fita e com os planos das parciais (308 a 924 atomos).";

    private const string PointCubeReason =
        "Campo radial em volta do sitio ou do vao (e passeio em qualquer direcao nas migracoes): nenhum eixo da cela so repete, no cubico e no hc; no cubico o cubo da meia largura N ja e o prisma 2N x 2N x 2N.";

    private const string PlanarCubeReason =
        "Camadas {111} do cfc e do L1_2, (0001) do hc ou {110} do B2, no referencial do empilhamento: o prisma da cela cortaria as camadas em secoes obliquas.";

    private const string BoundaryCubeReason =
        "O bloco sai do angulo e do numero de linhas (2,5 m + 2 celas em x, N m / 2 + 3 em y, duas camadas em z); com celas fixas ele nao cresceria com a parede.";

    /// <summary>
    /// NearDistance shared by edge glide and both rigid-slip entries, so the comparison entry and
    /// its two standalone halves cannot drift apart.
    /// </summary>
    private const double EdgeGlideNearDistance = 6.0;

    /// <summary>
    /// The static defect entries, listed group by group. Each DefectKind appears here exactly once,
    /// which Of relies on.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> All { get; } =
    [
        new CrystalDefectItem(
            DefectKind.Vacancy,
            "Vacancy",
            PointDefects,
            "A vacancy is a lattice site that should hold an atom but is empty. Every crystal above absolute zero holds vacancies in equilibrium, and their fraction grows as exp(-Q_v / kT). They are the carriers of substitutional diffusion. The neighbours can be drawn relaxed toward the empty site; that relaxation is illustrative. " + Callister,
            Metals,
            3)
        {
            // Point-defect entries set only CubeReason, with no PresetCells or PresetBlockCells.
            CubeReason = PointCubeReason
        },
        new CrystalDefectItem(
            DefectKind.SubstitutionalLarger,
            "Substitutional atom, larger",
            PointDefects,
            "A solute atom takes the place of a host atom. A solute larger than the host pushes its neighbours away and leaves the region around it in compression. Wide solubility needs similar radii (within about 15%), the same crystal structure, similar electronegativity and valence (the Hume-Rothery rules). The displacement field drawn here is the illustrative one of a rigid sphere in an isotropic medium. " + Callister,
            Metals,
            3)
        {
            CubeReason = PointCubeReason
        },
        new CrystalDefectItem(
            DefectKind.SubstitutionalSmaller,
            "Substitutional atom, smaller",
            PointDefects,
            "A solute atom smaller than the host takes the place of a host atom and pulls its neighbours in, leaving the region around it in tension. The size misfit is what hardens a solid solution: the strain field of the solute interacts with the field of moving dislocations. The displacement field drawn here is illustrative. " + Callister,
            Metals,
            3)
        {
            CubeReason = PointCubeReason
        },
        new CrystalDefectItem(
            DefectKind.Interstitial,
            "Interstitial atom",
            PointDefects,
            "A small atom (carbon, nitrogen, hydrogen) sits in a void between the host atoms instead of on a lattice site, as carbon in the octahedral void of ferrite. The atom is larger than the void and pushes its neighbours out, which is why the solubility of carbon in ferrite is so low. The cell needs its voids (Va): choose a preset with voids. The displacement field drawn here is illustrative. " + Callister,
            new[]
            {
                "AlphaIronVoids",
                "CopperVoids",
                "MagnesiumVoids",
                "AlphaPoloniumVoids"
            },
            4)
        {
            // Only the ...Voids preset keys are accepted here. DefaultVoidKind maps
            // AlphaPoloniumVoids to cubic and the other three to octahedral.
            CubeReason = PointCubeReason
        },
        new CrystalDefectItem(
            DefectKind.SelfInterstitial,
            "Self-interstitial (dumbbell)",
            PointDefects,
            "An extra atom of the host itself does not sit alone in a void: it shares one lattice site with the atom already there, and the pair, a dumbbell, straddles the site. In face-centred cubic metals the dumbbell lies along <100>, in body-centred cubic metals along <110>. Self-interstitials are made in pairs with vacancies by irradiation, and they move far faster than vacancies. The separation of the pair and the outward push of the neighbours drawn here are illustrative. Ehrhart et al., in Physics of Radiation Effects in Crystals, 1986, ch. 1; Was, Fundamentals of Radiation Materials Science, 2nd ed., ch. 4.",
            new[]
            {
                "Copper",
                "AlphaIron"
            },
            4)
        {
            // Uses its own two presets rather than Metals, so AlphaPolonium and Magnesium are left
            // out.
            CubeReason = PointCubeReason
        },
        new CrystalDefectItem(
            DefectKind.EdgeDislocation,
            "Edge dislocation",
            Dislocations,
            "An extra half-plane of atoms ends inside the crystal, and the edge of that half-plane is the dislocation line, marked with the symbol ⊥. The Burgers vector b is perpendicular to the line. The Burgers circuit closes around the line in the deformed crystal; the same steps in the perfect crystal fail to close by b (FS/RH convention). Above the glide plane the lattice is in compression, below it in tension. This is a perfect dislocation, not dissociated: b = a[100] in the simple cubic cell, a/2<110> on {111} in the face-centred cubic cell (the extra half-plane is two {220} planes) and a/2<111> on {110} in the body-centred cubic cell. " + Callister + " " + HullBacon,
            new[] { "AlphaPolonium", "Copper", "AlphaIron" },
            6)
        {
            // The two dislocation entries in All take both cell tables. Copper and AlphaIron get a
            // block count from the first table, while AlphaPolonium gets its counts only from the
            // per-kind table.
            PresetBlockCells = CubicDislocationBlockCells,
            PresetCells = EdgeCells
        },
        new CrystalDefectItem(
            DefectKind.ScrewDislocation,
            "Screw dislocation",
            Dislocations,
            "The planes of atoms around the line form a helical ramp: one turn around the line moves one plane along it. The Burgers vector b is parallel to the line. Look along the line to see the spiral, and follow the Burgers circuit, whose closure failure in the perfect crystal is b. This is a perfect dislocation, not dissociated: b = a[100] in the simple cubic cell, a/2<110> in the face-centred cubic cell and a/2<111> in the body-centred cubic cell. " + Callister + " " + HullBacon,
            new[] { "AlphaPolonium", "Copper", "AlphaIron" },
            6)
        {
            // Alongside its tables, the screw entry sets ScrewCubeReason. ScrewCells has no row
            // for Copper or AlphaIron, the two presets that do have a block count.
            PresetBlockCells = CubicDislocationBlockCells,
            PresetCells = ScrewCells,
            CubeReason = ScrewCubeReason
        },
        new CrystalDefectItem(
            DefectKind.TwinBoundary,
            "Twin boundary",
            PlanarDefects,
            "A twin boundary is a mirror plane: the atoms on one side are the mirror image of those on the other. In a face-centred cubic crystal the close-packed {111} stacking ABCABC reverses to CBACBA at the boundary. Twins form by deformation or during annealing. The boundary is drawn without relaxation. " + Callister,
            new[] { "Copper" },
            4)
        {
            // Planar entries set only CubeReason. They accept Copper, Magnesium or the two alloy
            // presets, never Metals.
            CubeReason = PlanarCubeReason
        },
        new CrystalDefectItem(
            DefectKind.IntrinsicStackingFault,
            "Intrinsic stacking fault",
            PlanarDefects,
            "In a face-centred cubic crystal the close-packed {111} layers stack as ABCABC. An intrinsic stacking fault removes one layer, giving ABCAB|ABC: the two layers around the fault have the hexagonal stacking (hcp). Stacking faults bound the partial dislocations into which a perfect dislocation dissociates. The fault is drawn without relaxation. " + Callister + " " + HullBacon,
            new[] { "Copper" },
            4)
        {
            CubeReason = PlanarCubeReason
        },
        new CrystalDefectItem(
            DefectKind.ExtrinsicStackingFault,
            "Extrinsic stacking fault",
            PlanarDefects,
            "An extrinsic stacking fault inserts one extra close-packed {111} layer into the ABCABC stacking of a face-centred cubic crystal, giving ABCA|C|BCA: two layers, one on each side of the inserted one, have the hexagonal stacking (hcp). It forms when interstitials condense into a disc between the planes, as the vacancies of an intrinsic fault condense into a missing layer. The fault is drawn by inserting the layer and moving the layers above up, without relaxation. Hull and Bacon, Introduction to Dislocations, 5th ed. Hirth and Lothe, Theory of Dislocations, 2nd ed., ch. 10.",
            new[] { "Copper" },
            4)
        {
            CubeReason = PlanarCubeReason
        },
        new CrystalDefectItem(
            DefectKind.I1StackingFault,
            "I1 stacking fault (hcp)",
            PlanarDefects,
            "In a hexagonal close-packed crystal the basal (0001) layers stack as ABAB. The I1 intrinsic fault removes one basal layer and slips the crystal above by 1/3<1-100>, which turns B into C and A into B: ...ABAB|CBCB... The B layer below the fault lies between an A and a C layer, so it has the face-centred cubic stacking (fcc). I1 is the basal fault of lowest energy; it forms when a disc of vacancies on the basal plane collapses and shears. The fault is drawn without relaxation. Hull and Bacon, Introduction to Dislocations, 5th ed. Hirth and Lothe, Theory of Dislocations, 2nd ed., ch. 11.",
            new[] { "Magnesium" },
            4)
        {
            CubeReason = PlanarCubeReason
        },
        new CrystalDefectItem(
            DefectKind.AntiphaseBoundary,
            "Antiphase boundary",
            PlanarDefects,
            "In an ordered alloy each species has its own sublattice. Across an antiphase boundary the order is shifted by a fault vector R: the positions stay where they are, but the species swap, and bonds across the plane join atoms of the same kind (wrong bonds, drawn in red). Examples are beta-brass (CuZn, B2) and Cu3Au (L1_2). Hull and Bacon, Introduction to Dislocations, 5th ed.",
            new[] { "CuZn", "Cu3Au" },
            4)
        {
            CubeReason = PlanarCubeReason
        }
    ];

    /// <summary>
    /// Two glide entries that reuse the EdgeDislocation and ScrewDislocation kinds, so Of never
    /// returns them. OfMechanism searches this list first.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> AnimatedMechanisms { get; } =
    [
        new CrystalDefectItem(
            DefectKind.EdgeDislocation,
            "Edge dislocation glide",
            Mechanisms,
            "A shear stress τ on the glide plane pushes the edge line through the crystal. The line moves parallel to its Burgers vector b: at each step one row of bonds below the extra half-plane breaks and joins the next column, so the half-plane moves by one spacing without any plane of atoms moving as a whole. When the line leaves the block, the top half has slipped by b over the bottom half and a step of b is left on the surface. This is why plastic flow needs far less stress than shearing a perfect crystal at once. " + CallisterSlip + " " + HullBaconGlide,
            new[] { "AlphaPolonium" },
            6)
        {
            // Shares EdgeCells and EdgeGlideNearDistance with the two rigid-slip entries in
            // ContinuationModels.
            Mechanism = DefectAnimationKind.EdgeGlide,
            PresetCells = EdgeCells,
            NearDistance = EdgeGlideNearDistance
        },
        new CrystalDefectItem(
            DefectKind.ScrewDislocation,
            "Screw dislocation glide",
            Mechanisms,
            "The same shear stress τ moves a screw line, but the line moves perpendicular to its Burgers vector b, which lies along the line. Behind the line the top half has slipped by b along the line; ahead of it nothing has slipped yet. When the line has crossed the block the result is the same as for the edge line, a slip of b, with the step on the faces perpendicular to b. A screw line is not tied to one glide plane, which lets it cross slip. " + CallisterSlip + " " + HullBaconGlide,
            new[] { "AlphaPolonium" },
            6)
        {
            // Sets no NearDistance, unlike edge glide, and takes its counts from ScrewCells.
            Mechanism = DefectAnimationKind.ScrewGlide,
            PresetCells = ScrewCells
        }
    ];

    /// <summary>
    /// Fourteen items: the twelve static entries followed by the two glide entries. ToArray fixes
    /// the combined array once, during type initialization.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> Choices { get; } =
        All.Concat(AnimatedMechanisms).ToArray();

    /// <summary>
    /// Two more mechanism entries, both of kind EdgeDislocation, told apart from the other lists
    /// only by their Mechanism value.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> AnimatedModels { get; } =
    [
        new CrystalDefectItem(
            DefectKind.EdgeDislocation,
            "Dislocation annihilation",
            Mechanisms,
            "Two dislocations of opposite sign on the same glide plane attract each other. Their stress fields add, and as they come together the extra half-plane of one fills the missing half-plane of the other; for two screw lines the two helical ramps of opposite hand cancel. When they meet, both disappear and the crystal is perfect again, with the elastic energy of the pair released. Annihilation is how dislocations are removed in recovery. The paths are given, not computed from the forces between the lines. " + HullBaconInteraction,
            new[] { "AlphaPolonium" },
            6)
        {
            // Mechanism is the value OfMechanism matches. DefectKind stays EdgeDislocation, so Of
            // cannot reach this entry.
            Mechanism = DefectAnimationKind.Annihilation,
            PresetCells = AnnihilationCells
        },
        new CrystalDefectItem(
            DefectKind.EdgeDislocation,
            "Dissociation, stacking fault and twin",
            Mechanisms,
            "In a face-centred cubic metal a perfect dislocation b = a/2[1-10] on (111) splits into two Shockley partials, a/6[2-1-1] + a/6[1-21], because the energy, proportional to b², goes down (Frank's rule). The partials repel each other and move apart; between them the stacking ABCABC turns into an intrinsic stacking fault, whose energy per area γ pulls them back. They stop at the equilibrium width d, wide in silver (low γ) and narrow in aluminium (high γ). Choose a metal to see the width change. Choose a later stage to follow the partials further: two Shockley partials on neighbouring planes leave an extrinsic stacking fault, and one partial on each successive plane turns the crystal into a twin. The paths are given, not computed from the forces between the lines. " + HullBaconFcc,
            new[] { "Copper" },
            4)
        {
            // Sets CubeReason but no cell tables, and accepts only Copper.
            Mechanism = DefectAnimationKind.Dissociation,
            CubeReason = DissociationCubeReason
        }
    ];

    /// <summary>
    /// Sixteen items: Choices followed by the annihilation and dissociation entries.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> ScreenChoices { get; } = Choices.Concat(AnimatedModels).ToArray();

    /// <summary>
    /// Five further mechanism entries. Two share RigidSlip and are told apart only by ComparesWith,
    /// which both OfMechanism and ComparisonOf test.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> ContinuationModels { get; } =
    [
        new CrystalDefectItem(
            DefectKind.EdgeDislocation,
            "Rigid slip (no dislocation)",
            Mechanisms,
            "Without a dislocation, the top half of the crystal has to slide over the bottom half all at once. Every bond across the slip plane stretches at the same time, and all of them break together halfway, when each top atom sits midway between two sites below. The stress this needs is the theoretical shear strength: Frenkel's estimate, about G/2π, is thousands of times the stress at which real crystals start to flow, and refined estimates, G/10 to G/30, are still hundreds of times it. The end state, a slip of b, is the same as after an edge line has crossed the block. " + CallisterSlip + " " + HullBacon,
            new[] { "AlphaPolonium" },
            6)
        {
            // ComparesWith stays null, so this is the entry OfMechanism(RigidSlip) returns.
            Mechanism = DefectAnimationKind.RigidSlip,
            PresetCells = EdgeCells,
            NearDistance = EdgeGlideNearDistance
        },
        new CrystalDefectItem(
            DefectKind.EdgeDislocation,
            "Rigid slip and edge glide",
            Mechanisms,
            "The rigid slip and the glide of an edge line, side by side and frame by frame. Both end with the top half slipped by b over the bottom half. In the rigid slip the whole plane of bonds stretches and breaks at once; in the glide one row of bonds breaks at a time, as the line passes. The end state is the same, the stress needed is not: this is why plastic flow happens at stresses far below the theoretical shear strength. " + CallisterSlip + " " + HullBaconGlide,
            new[] { "AlphaPolonium" },
            6)
        {
            // Setting ComparesWith makes OfMechanism skip this entry and ComparisonOf(RigidSlip)
            // return it. ComparisonOf(EdgeGlide) still gives null, because the match is on
            // Mechanism, not on ComparesWith.
            Mechanism = DefectAnimationKind.RigidSlip,
            ComparesWith = DefectAnimationKind.EdgeGlide,
            PresetCells = EdgeCells,
            NearDistance = EdgeGlideNearDistance
        },
        new CrystalDefectItem(
            DefectKind.Vacancy,
            "Vacancy migration",
            Mechanisms,
            "A vacancy moves when a neighbouring atom jumps into it: the atom and the empty site swap places, one jump at a time. Each jump pushes the atom through the gap between its other neighbours, which costs the migration energy, so the jump rate grows as exp(-Q_m / kT). With no driving force the jumps go in random directions, a random walk, and the diffusion of the atoms is the sum of many such jumps. Choose the number of jumps and the seed of the walk: the same seed gives the same walk. " + CallisterDiffusion,
            Metals,
            4)
        {
            Mechanism = DefectAnimationKind.VacancyMigration,
            CubeReason = PointCubeReason
        },
        new CrystalDefectItem(
            DefectKind.Interstitial,
            "Interstitial migration",
            Mechanisms,
            "A small interstitial atom, as carbon in ferrite, moves by jumping from its void to a neighbouring void of the same kind, squeezing between the host atoms on the way, which relax around it. It needs no vacancy next to it, so interstitial diffusion is far faster than substitutional diffusion. The jumps go in random directions; choose the number of jumps and the seed of the walk. The cell needs its voids (Va): choose a preset with voids. The displacement field drawn here is illustrative. " + CallisterDiffusion + " " + PorterDiffusion,
            new[]
            {
                "AlphaIronVoids",
                "CopperVoids",
                "MagnesiumVoids",
                "AlphaPoloniumVoids"
            },
            3)
        {
            // Accepts the same ...Voids presets as the static interstitial entry, so
            // DefaultVoidKind covers every key it can receive.
            Mechanism = DefectAnimationKind.InterstitialMigration,
            CubeReason = PointCubeReason
        },
        new CrystalDefectItem(
            DefectKind.TwinBoundary,
            "Twinning by shear",
            Mechanisms,
            "A shear stress on a {111} plane of a face-centred cubic crystal makes a twin grow one layer at a time. Each layer above the twin plane slides by a/6<112> over the one below it, so the layers above move with it; the stacking ABCABC turns into the mirror stacking CBACBA, and the twin boundary moves up one layer at each step. The top part of the block ends sheared by 1/√2 and is the mirror image of the bottom part, the same twin as the twin boundary in the list. The layers are drawn sliding rigidly, without relaxation. " + CallisterSlip,
            new[] { "Copper" },
            4)
        {
            // Kind TwinBoundary, so Of(TwinBoundary) returns the static twin entry, not this one.
            // It shares PlanarCubeReason with the planar entries.
            Mechanism = DefectAnimationKind.TwinShear,
            CubeReason = PlanarCubeReason
        }
    ];

    /// <summary>
    /// Twenty-one items: ScreenChoices followed by the five continuation models.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> AllScreenChoices { get; } =
        ScreenChoices.Concat(ContinuationModels).ToArray();

    /// <summary>
    /// A single entry, the only one with BoundaryCubeReason and the LowAngleWall mechanism.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> BoundaryModels { get; } =
    [
        new CrystalDefectItem(
            DefectKind.EdgeDislocation,
            "Low-angle boundary by dislocation alignment",
            Mechanisms,
            "Edge dislocations of the same sign on parallel glide planes settle one above the other, in a column. A column of edge lines with Burgers vector b, a distance D apart, is a low-angle tilt boundary: it joins two grains rotated by θ = b/D. In a long wall the stress fields of the lines cancel beyond a distance of about D, so the wall stores less energy than the same lines scattered; this is how recovery forms subgrains (polygonization). Choose the angle, which sets D, the number of lines and the seed of their starting positions. The paths are given, not computed from the forces between the lines. Read and Shockley, Phys. Rev. 78, 275 (1950); " + HullBaconBoundary,
            new[] { "AlphaPolonium" },
            6)
        {
            // No cell tables are set. OfMechanism reaches this entry only after the three earlier
            // mechanism lists fail to match.
            Mechanism = DefectAnimationKind.LowAngleWall,
            CubeReason = BoundaryCubeReason
        }
    ];

    /// <summary>
    /// All twenty-two entries, in the order All, glide mechanisms, animated models, continuation
    /// models, boundary model.
    /// </summary>
    public static IReadOnlyList<CrystalDefectItem> ScreenModels { get; } =
        AllScreenChoices.Concat(BoundaryModels).ToArray();

    /// <summary>
    /// Searches the four mechanism lists in order and returns the first entry whose Mechanism
    /// matches and whose ComparesWith is null. For RigidSlip, the comparison entry is skipped and
    /// the standalone rigid slip is returned. First throws InvalidOperationException when nothing
    /// matches. The Concat chain is rebuilt on each call.
    /// </summary>
    public static CrystalDefectItem OfMechanism(DefectAnimationKind mechanism) =>
        AnimatedMechanisms.Concat(AnimatedModels).Concat(ContinuationModels).Concat(BoundaryModels)
            .First(d => d.Mechanism == mechanism && d.ComparesWith == null);

    /// <summary>
    /// Returns the side-by-side entry for a mechanism, or null. Only ContinuationModels is
    /// searched, and only RigidSlip has such an entry there, so any other mechanism gives null.
    /// </summary>
    public static CrystalDefectItem ComparisonOf(DefectAnimationKind mechanism) =>
        ContinuationModels.FirstOrDefault(d => d.Mechanism == mechanism && d.ComparesWith != null);

    /// <summary>
    /// Void kind names. DefaultVoidKind returns only cubic or octahedral, never tetrahedral.
    /// </summary>
    public static IReadOnlyList<string> VoidKinds { get; } = ["octahedral", "tetrahedral", "cubic"];

    /// <summary>
    /// Searches only All, where each kind appears once. The static entry is returned even for kinds
    /// that mechanism entries also use: EdgeDislocation gives the plain edge entry, not glide or
    /// annihilation. First throws InvalidOperationException for a kind missing from All.
    /// </summary>
    public static CrystalDefectItem Of(DefectKind kind) => All.First(d => d.Kind == kind);

    /// <summary>
    /// Ordinal, case-sensitive comparison. Only the exact key AlphaPoloniumVoids gives cubic. Any
    /// other key gives octahedral, including null, a differently cased key or a key without voids.
    /// </summary>
    public static string DefaultVoidKind(string presetKey) =>
        string.Equals(presetKey, "AlphaPoloniumVoids", System.StringComparison.Ordinal)
            ? "cubic"
            : "octahedral";

    /// <summary>
    /// SubstitutionalSmaller gives 0.85, which is 0.15 below one. Every other kind,
    /// SubstitutionalLarger included, gives 1.15, the same step above one.
    /// </summary>
    public static double DefaultRadiusRatio(DefectKind kind) =>
        kind == DefectKind.SubstitutionalSmaller ? 0.85 : 1.15;
}
