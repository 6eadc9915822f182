/*
 * Reads CIF text into DBCrystal records, writes the Cell inscription from them, and parses that
 * text back into an engine Cell. The checks cover space group, multiplicities, Wyckoff letters and
 * density. The data flows CIF, then DBCrystallographic, then WriteCellSin text, then
 * PelreniaTextServices.GetObjects, then Cell.PreCalculateNode. Further tests cover shared-position
 * sites, multi-block files and the face-centred-to-primitive setting transformation.
 */
using Pelrenia.CIF;
using Pelrenia.Crystallography;
using Pelrenia.Objects;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;

namespace Brivirel.Tests.CIF;

public class CifReadTests
{
    /// <summary>
    /// Reuses the corundum CIF text defined in MyCrystalsTests so that both test classes read the
    /// same file.
    /// </summary>
    private const string Corundum = Brivirel.Tests.Library.MyCrystalsTests.Corundum;

    [Fact]
    public void CorundumCifGivesItsCellAndExpandsToThirtyAtoms()
    {
        var crystals = new List<DBCrystal>();
        CifMethods.GetCrystalInfoFromCIF(Corundum, crystals);
        // Assert.Single also checks that the single data block yields exactly one crystal.
        DBCrystallographic read = Assert.Single(crystals).DBCrystallographic;

        Assert.Equal("R -3 c:H", Symbols.SpaceGroups[read.SpaceGroupIndex].HermannMauguin);
        // Lattice order is a, b, c, alpha, beta, gamma.
        Assert.Equal([4.7589, 4.7589, 12.991, 90, 90, 120], read.Lattice);
        Assert.Equal(["Al1", "O1"], read.DBAtoms.Select(a => a.Label));

        // The Cell text the file gives, read back as the engine's Cell.
        string text = CifMethods.WriteCellSin(read, "", "", "corundum", false, "Al2 O3");
        // For this hexagonal cell the Cell line carries only a and c after the space group.
        Assert.Contains("Cell \"R -3 c:H\" 4.7589 12.991", text);
        // GetObjects takes the text by ref, so the local copy is passed. Only the Cell object is
        // kept from what it returns.
        Cell cell = new(new PelreniaTextServices().GetObjects(ref text, new Pools()).Single(o => o.ObjectClass == "Cell"));
        // The atoms must be expanded by PreCalculateNode before multiplicity, Wyckoff letter or
        // density can be read. Here 12 Al plus 18 O gives the 30 atoms in the test name.
        cell.PreCalculateNode();
        Assert.Equal([12, 18], cell.Atoms.Select(a => a.Multiplicity));
        Assert.Equal(['c', 'e'], cell.Atoms.Select(a => a.Wyckoff.Letter));
        // Density is compared to two decimals.
        Assert.Equal(3.99, cell.CalculeDensity(), 2);
    }

    [Fact]
    public void WyckoffCellTextNamesFreeParametersAndTiesSymmetricUanis()
    {
        var crystals = new List<DBCrystal>();
        CifMethods.GetCrystalInfoFromCIF(Corundum, crystals);
        DBCrystallographic read = crystals[0].DBCrystallographic;

        // The true flag selects the Wyckoff form. Each fixed coordinate is written as a number and
        // each free one as a named parameter, such as zAl for Al on (0, 0, z) and xO for O on (x,
        // 0, 1/4).
        string text = CifMethods.WriteCellSin(read, "", "", "corundum", true, "Al2 O3");
        Assert.Contains("Al3+ \"Al1\" 0 0 (zAl = 0.35216) 1 0.003", text);
        Assert.Contains("O2- \"O1\" (xO = 0.30624) 0 1/4 1 0.0033", text);
        Cell cell = new(new PelreniaTextServices().GetObjects(ref text, new Pools()).Single(o => o.ObjectClass == "Cell"));
        cell.PreCalculateNode();
        Assert.Equal([12, 18], cell.Atoms.Select(a => a.Multiplicity));
        // The named parameter zAl is read back as the atom's Z coordinate.
        Assert.Equal(0.35216, cell.Atoms[0].Z);
    }

    [Fact]
    public void AtomsSharingAPositionBecomeOneSiteOfTheirFractions()
    {
        // Mg and Fe sit on the same origin position with occupancies 0.6 and 0.4, so the writer
        // must merge them.
        const string magnesiowustite = """
            data_mw
            _cell_length_a 4.25
            _cell_length_b 4.25
            _cell_length_c 4.25
            _cell_angle_alpha 90
            _cell_angle_beta 90
            _cell_angle_gamma 90
            _symmetry_space_group_name_H-M 'F m -3 m'
            loop_
            _atom_site_label
            _atom_site_type_symbol
            _atom_site_fract_x
            _atom_site_fract_y
            _atom_site_fract_z
            _atom_site_occupancy
            _atom_site_U_iso_or_equiv
            Mg1 Mg 0 0 0 0.6 0.01
            Fe1 Fe 0 0 0 0.4 0.01
            O1 O 0.5 0.5 0.5 1 0.01
            """;
        var crystals = new List<DBCrystal>();
        CifMethods.GetCrystalInfoFromCIF(magnesiowustite, crystals);
        string text = CifMethods.WriteCellSin(crystals[0].DBCrystallographic, "", "", "mw", false, "Mg0.6 Fe0.4 O");
        // The shared position is written as a Site line, with the elements below it.
        Assert.Contains("\tSite ", text);

        Cell cell = new(new PelreniaTextServices().GetObjects(ref text, new Pools()).Single(o => o.ObjectClass == "Cell"));
        cell.PreCalculateNode();
        AtomBase site = cell.Atoms.Single(a => a.IsSite);
        // Rounding to 9 digits removes floating-point noise from the fractions.
        Assert.Equal([0.6, 0.4], site.Elements.Select(e => System.Math.Round(e.Fraction, 9)));
        // Four formula units fill the F cell. The molar mass sum times the atomic mass unit in
        // 1e-24 g, divided by a³ in Å³, gives g/cm³.
        Assert.Equal(4 * (0.6 * 24.305 + 0.4 * 55.845 + 15.999) * 1.66053906660 / (4.25 * 4.25 * 4.25), cell.CalculeDensity(), 9);
    }

    [Fact]
    public void EachStructureBlockOfAFileGivesItsOwnCrystal()
    {
        // The data_global block has no cell or atoms, so only the two structure blocks should
        // become crystals.
        const string twoStructures = """
            data_global
            _journal_name_full 'Journal of Test Structures'
            data_halite
            _cell_length_a 5.64
            _cell_length_b 5.64
            _cell_length_c 5.64
            _cell_angle_alpha 90
            _cell_angle_beta 90
            _cell_angle_gamma 90
            _symmetry_space_group_name_H-M 'F m -3 m'
            loop_
            _atom_site_label
            _atom_site_type_symbol
            _atom_site_fract_x
            _atom_site_fract_y
            _atom_site_fract_z
            Na1 Na 0 0 0
            Cl1 Cl 0.5 0.5 0.5
            data_periclase
            _cell_length_a 4.21
            _cell_length_b 4.21
            _cell_length_c 4.21
            _cell_angle_alpha 90
            _cell_angle_beta 90
            _cell_angle_gamma 90
            _symmetry_space_group_name_H-M 'F m -3 m'
            loop_
            _atom_site_label
            _atom_site_type_symbol
            _atom_site_fract_x
            _atom_site_fract_y
            _atom_site_fract_z
            Mg1 Mg 0 0 0
            O1 O 0.5 0.5 0.5
            """;
        var crystals = new List<DBCrystal>();

        // The call returns an empty collection for this file while adding one crystal per
        // structure block, in file order.
        Assert.Empty(CifMethods.GetCrystalInfoFromCIF(twoStructures, crystals));
        Assert.Equal([5.64, 4.21], crystals.Select(c => c.DBCrystallographic.Lattice[0]));
        Assert.Equal(["Na1", "Cl1", "Mg1", "O1"], crystals.SelectMany(c => c.DBCrystallographic.DBAtoms.Select(a => a.Label)));
    }

    [Fact]
    public void FaceCentredCellToItsPrimitiveRhombohedralSetting()
    {
        // Each row gives a new axis in terms of a, b, c, so a' = (b + c)/2 and so on, as the Text
        // assertion below spells out.
        double[,] p = { { 0, 0.5, 0.5 }, { 0.5, 0, 0.5 }, { 0.5, 0.5, 0 } };
        // The metric tensor of a 4 Å cube is diagonal with 16 on each entry before the
        // transformation.
        double[,] g = SettingTransformation.TransformMetric(global::Pelrenia.Math.CrystallographyMethods.MetricArray([4, 4, 4, 90, 90, 90]), p);

        // a' = (0, 2, 2) Å, so |a'|² = 8.
        Assert.Equal(8, g[0, 0], 9);      // a' = a/√2
        // a'·b' = (0,2,2)·(2,0,2) = 4, and 4/8 gives the cosine.
        Assert.Equal(4, g[0, 1], 9);      // cos α' = 1/2: α' = 60°
        // The determinant of the metric is V'². V = 64 Å³ and V' = 16 Å³, so the determinant is
        // 256.
        Assert.Equal(16 * 16, SettingTransformation.Determinant(g), 9);   // V' = V/4
        // Every row of p sums to 1, so a point on the body diagonal maps onto itself.
        Assert.Equal([0.25, 0.25, 0.25], SettingTransformation.TransformCoordinates(p, [0, 0, 0], [0.25, 0.25, 0.25]));
        // Indices transform with the same rows, and each row sums to 1, so (1,1,1) stays (1,1,1).
        Assert.Equal([1, 1, 1], SettingTransformation.TransformIndices(p, 1, 1, 1));
        // The setting is written as the three axis expressions, then the origin shift after a
        // semicolon.
        Assert.Equal("1/2b+1/2c,1/2a+1/2c,1/2a+1/2b;0,0,0", SettingTransformation.Text(p, [0, 0, 0]));
    }
}
