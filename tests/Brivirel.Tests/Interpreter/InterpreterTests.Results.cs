using System.Text.RegularExpressions;
using Pelrenia.Agent.Knowledge;
using Pelrenia.Basic;

namespace Brivirel.Tests.Interpreter;

/// <summary>What the results of a Walk hold beyond the merits, and the language catalogue the editor and Telchar read.</summary>
public sealed partial class InterpreterTests
{
    private async Task<global::Pelrenia.Results.ResultsMain> WalkAsync()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('W', "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800"));
        await interpreter.ExecuteTaskAsync('0');
        return interpreter.GetResults()!;
    }

    /// <summary>Every object of a text the Interpreter reads without error stands in the catalogue under its parent, with a form of its parameter count.</summary>
    [Fact]
    public async Task Each_object_the_interpreter_reads_is_in_the_language_catalogue_under_its_parent()
    {
        string[] lines =
        [
            "Experimental \"none\"", "\tRadiation 1.5406 1", "\t\tLorentzWavelength 1.5406 0.0005", "\tMonochromatorTwoTheta 26.6", "\tPolarization 0",
            "\tVariableSlit false", "\tpsVoigt 0.0001 0 0.02 0 0.5 0 0", "\tChebyshev 10 1", "\tPolynomial 1", "\t\tCenteredInMiddle true", "\tCosineFourier 1",
            "\tZero 0", "\tDisplacement 0", "\tTemperature 295", "\tInterval 20 80 0.05", "\tAxialDivergence 0.02", "\tPhase \"salt\"", "\t\tScale 1",
            "\t\tVoigtianSize 1000 0.5", "\t\tMarchDollase [1 0 0] 1", "\t\tCell \"F m -3 m\" 5.64", "\t\t\tZ 4", "\t\t\tSite \"M\" 0 0 0 1 0.01", "\t\t\t\tNa 0.25",
            "\t\t\t\tK 0.75", "\t\t\tCl 1/2 1/2 1/2 1", "\t\t\t\tUanis 0.02 0.02 0.02 0 0 0", "Calculation", "\tCycles 3",
        ];
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('I', string.Join("\n", lines));
        Assert.Empty(interpreter.GetErrors());

        var open = new List<string>();
        foreach (string line in lines)
        {
            int depth = line.TakeWhile(c => c == '\t').Count();
            string[] words = [.. Regex.Matches(line, @"""[^""]*""|\[[^\]]*\]|\S+").Select(m => m.Value)];
            string? parent = depth > 0 ? open[depth - 1] : null;
            string objectClass = ClassList.GetClassInfos(words[0]).Count > 0 ? words[0] : parent == "Site" ? "SiteElement" : "AtomSymbol";
            open.RemoveRange(depth, open.Count - depth);
            open.Add(objectClass);
            int n = words.Length - 1;
            Assert.True(ClassList.GetClassInfos(objectClass).Any(i => (parent is null ? i.Parents.Length == 0 : i.Parents.Contains(parent))
                && (n == 0 && i.Declaration.Length == 0 || i.Declaration.Any(d => d.Parameters.Length == n
                    || d.RepeatLastMax != 0 && n >= d.Parameters.Length - 1 + d.RepeatLastMin && (d.RepeatLastMax < 0 || n <= d.Parameters.Length - 1 + d.RepeatLastMax)))), line);
        }
        Assert.NotNull(new ObjectHelpService().GetObjectHelp("Phase"));
    }

    [Fact]
    public async Task A_walk_gives_the_correlation_of_its_refined_variables()
    {
        var correlation = (await WalkAsync()).Correlation;

        Assert.Equal(["a", "Chebyshev parameter [0]", "Scale parameter [0]"], correlation.Parameters.Select(p => p.Label));
        Assert.All(correlation.Parameters, p => Assert.True(p.Esd > 0));
        Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(1, correlation.Rho[i][i], 9));
        Assert.All(correlation.Rho.SelectMany(r => r), rho => Assert.InRange(rho, -1 - 1e-9, 1 + 1e-9));
    }

    /// <summary>HighCorrelationLimit is the results' limit; with HighCorrelation the later parameter of a pair above it is left out of the joint covariance, the values staying the refinement's.</summary>
    [Fact]
    public async Task HighCorrelation_leaves_the_later_parameter_of_a_pair_above_the_limit_out_of_the_joint_covariance()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('M', "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800").Replace("Zero 0", "Zero @0.01") + "\nCalculation\n\tHighCorrelationLimit 0.5\n\tHighCorrelation true");
        await interpreter.ExecuteTaskAsync('0');
        var results = interpreter.GetResults()!;

        Assert.Equal(0.5, results.Correlation.HighCorrelationLimit);
        Assert.Equal([true, true, false, true], results.Correlation.Parameters.Select(p => p.InJointCovariance));
        Assert.Equal(TrueA, results.Experimentals[0].Phases[0].Cell.A.Value, 4);
    }

    /// <summary>Silicon: 8 atoms on 8a (-4 3 m) in the cell, each with four bonds of a√3/4 at the tetrahedral angle.</summary>
    [Fact]
    public async Task A_walk_gives_each_atom_its_orbit_and_Wyckoff_site_and_the_cell_its_bonds()
    {
        var cell = (await WalkAsync()).Experimentals[0].Phases[0].Cell;

        var si = Assert.Single(cell.Atoms);
        Assert.Equal((8, 'a'), (si.AllPositions.Length, si.Wyckoff));
        Assert.Equal("-43m", si.Symmetry.Replace(" ", string.Empty).Replace(".", string.Empty));
        Assert.Equal(4, cell.BondDistances.Count);
        Assert.All(cell.BondDistances, b => Assert.Equal(TrueA * System.Math.Sqrt(3) / 4, b.Distance, 3));
        Assert.Equal(6, cell.BondAngles.Count);
        Assert.All(cell.BondAngles, b => Assert.Equal(109.47, b.Angle, 2));
    }

    [Fact]
    public async Task A_walk_gives_the_experimentals_radiation_functions_and_density()
    {
        var experimental = (await WalkAsync()).Experimentals[0];

        var radiation = Assert.Single(experimental.Radiations);
        Assert.Equal(("lambda", 1.5406), (radiation.ParametersNumber[0].Name, radiation.ParametersNumber[0].Value.Value));
        Assert.Equal("psVoigt", Assert.Single(experimental.Profiles).ObjectClass);
        Assert.Equal(["Chebyshev", "Zero"], experimental.Functions.Select(f => f.ObjectClass));
        Assert.True(experimental.Functions[0].ParametersNumber[0].Value.ESD > 0);
        Assert.Equal(experimental.Phases[0].Cell.Density.Value, experimental.TheoreticalDensity.Value, 9);
        Assert.Equal(2.33, experimental.TheoreticalDensity.Value, 2);
    }

    /// <summary>The gain map reads each reflection's calculated intensity over the data's range: the whole peak inside it.</summary>
    [Fact]
    public async Task A_walk_gives_each_reflection_its_calculated_intensity_in_the_range()
    {
        var phase = (await WalkAsync()).Experimentals[0].Phases[0];

        Assert.All(phase.Reflections.Where(r => r.TwoTheta.Value is > 22 and < 78), r => Assert.InRange(r.ICalcInRange / r.I.Value, 0.97, 1.01));
        Assert.NotEmpty(global::Pelrenia.Runs.ModelPatternFactory.Phases(new() { Experimentals = [new() { Phases = [phase] }] })[0].Reflections);
    }

    /// <summary>Irel, as the Reflections table and the report show it: in percent of the phase's strongest reflection.</summary>
    [Fact]
    public async Task A_walk_gives_each_reflection_its_intensity_relative_to_the_strongest()
    {
        var reflections = (await WalkAsync()).Experimentals[0].Phases[0].Reflections;

        double strongest = reflections.Max(r => r.I.Value);
        Assert.All(reflections, r => Assert.Equal(100 * r.I.Value / strongest, r.IRelative.Value, 9));
    }

    /// <summary>Silicon's four bonds: the neighbours are -x,-y,-z (2), -y,x+1/4,z+1/4 (3), 14 and 31 of 1/8 1/8 1/8 in the same cell; a
    /// refined a alone gives each distance the esd √3/4·σ(a), and leaves the tetrahedral angles fixed, with an esd of 0.</summary>
    [Fact]
    public async Task A_walk_gives_the_bonds_their_symmetry_codes_and_esds()
    {
        var results = await WalkAsync();
        var cell = results.Experimentals[0].Phases[0].Cell;

        Assert.Equal(["14_555", "2_555", "31_555", "3_555"], cell.BondDistances.Select(b => b.Symmetry).Order(StringComparer.Ordinal));
        Assert.All(cell.BondDistances, b => Assert.Equal(System.Math.Sqrt(3) / 4 * results.Variables[0].Value.ESD, b.DistanceEsd, 10));
        Assert.All(cell.BondAngles, b => Assert.Equal((0, true), (b.AngleEsd, b.Symmetry1 != b.Symmetry2)));
    }

    /// <summary>A refined number the text writes with an esd below 1e-15: the atoms table reads it as value(esd).</summary>
    [Fact]
    public async Task A_number_written_with_a_very_small_esd_reads_in_the_results()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('0', Inscription("data.xy", "5.4309", "1000").Replace("1 0.005", "1 @0.005{±1e-17}"));

        Assert.Equal("0.005000000000000000(10)", interpreter.GetResults()!.Experimentals[0].Phases[0].Cell.Atoms[0].Uiso.NumberText);
    }

    /// <summary>The bonds' "esd from": a Walk's covariance; its text interpreted anew, the diagonal of the esds it writes;
    /// silicon's angles, which a refined a leaves fixed, nothing refined.</summary>
    [Fact]
    public async Task The_bonds_name_where_their_esds_come_from()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('W', "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800"));
        await interpreter.ExecuteTaskAsync('0');
        var walked = interpreter.GetResults()!.Experimentals[0].Phases[0].Cell;
        await interpreter.ExecuteTaskAsync('0', interpreter.GetSinText());
        var interpreted = interpreter.GetResults()!.Experimentals[0].Phases[0].Cell;

        Assert.All(walked.BondDistances, b => Assert.Equal("full covariance of the last joint pass", b.EsdSource));
        Assert.All(interpreted.BondDistances, b => Assert.Equal("diagonal only (the text's esds)", b.EsdSource));
        Assert.All(walked.BondAngles, b => Assert.Equal("nothing refined", b.EsdSource));
    }

    /// <summary>Spinel's mixed T and M sites: the elements of one Site are one position, so no angle pairs two of them at one image.</summary>
    [Fact]
    public async Task The_elements_of_a_mixed_site_make_no_angle_with_each_other()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('0', "Experimental \"none\"\n\tRadiation 1.5406 1\n\tInterval 20 80 0.05\n\tPhase \"spinel\"\n\t\tScale 1\n\t\t"
            + Brivirel.Tests.CIF.CellAndWyckoffTests.Spinel.TrimEnd().Replace("\n", "\n\t\t"));

        var angles = interpreter.GetResults()!.Experimentals[0].Phases[0].Cell.BondAngles;
        Assert.Contains(angles, a => a.CentralLabel == "O1" && a.Neighbor1Label.StartsWith('T') != a.Neighbor2Label.StartsWith('T'));
        Assert.All(angles, a => Assert.True(a.Angle > 1, $"{a.Neighbor1Label} - {a.CentralLabel} - {a.Neighbor2Label} {a.Angle}"));
    }

    /// <summary>What "Copy as restraint" writes: a DistanceFromCell in the Cell paragraph is a variable, the distance of the bonds
    /// table at its symmetry code, that a restraint names; a label the Cell lacks is an error at its line.</summary>
    [Fact]
    public async Task A_distance_from_the_cell_is_a_variable_that_a_restraint_names()
    {
        string text = "Experimental \"none\"\n\tRadiation 1.5406 1\n\tInterval 20 80 0.05\n\tPhase \"spinel\"\n\t\tScale 1\n\t\t"
            + Brivirel.Tests.CIF.CellAndWyckoffTests.Spinel.TrimEnd().Replace("\n", "\n\t\t").Replace("8.08", "8.08\n\t\t\td_T_O1 = DistanceFromCell(\"T\" \"O1\" \"4_555\")")
            + "\nCalculation\n\tRestraint (d_T_O1) 1.92 0.01 \"d_T_O1\"";
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('0', text);
        var results = interpreter.GetResults()!;
        await interpreter.ExecuteTaskAsync('0', text.Replace("\"O1\" \"4_555\"", "\"O2\" \"4_555\""));

        Assert.Equal(results.Experimentals[0].Phases[0].Cell.BondDistances.First(b => (b.CentralLabel, b.NeighborLabel, b.Symmetry) == ("T", "O1", "4_555")).Distance,
            results.Restraints.Single().Value, 9);
        Assert.Equal((7, "The Cell has no atom labelled \"O2\"."), interpreter.GetErrors().Select(e => (e.Line, e.MessageError)).Single());
    }

    /// <summary>"Copy as restraint" with a bond row and an angle row, pasted where its comments say (the Cell comment at the Cell's depth, the Calculation one at column 0) and formatted as a run does: every restraint line is indented into the Calculation paragraph, and a comment closes no paragraph.
    /// An atom without a label is flagged, for the copy's warning.</summary>
    [Fact]
    public async Task Copy_as_restraint_of_several_rows_pastes_into_a_text_the_interpreter_reads()
    {
        string cell = "Experimental \"none\"\n\tRadiation 1.5406 1\n\tInterval 20 80 0.05\n\tPhase \"spinel\"\n\t\tScale 1\n\t\t"
            + Brivirel.Tests.CIF.CellAndWyckoffTests.Spinel.TrimEnd().Replace("\n", "\n\t\t");
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('0', cell);
        var bonds = interpreter.GetResults()!.Experimentals[0].Phases[0].Cell;
        string copied = Brivirel.ViewModels.Results.BondRestraintText.Build([new(bonds.BondDistances[0])], [new(bonds.BondAngles[0])]);
        int calculation = copied.IndexOf("// Paste inside the Calculation", StringComparison.Ordinal);
        // Pasted, then formatted as a run does first (IsAutoAdjustFormat).
        await interpreter.ExecuteTaskAsync('0', new global::Pelrenia.Objects.PelreniaTextServices().AdjustFormatting(
            cell + "\n\t\t" + copied[..calculation].TrimEnd().Replace("\n", "\n\t\t\t") + "\nCalculation\n" + copied[calculation..], false));

        Assert.Empty(interpreter.GetErrors());
        Assert.Equal(2, interpreter.GetResults()!.Restraints.Count);
        // An atom the text gives no label is told so, so the copy warns that its type names no atom.
        await interpreter.ExecuteTaskAsync('0', cell[..cell.IndexOf("Cell", StringComparison.Ordinal)] + "Cell \"F d -3 m:2\" 5.43\n\t\t\tSi 1/8 1/8 1/8 1 0.006");
        Assert.All(interpreter.GetResults()!.Experimentals[0].Phases[0].Cell.BondDistances, b => Assert.True(b.CentralUnlabeled && b.NeighborUnlabeled));
    }

    /// <summary>The corrected esd of a constant background fitted to a wave: the Newey-West sandwich A⁻¹BA⁻¹ by hand, with
    /// A = n, the scores the residuals e_i and B = Σ (1 - |i - j|/L) e_i e_j over |i - j| &lt; L, L Andrews' bandwidth from their lag-one ρ.</summary>
    [Fact]
    public async Task A_walk_gives_the_corrected_esd_of_the_robust_covariance()
    {
        double[] y = [.. Enumerable.Range(0, 20).Select(i => 100 + 5 * System.Math.Sin(0.5 * i))];
        File.WriteAllLines(Path.Combine(folder, "wave.xye"), y.Select((v, i) => FormattableString.Invariant($"{20 + i} {v} 1")));
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('W', "c = @90\nExperimental \"wave.xye\"\n\tChebyshev c");
        await interpreter.ExecuteTaskAsync('0');
        var results = interpreter.GetResults()!;

        double[] e = [.. y.Select(v => v - y.Average())];
        double rho = e.Skip(1).Select((v, i) => v * e[i]).Sum() / e.SkipLast(1).Sum(v => v * v);
        int l = (int)System.Math.Round(1.1447 * System.Math.Cbrt(4 * rho * rho / System.Math.Pow((1 - rho) * (1 + rho), 2) * e.Length));
        double b = e.SelectMany((u, i) => e.Select((v, j) => System.Math.Max(0, 1 - System.Math.Abs(i - j) / (double)l) * u * v)).Sum();
        Assert.Equal((true, $"Newey-West HAC, Bartlett kernel, Andrews (1991) bandwidth B = {l}"), (results.HasRobustEsd, results.RobustEsdMethod));
        Assert.Equal(System.Math.Sqrt(b) / e.Length, results.Variables[0].Value.ESDCorrected, 6);
        Assert.Equal("101.0(8)[8]", results.Variables[0].Value.NumberText);
    }

    /// <summary>Two restraints on the variable a: each its residual and weighted term, their sum, and χ² of the pattern without them.</summary>
    [Fact]
    public async Task A_walk_gives_its_restraints_their_sum_and_the_chi2_without_them()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('W', "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800")
            + "\nCalculation\n\tRestraint (a) 5.43 0.0001 \"cell\"\n\tRestraint (2*a) 10.8 0.01");
        await interpreter.ExecuteTaskAsync('0');
        var results = interpreter.GetResults()!;

        Assert.Equal(["cell", "restraint_15"], results.Restraints.Select(r => r.Label));
        Assert.All(results.Restraints, r => Assert.Equal(System.Math.Pow((r.Value - r.Target) / r.Sigma, 2), r.Contribution, 9));
        Assert.True(results.RestraintSum > 1);
        Assert.Equal(results.Chi2 - results.RestraintSum / (results.TotalPoints - 3), results.Chi2Pattern, 9);
    }

    /// <summary>The serial correlation of a Walk's residuals: Durbin-Watson of the weighted residuals by hand, its ρ and factor.</summary>
    [Fact]
    public async Task A_walk_gives_the_serial_correlation_of_its_residuals()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('W', "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800"));
        await interpreter.ExecuteTaskAsync('0');
        var chart = interpreter.GetChartData();
        double[] e = [.. chart.Y[0][0].Select((y, i) => (y - chart.Yc[0][0][i]) / System.Math.Sqrt(System.Math.Max(y, 1)))];
        var experimental = interpreter.GetResults()!.Experimentals[0];

        Assert.Equal(e.Skip(1).Select((v, i) => (v - e[i]) * (v - e[i])).Sum() / e.Sum(v => v * v), experimental.DurbinWatson, 9);
        Assert.Equal((e.Length, System.Math.Sqrt((1 + experimental.SerialRho) / (1 - experimental.SerialRho))), (experimental.SerialPoints, experimental.SerialFactor));
    }

    /// <summary>The areas and μ/ρ: the peaks over the background make the crystalline area, silicon's μ/ρ at Cu Kα1 near 63 cm²/g.</summary>
    [Fact]
    public async Task A_walk_gives_the_peak_and_background_areas_and_the_mass_attenuation()
    {
        var experimental = (await WalkAsync()).Experimentals[0];

        Assert.Equal(experimental.CrystallineArea.Value, experimental.Phases[0].PeaksArea.Value, 6);
        Assert.InRange(experimental.BackgroundArea.Value, 0.99 * 1000 * 60, 1.01 * 1000 * 60);
        Assert.InRange(experimental.Phases[0].MassAttenuationCoefficient.Value, 60, 66);
        Assert.Equal(experimental.Phases[0].MassAttenuationCoefficient.Value, experimental.TheoreticalMassAttenuation.Value, 9);
    }

    private async Task<global::Pelrenia.Results.ResultsPhase> SpinelAsync(string phaseLines = "", bool ions = false)
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        string cell = Brivirel.Tests.CIF.CellAndWyckoffTests.Spinel;
        if (ions) cell = cell.Replace("Mg ", "Mg2+ ").Replace("Al ", "Al3+ ").Replace("O \"", "O2- \"");
        await interpreter.ExecuteTaskAsync('0', "Experimental \"none\"\n\tRadiation 1.5406 1\n\tInterval 20 80 0.05\n\tPhase \"spinel\"\n\t\tScale 1\n" + phaseLines
            + "\t\t" + cell.TrimEnd().Replace("\n", "\n\t\t"));
        return interpreter.GetResults()!.Experimentals[0].Phases[0];
    }

    /// <summary>The spinel's Laue class, formula and mixed sites as the library's cell reader gives them, and the phase's profile and orientation objects.</summary>
    [Fact]
    public async Task The_results_give_the_phase_its_Laue_class_formula_site_elements_and_objects()
    {
        var phase = await SpinelAsync("\t\tVoigtianSize 1000 0.5\n\t\tMarchDollase [1 1 1] 0.9\n");
        var library = new global::Pelrenia.CIF.CellInscriptionReader().Read(Brivirel.Tests.CIF.CellAndWyckoffTests.Spinel);

        Assert.Equal((library.Cell.Laue, library.Formula), (phase.Cell.Laue, phase.Composition));
        Assert.Equal(library.Cell.Atoms.Select(a => (a.Label, a.IsSiteElement, a.SiteIndex)), phase.Cell.Atoms.Select(a => (a.Label, a.IsSiteElement, a.SiteIndex)));
        Assert.Equal(["VoigtianSize"], phase.ProfilesObjects.Select(o => o.ObjectClass));
        Assert.Equal(("MarchDollase", 0.9), (Assert.Single(phase.POrientation).ObjectClass, phase.POrientation[0].ParametersNumber.Single(p => p.Name == "ratio").Value.Value));
    }

    /// <summary>The cell page shows the Laue class as its Hermann-Mauguin symbol, from the engine's cell and the library's.</summary>
    [Fact]
    public async Task The_cell_page_shows_the_Laue_class_as_its_symbol()
    {
        _ = new Brivirel.Tests.ViewModels.ViewModelServices();
        var cell = new Brivirel.ViewModels.Results.ResultsCellViewModel();
        cell.SetResults((await SpinelAsync()).Cell);

        Assert.Equal(("m-3m", "m-3m"), (cell.Laue, new global::Pelrenia.CIF.CellInscriptionReader().Read(Brivirel.Tests.CIF.CellAndWyckoffTests.Spinel).Cell.Laue));
    }

    /// <summary>With charged types, the table's |F| of spinel's 311 is the reflection explorer's: both take the ions' f0.</summary>
    [Fact]
    public async Task The_reflections_F_of_ions_is_the_explorers()
    {
        var phase = await SpinelAsync(ions: true);

        var f311 = phase.Reflections.Single(r => (r.H, r.K, r.L) == (3, 1, 1)).F.Value;
        Assert.Equal(new global::Pelrenia.CIF.ReflectionExplainer().ExplainResults(phase.Cell, 3, 1, 1, 1.5406).FAbs, f311, 6);
    }

    /// <summary>Silicon's 111 with a graphite monochromator, a zero and a displacement: (1 + cos²2θm cos²2θ) / (1 + cos²2θm) / (sin²θ cos θ),
    /// the shift zero - 2 s cos θ, its eight equivalents, and its one site giving all of |F|².</summary>
    [Fact]
    public async Task The_reflections_give_their_factors_shifts_equivalents_and_site_contributions()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('0', Inscription("truth", "5.4309", "1000").Replace("MonochromatorTwoTheta 0", "MonochromatorTwoTheta 26.6\n\tZero 0.05\n\tDisplacement 0.001"));
        var r111 = interpreter.GetResults()!.Experimentals[0].Phases[0].Reflections.Single(r => (r.H, r.K, r.L) == (1, 1, 1));

        double theta = System.Math.Asin(1.5406 / (2 * r111.D.Value)), k = System.Math.Pow(System.Math.Cos(26.6 * System.Math.PI / 180), 2);
        Assert.Equal((1 + k * System.Math.Pow(System.Math.Cos(2 * theta), 2)) / (1 + k) / (System.Math.Pow(System.Math.Sin(theta), 2) * System.Math.Cos(theta)), r111.Polarization.Value, 9);
        Assert.Equal((0.05, 0.05 - 0.002 * System.Math.Cos(theta) * 180 / System.Math.PI), (r111.Zero.Value, r111.ShiftPeak.Value));
        Assert.Equal((1.0, 1.0, 8), (r111.MultPO.Value, r111.Absorption.Value, r111.EquivalentRelfections.Count));
        Assert.Equal((0, 1.0, 1.0), (r111.TopSiteIndex, System.Math.Round(r111.TopSiteShare, 12), System.Math.Round(r111.CancellationIndex, 12)));
    }

    /// <summary>The spinel's atoms' shares of the pattern (the intensity-weighted mean of their shares of |F|²) and of the 560 electrons of the cell (O: 32 × 8).</summary>
    [Fact]
    public async Task The_atoms_give_their_shares_of_the_pattern_and_of_the_electrons()
    {
        var phase = await SpinelAsync();

        Assert.Equal(1, phase.Cell.Atoms.Sum(a => a.PatternShare), 9);
        Assert.All(phase.Cell.Atoms.Select((a, j) => (a, j)), p => Assert.Equal(phase.Reflections.Where(r => r.SiteContributions is not null).Sum(r => r.I.Value * r.SiteContributions[p.j].Share)
            / phase.Reflections.Where(r => r.SiteContributions is not null).Sum(r => r.I.Value), p.a.PatternShare, 9));
        Assert.Equal(256.0 / 560, phase.Cell.Atoms[4].ElectronShare, 9);
    }
}
