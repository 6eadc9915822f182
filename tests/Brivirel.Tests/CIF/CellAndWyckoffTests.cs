using Pelrenia.Crystallography;
using Pelrenia.Objects;
using Pelrenia.Objects.AllCarriers;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;

namespace Brivirel.Tests.CIF;

public class CellAndWyckoffTests
{
    private static Cell ReadCell(string text, double dMin)
    {
        var pools = new Pools();
        ObjectFields fields = new PelreniaTextServices().GetObjects(ref text, pools).Single(o => o.ObjectClass == "Cell");
        var cell = new Cell(fields);
        cell.PreCalculateNode();
        var carrier = new CarrierExperimental();
        carrier.carrierCalc.dMin = dMin;
        carrier.carrierCalc.dMax = 1000;
        cell.PreCalcule(carrier);
        return cell;
    }

    [Fact]
    public void RockSaltCellExpandsAtomsAndListsItsReflections()
    {
        Cell cell = ReadCell("Cell \"F m -3 m\" 5.64\n\tZ 4\n\tNa 0 0 0 1 0.01\n\tCl \"Cl1\" 0.5 0.5 0.5 1 0.01\n", 1.2);

        Assert.Equal(225, cell.SpaceGroup.ITCNumber);
        Assert.Equal(4, cell.Z);
        Assert.Equal([4, 4], cell.Atoms.Select(a => a.Multiplicity));
        Assert.Equal(['a', 'b'], cell.Atoms.Select(a => a.Wyckoff.Letter));
        Assert.Equal(5.64 * 5.64 * 5.64, cell.GetVolume(), 6);
        Assert.Equal(2.164, cell.CalculeDensity(), 3);

        List<ReflectionHKL> reflections = [.. cell.Reflections.Values];
        // F-centring leaves only h, k, l all even or all odd: 111, 200, 220, 311, 222, 400, 331, 420.
        Assert.Equal(["111", "200", "220", "311", "222", "400", "331", "420"], reflections.Select(r => $"{r.H}{r.K}{r.L}"));
        Assert.Equal([8, 6, 12, 24, 8, 6, 24, 24], reflections.Select(r => r.Multiplicity));
        Assert.Equal(2.82, reflections[1].D, 6);
        // Na and Cl scatter in phase for even reflections, against each other for odd ones.
        Assert.True(reflections[1].F2 > 10 * reflections[0].F2);

        var results = new ResultsCell();
        cell.GetResults(results, new CarrierExperimental(), new CarrierPhase());
        Assert.Equal("Cl1", results.Atoms[1].Label);
        Assert.Equal(192, results.SymmetryOperations.Count);
    }

    [Fact]
    public void UanisScattersByItsOrientationAtEachImage()
    {
        // U11 = U22 = U33 with no cross terms is the isotropic Uiso; an elongated U damps
        // reflections along its long axis more than across it.
        Cell Of(string displacement) => ReadCell("Cell \"P 4/m m m\" 4 5\n\tCu 0 0 0 1 " + displacement + "\n", 0.8);
        Cell iso = Of("0.02"), aniso = Of("\n\t\tUanis 0.02 0.02 0.02 0 0 0"), elongated = Of("\n\t\tUanis 0.01 0.01 0.05 0 0 0");
        double F2(Cell c, int h, int k, int l) => c.Reflections.Values.Single(r =>
            System.Math.Abs(r.L) == l && (System.Math.Abs(r.H), System.Math.Abs(r.K)) is var p && (p == (h, k) || p == (k, h))).F2;

        Assert.Equal(F2(iso, 0, 0, 3), F2(aniso, 0, 0, 3), 9);
        Assert.True(F2(elongated, 0, 0, 5) < F2(elongated, 4, 0, 0));
        Assert.Equal([0.01, 0.01, 0.05, 0, 0, 0], elongated.Atoms[0].Uanis);
    }

    [Fact]
    public void ScrewAxisAndGlideRemoveReflectionsOfP21c()
    {
        Cell cell = ReadCell("Cell \"P 1 21/c 1\" 5 6 7 100\n\tSi 0.1 0.2 0.3 1 0.01\n", 1.5);
        var hkl = cell.Reflections.Values.Select(r => (r.H, r.K, r.L)).ToHashSet();

        Assert.DoesNotContain(hkl, r => r.H == 0 && r.L == 0 && r.K % 2 != 0);
        Assert.DoesNotContain(hkl, r => r.K == 0 && r.L % 2 != 0);
        Assert.Contains(hkl, r => r.H == 0 && r.L == 0 && r.K != 0);
        Assert.Equal(4, cell.Atoms[0].Multiplicity);
    }

    [Fact]
    public void WyckoffPositionsFollowInternationalTables()
    {
        SpaceGroupInfo fm3m = SGMethods.GetSpaceGroup("F m -3 m");
        Assert.Equal("a4m-3m b4m-3m c8-43m d24mmm e244mm f323m g48mm2 h48mm2 i48mm2 j96m k96m l1921",
            string.Join(" ", fm3m.WyckoffInfos.Select(w => $"{w.Letter}{w.Multiplicity}{w.Symmetry}")));
        Assert.Equal("x,1/4,1/4", fm3m.WyckoffInfos.Single(w => w.Letter == 'g').Position);

        SpaceGroupInfo p21c = SGMethods.GetSpaceGroup("P 1 21/c 1");
        Assert.Equal("a2 b2 c2 d2 e4", string.Join(" ", p21c.WyckoffInfos.Select(w => $"{w.Letter}{w.Multiplicity}")));

        var services = new WyckoffServices();
        // An equivalent of a special point is found on its position, and a point near a line is put on it.
        Assert.Equal('b', services.GetWyckoffInfo(fm3m.WyckoffInfos, 0, 0.5, 0)!.Letter);
        Assert.Equal('f', services.GetWyckoffInfo(fm3m.WyckoffInfos, 0.3, 0.7, 0.7)!.Letter);
        Assert.Equal('d', services.GetWyckoffInfo(p21c.WyckoffInfos, 0.5, 0.5, 0)!.Letter);
        WyckoffInfo e = fm3m.WyckoffInfos.Single(w => w.Letter == 'e');
        Assert.Equal((0.2, 0.0, 0.0), Round(services.CalculePosition(e, 0.2, 0.001, 0.999)));
        Assert.Equal(("x,1/4,1/4"), fm3m.WyckoffInfos[6].Position);
        Assert.Equal(("(x = 0.2)", "1/4", "1/4"), services.GetPelreniaTextFromWyckoff(fm3m.WyckoffInfos[6], 0.2, 0.25, 0.25));

        // Hexagonal positions as International Tables writes them (constants in [0, 1), 2x).
        Assert.Equal("c2-6m2(1/3,2/3,1/4) h6mm2(x,2x,1/4) k12m(x,2x,z)", string.Join(" ", SGMethods.GetSpaceGroup("P 63/m m c").WyckoffInfos
            .Where(w => w.Letter is 'c' or 'h' or 'k').Select(w => $"{w.Letter}{w.Multiplicity}{w.Symmetry}({w.Position})")));
    }

    [Fact]
    public void VoidsOfCopperAreItsOctahedralAndTetrahedralHoles()
    {
        ResultsCell Results(string atoms)
        {
            var results = new ResultsCell();
            ReadCell("Cell \"F m -3 m\" 3.615\n" + atoms, 1000).GetResults(results, new CarrierExperimental(), new CarrierPhase());
            return results;
        }
        ResultsCell cell = Results("\tCu 0 0 0 1 0.01\n");
        cell.Voids = Results("\tCu 0.5 0.5 0.5 1 0\n\tCu 0.25 0.25 0.25 1 0\n").Atoms;

        IReadOnlyList<VoidAnalysis> voids = new VoidAnalysisService().Analyze(cell);

        Assert.Equal(["octahedral", "tetrahedral"], voids.Select(v => v.Kind));
        Assert.Equal([6, 4], voids.Select(v => v.CoordinationNumber));
        Assert.Equal(3.615 / 2, voids[0].Distances[0], 6);
        Assert.Equal(3.615 * System.Math.Sqrt(3) / 4 - voids[1].RadiusHost, voids[1].RadiusVoid, 6);
        Assert.Equal([1.0, 2.0], voids.Select(v => v.PerHostAtom));
        Assert.Equal(8, voids[0].Polyhedron.Faces.Count);
    }

    /// <summary>Spinel, MgAl2O4 with mixed T and M sites: the cell the site-row and reflection explorer tests read.</summary>
    internal const string Spinel = "Cell \"F d -3 m:2\" 8.08\n\tSite \"T\" 1/8 1/8 1/8 1 0.005\n\t\tMg 0.8\n\t\tAl 0.2\n"
        + "\tSite \"M\" 1/2 1/2 1/2 1 0.005\n\t\tAl 0.9\n\t\tMg 0.1\n\tO \"O1\" 0.26 0.26 0.26 1 0.008\n";

    /// <summary>Spinel's mixed T and M sites, as the crystal pages read a cell: each site gives a row per element, not one row typed "Site".</summary>
    [Fact]
    public void A_mixed_site_gives_a_row_per_element_with_its_share_of_the_occupancy()
    {
        ResultsCell cell = new global::Pelrenia.CIF.CellInscriptionReader().Read(Spinel).Cell;

        Assert.Equal(["Mg", "Al", "Al", "Mg", "O"], cell.Atoms.Select(a => a.Type));
        Assert.Equal([0.8, 0.2, 0.9, 0.1, 1], cell.Atoms.Select(a => System.Math.Round(a.Occupation.Value, 9)));
        Assert.Equal([0, 0, 1, 1, -1], cell.Atoms.Select(a => a.SiteIndex));
        Assert.Equal(["T", "T", "M", "M", "O1"], cell.Atoms.Select(a => a.Label));
    }

    // A symbol that is neither a space group nor a lattice name is an error at its line, not P 1.
    [Fact]
    public void AnUnknownSpaceGroupIsAnErrorAtItsLine()
    {
        var result = new global::Pelrenia.CIF.CellInscriptionReader().Read("Cell \"F m -3 q\" 5.64\n\tNa 0 0 0 1 0.01\n");

        Assert.Contains(result.Diagnostics, d => d.Line == 1 && d.Message.StartsWith("Unknown space group 'F m -3 q'"));
    }

    // Nox lines give corundum's Al and O the sums of typed Al3+ and O2-, and Al-Al is no bond.
    [Fact]
    public void NoxLinesGiveTheSumsOfTypedCharges()
    {
        const string al = " 0 0 0.35216 1 0.003", o = " 0.30624 0 0.25 1 0.003";
        ResultsCell Corundum(string atoms) => new global::Pelrenia.CIF.CellInscriptionReader().Read("Cell \"R -3 c\" 4.7602 12.993\n\t" + atoms).Cell;
        ResultsCell typed = Corundum($"Al3+{al}\n\tO2-{o}\n"), nox = Corundum($"Al{al}\n\t\tNox 3\n\tO{o}\n\t\tNox -2\n");

        Assert.Equal(typed.SiteValences.Select(v => v.BondValenceSum), nox.SiteValences.Select(v => v.BondValenceSum));
        Assert.DoesNotContain(nox.BondDistances, b => b.CentralLabel == "Al" && b.NeighborLabel == "Al");
    }

    // The cell the crystallography tool reads gives its bonds and angles the Interpreter's symmetry codes (Silicon's
    // those of a Walk of the tutorial's cell), corundum's every row one.
    [Fact]
    public void TheToolsBondsAndAnglesCarryTheInterpretersSymmetryCodes()
    {
        ResultsCell si = new global::Pelrenia.CIF.CellInscriptionReader().Read("Cell \"F d -3 m:2\" 5.4309\n\tSi 1/8 1/8 1/8 1 0.006\n").Cell;
        ResultsCell corundum = new global::Pelrenia.CIF.CellInscriptionReader().Read("Cell \"R -3 c\" 4.7602 12.993\n\tAl 0 0 0.35216 1 0.003\n\tO 0.30624 0 0.25 1 0.003\n").Cell;

        Assert.Equal(["14_555", "2_555", "31_555", "3_555"], si.BondDistances.Select(b => b.Symmetry).Order(StringComparer.Ordinal));
        Assert.All(corundum.BondAngles, a => Assert.Matches(@"^\d+_\d{3} \d+_\d{3}$", $"{a.Symmetry1} {a.Symmetry2}"));
    }

    private static (double, double, double) Round((double X, double Y, double Z) p) =>
        (System.Math.Round(p.X, 6), System.Math.Round(p.Y, 6), System.Math.Round(p.Z, 6));
}
