/*
 * Builds the halite cell from its CIF and checks its reflections, its density and a search-match
 * score. It also parses and evaluates variables declared in Pelrenia text, and checks the
 * Lorentz-polarization factor against the formula.
 */
using Pelrenia.CIF;
using Pelrenia.Math;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects;
using Pelrenia.Results;
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Tests.Pelrenia;

/// <summary>A crystal's cell built through its Pelrenia text, and the text's declared variables.</summary>
public class CellTextTests
{
    /// <summary>Halite: the CIF the cell-text and Data page tests read.</summary>
    internal const string Halite = """
        data_halite
        _chemical_name_mineral Halite
        _chemical_formula_sum 'Na Cl'
        _cell_length_a 5.64
        _cell_length_b 5.64
        _cell_length_c 5.64
        _cell_angle_alpha 90
        _cell_angle_beta 90
        _cell_angle_gamma 90
        _symmetry_space_group_name_H-M 'F m -3 m'
        _symmetry_Int_Tables_number 225
        loop_
        _atom_site_label
        _atom_site_type_symbol
        _atom_site_fract_x
        _atom_site_fract_y
        _atom_site_fract_z
        _atom_site_occupancy
        _atom_site_U_iso_or_equiv
        Na1 Na 0 0 0 1 0.01
        Cl1 Cl 0.5 0.5 0.5 1 0.01
        """;

    [Fact]
    public void CreateCellListsTheReflectionsOfHalite()
    {
        var crystals = new List<DBCrystal>();
        CifMethods.GetCrystalInfoFromCIF(Halite, crystals);
        var phase = new ResultsPhase();
        var services = new CrystalServices();

        // CreateCell returns null on success. The reflections it keeps stop at d of 1.5 Å, which
        // matches the 1.5 passed here.
        Assert.Null(services.CreateCell(crystals[0], out var cell, ref phase, 1.5, 10, false));
        // F m -3 m keeps h, k, l all even or all odd: 111 (3.256 Å), 200, 220, 311, 222 above 1.5 Å.
        Assert.Equal([3.256, 2.820, 1.994, 1.701, 1.628], cell.Reflections.Values.Select(r => System.Math.Round(r.D, 3)));
        Assert.NotNull(phase.Cell);

        services.CompleteCrystalInfoFromCell(crystals[0], cell, phase);
        Assert.Equal(5, crystals[0].DBReflections.Count);
        // Four NaCl units (4 × 58.44 u) in 5.64³ Å³ give 388.2 / 179.4 ≈ 2.164 g/cm³.
        Assert.Equal(2.164, cell.CalculeDensity(), 2);

        // Search-match: a pattern of halite's lines (intensities through the Lorentz-polarization factor) finds halite, not a cell 5% larger.
        SearchMatchLine[] reference = [.. cell.Reflections.Values.Select(r => new SearchMatchLine(r.D, r.F2 * r.Multiplicity))];
        // Each line is placed at its Bragg 2θ for 1.5406 Å and weighted by the LP factor to form a
        // synthetic experimental pattern.
        var peaks = reference.Select(l => (TwoTheta: l.D.Calcule2ThetaBragg(1.5406), l.Intensity)).Select(p => (p.TwoTheta, p.Intensity * DiffractionMethods.LPFactor(p.TwoTheta, 0, 0))).ToList();
        IReadOnlyList<SearchMatchLine> experimental = SearchMatchScorer.BuildExperimentalLines(peaks, 1.5406);
        SearchMatchScore found = SearchMatchScorer.Score(experimental, SearchMatchScorer.NormalizeByMaxIntensityDescending(reference), 1.5406, 20, 60);
        // The rival reference is the same set of lines with every d enlarged by 5%.
        SearchMatchScore larger = SearchMatchScorer.Score(experimental, [.. reference.Select(l => l with { D = l.D * 1.05 })], 1.5406, 20, 60);
        // At this wavelength the five lines fall between 27.4° (111) and 56.5° (222) 2θ, so all
        // are matched.
        Assert.Equal(5, found.MatchedLines);
        Assert.True(found.FigureOfMerit > larger.FigureOfMerit);
    }

    [Fact]
    public void DeclaredVariablesAreReadAndCalculatedInAnyOrder()
    {
        var services = new PelreniaTextServices();
        // The bare s=b on the Cell line is wrapped as (s = b), and the occ term, already in
        // parentheses, is left unchanged.
        string text = services.TransformVariableImplicit("b = a * 2\na = @3{1}\nCell \"F m -3 m\" s=b\n\tNa 0 0 0 (occ = 1 - a / 6) 0.01", []);
        Assert.EndsWith("Cell \"F m -3 m\" (s = b)\n\tNa 0 0 0 (occ = 1 - a / 6) 0.01", text);

        var pools = new Pools(services);
        List<VariableFields> implicitVariables = services.ReadVariableImplicit(text, pools);
        // The implicit variables are the parenthesized ones, in text order. Index is the position
        // of the opening parenthesis in the transformed text.
        Assert.Equal(["s", "occ"], implicitVariables.Select(v => v.Identifier));
        Assert.Equal(text.IndexOf("(occ"), implicitVariables[1].Index);

        int index = 0;
        ObjectFields cell = services.ProcessObject(ref text, ref index, null, pools);
        // Cell reads the Na atom line as its single child, and index ends at the end of the text.
        Assert.Equal(("Cell", 1, text.Length), (cell.ObjectClass, cell.Children.Count, index));

        // b names a, declared after it: it is read once every variable exists.
        var declared = services.ReadVariableExplicit(text, pools).Concat(implicitVariables).Select(f => new Variable(f)).ToList();
        for (int i = 0; i < declared.Count; i++)
        {
            pools.BuildNode(declared[i]);
            declared[i].SetIndexPool(i);
            pools.VariablesTryAdd(declared[i]);
        }
        foreach (Variable v in declared)
        {
            v.ClearDependence();
            v.ProcessDependence();
            pools.BuildNode(v);
        }
        pools.CalculeAllVariables();
        // a is 3 and b = a * 2 is 6. s = b is also 6, and occ = 1 - 3 / 6 is 0.5. a is marked for
        // fitting.
        Assert.Equal([6, 3, 6, 0.5], declared.Select(v => v.GetValue()));
        Assert.True(declared[1].IsFit);
        Assert.Equal(0, pools.ErrorsCount());

        var wrong = new Variable(new VariableFields { Identifier = "c", Line = 7, Equation = "missing + 1" });
        wrong.ProcessDependence();
        pools.BuildNode(wrong);
        Assert.Equal((7, "c"), (pools.ErrorsRead()[0].Line, pools.ErrorsRead()[0].ObjectClass));
    }

    [Fact]
    public void LorentzPolarizationFollowsTheTextbookForm()
    {
        // Unpolarized tube, no monochromator: (1 + cos² 2θ) / (2 sin² θ cos θ); at 90° 2θ that is 1 / (2 · 0.5 · 0.7071).
        Assert.Equal(1.41421, DiffractionMethods.LPFactor(90, 0, 0), 5);
        // The factor falls as 2θ rises from 20° to 60°.
        Assert.True(DiffractionMethods.LPFactor(20, 0, 0) > DiffractionMethods.LPFactor(60, 0, 0));
        // A fully polarized beam keeps only the Lorentz part.
        Assert.Equal(1 / (0.5 * System.Math.Sqrt(0.5)), DiffractionMethods.LPFactor(90, 26.6, 1), 9);
    }
}
