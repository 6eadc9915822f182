/*
 * Interprets a spinel whose T and M Sites mix Mg and Al, then reads the bond-valence results from
 * the first phase's cell. Each test runs the text with 'I', checks that it gave no errors, then
 * runs '0' and takes the results. The first test gives every atom a charge and checks sums,
 * coordination, polyhedra and the thermal analysis. The second leaves O uncharged and checks that
 * the sums, and the GII built from them, stay NaN.
 */
namespace Brivirel.Tests.Interpreter;

public sealed partial class InterpreterTests
{
    // The results of a spinel with mixed Sites carry the bond valence sums, coordination polyhedra and the thermal analysis.
    [Fact]
    public async Task The_cell_results_carry_bond_valence_sums_polyhedra_and_the_thermal_analysis()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        // The cations get their charge from the typed names Mg2+ and Al3+, and O gets its charge
        // from the Nox -2 line, so every site has an oxidation state.
        await interpreter.ExecuteTaskAsync('I', string.Join("\n",
            "Experimental \"truth\"", "\tRadiation 1.5406 1", "\tMonochromatorTwoTheta 0", "\tTemperature 298", "\tInterval 15 80 0.02",
            "\tpsVoigt 0 0 0.01 0 0.5 0 0", "\tPhase \"Spinel\"", "\t\tScale 40", "\t\tCell \"F d -3 m:2\" 8.08",
            "\t\t\tSite \"T\" 1/8 1/8 1/8 1 0.005", "\t\t\t\tMg2+ 0.8", "\t\t\t\tAl3+ 0.2",
            "\t\t\tSite \"M\" 1/2 1/2 1/2 1 0.005", "\t\t\t\tAl3+ 0.9", "\t\t\t\tMg2+ 0.1",
            "\t\t\tO \"O1\" 0.262 0.262 0.262 1 0.008", "\t\t\t\tNox -2"));
        Assert.Empty(interpreter.GetErrors());
        await interpreter.ExecuteTaskAsync('0');
        var cell = interpreter.GetResults()!.Experimentals[0].Phases[0].Cell;

        // The list pattern ["T"] picks the row whose only label is T, and IsMixedSite keeps it to
        // a Site row.
        var t = cell.SiteValences.Single(s => s.IsMixedSite && s.Labels is ["T"]);
        var m = cell.SiteValences.Single(s => s.IsMixedSite && s.Labels is ["M"]);
        var o = cell.SiteValences.Single(s => s.Labels is ["O1"]);
        // In spinel, T is tetrahedral (4 O), M is octahedral (6 O), and each O has four cation
        // neighbours.
        Assert.Equal((4, 6, 4), (t.CoordinationNumber, m.CoordinationNumber, o.CoordinationNumber));
        // The ranges sit around the formal valences of each site's main ion: Mg2+ on T, Al3+ on M,
        // and 2 for O.
        Assert.InRange(t.BondValenceSum, 1.9, 2.3);
        Assert.InRange(m.BondValenceSum, 2.7, 3.1);
        Assert.InRange(o.BondValenceSum, 1.8, 2.2);
        Assert.Equal(-2, o.Nox);
        Assert.Equal("OC-6", m.ClosestShape!.Label);
        Assert.InRange(cell.GlobalInstabilityIndex, 0, 0.2);
        // 298 is the Temperature line of the Experimental.
        Assert.Equal(298, cell.Thermal!.TemperatureK);
        Assert.Equal(14, cell.Thermal.Bonds.Count);
        Assert.All(cell.Thermal.Sites, s => Assert.True(double.IsFinite(s.BondValenceSumCorrected.Value)));
        // The Results 3D view draws a tetrahedron about each of the eight T and an octahedron about each of the sixteen M.
        var sites = Brivirel.ViewModels.Results.Structure.ResultsStructureAdapter.FromCell(cell)!.Polyhedra!.Sites;
        // Index 0 is the T site and index 1 the M site, in the order the text writes them; F d -3
        // m has 8 T and 16 M positions per cell.
        Assert.Equal((8, 16), (sites[0].Polyhedra.Count, sites[1].Polyhedra.Count));
    }

    // With O written without a charge the cation sites have no bond in their sums: no sum, no GII term, and O1 only its own note.
    [Fact]
    public async Task A_sum_made_of_no_bond_stays_empty_and_out_of_the_GII()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('I', string.Join("\n",
            "Experimental \"truth\"", "\tRadiation 1.5406 1", "\tMonochromatorTwoTheta 0", "\tInterval 15 80 0.02",
            "\tpsVoigt 0 0 0.01 0 0.5 0 0", "\tPhase \"Spinel\"", "\t\tScale 40", "\t\tCell \"F d -3 m:2\" 8.08",
            "\t\t\tSite \"T\" 1/8 1/8 1/8 1 0.005", "\t\t\t\tMg2+ 0.8", "\t\t\t\tAl3+ 0.2",
            "\t\t\tSite \"M\" 1/2 1/2 1/2 1 0.005", "\t\t\t\tAl3+ 0.9", "\t\t\t\tMg2+ 0.1", "\t\t\tO \"O1\" 0.262 0.262 0.262 1 0.008"));
        Assert.Empty(interpreter.GetErrors());
        await interpreter.ExecuteTaskAsync('0');
        var cell = interpreter.GetResults()!.Experimentals[0].Phases[0].Cell;

        // Every site's sum is NaN, O1's included, because no cation-anion bond enters any sum.
        Assert.All(cell.SiteValences, s => Assert.True(double.IsNaN(s.BondValenceSum)));
        Assert.True(double.IsNaN(cell.GlobalInstabilityIndex));
        // The note must match this text exactly.
        Assert.Equal("No oxidation state: write the charge in the type (as Mg2+) or a Nox line.", cell.SiteValences.Single(s => s.Labels is ["O1"]).Note);
    }
}
