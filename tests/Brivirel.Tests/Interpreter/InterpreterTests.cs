/*
 * Runs the inscription interpreter end to end on a silicon model. A truth run computes a pattern,
 * WriteDataAsync stores it with a ripple as data.xy, and further tests read that file back to
 * check reflections, refinement and the rewritten text. Other tests feed hand-built texts to check
 * errors with their lines, mixed sites, rigid bodies, preferred orientation, peak reach,
 * instrument aberration, absorption and size broadening. Each interpreter gets the test folder
 * from SetWorkFolder before any ExecuteTaskAsync call, and its errors, charts and results are read
 * after the run.
 */
using System.Globalization;
using Pelrenia.CIF;
using Pelrenia.Interpreter;
using Pelrenia.SearchMatch;
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Tests.Interpreter;

public sealed partial class InterpreterTests : IDisposable
{
    /// <summary>
    /// The true silicon cell edge and scale. The refinement tests start away from these values and
    /// must return to them.
    /// </summary>
    private const double TrueA = 5.4309, TrueScale = 1000.0;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder, which
    /// Dispose removes with everything in it.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("interpreter").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// With source "truth" the text has an Interval line and computes without data. Any other
    /// source gets a Zero line and reads its pattern from the file of that name.
    /// </summary>
    private static string Inscription(string source, string a, string scale, string background = "1000") => string.Join("\n",
        "// silicon, Cu Kα1",
        $"Experimental \"{source}\"",
        "\tRadiation 1.5406 1",
        "\tMonochromatorTwoTheta 0",
        "\tpsVoigt 0 0 0.01 0 0.5 0 0",
        $"\tChebyshev {background}",
        source == "truth" ? "\tInterval 20 80 0.02" : "\tZero 0",
        "\tPhase \"Si\"",
        $"\t\tScale {scale}",
        $"\t\tCell \"F d -3 m:2\" {a}",
        "\t\t\tSi 1/8 1/8 1/8 1 0.005");

    /// <summary>Writes the pattern of the true model, with a counting-sized ripple, as data.xy, through an Interval run.</summary>
    private async Task WriteDataAsync()
    {
        var truth = new global::Pelrenia.Interpreter.Interpreter();
        truth.SetWorkFolder(folder, "truth");
        await truth.ExecuteTaskAsync('I', Inscription("truth", TrueA.ToString(CultureInfo.InvariantCulture), TrueScale.ToString(CultureInfo.InvariantCulture)));
        Assert.Empty(truth.GetErrors());
        var chart = truth.GetChartData();
        // Each point gets √y · sin(1.7 i) added: deterministic, counting-sized noise, so the fit
        // cannot be exact.
        File.WriteAllLines(Path.Combine(folder, "data.xy"), chart.X[0][0].Select((x, i) =>
            FormattableString.Invariant($"{x} {chart.Yc[0][0][i] + System.Math.Sqrt(chart.Yc[0][0][i]) * System.Math.Sin(i * 1.7)}")));
    }

    [Fact]
    public async Task Interpret_gives_the_allowed_reflections_at_their_d_spacings()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('I', Inscription("data.xy", "5.4309", "1000"));
        Assert.Empty(interpreter.GetErrors());
        // Results are read after the '0' run.
        await interpreter.ExecuteTaskAsync('0');
        var phase = interpreter.GetResults()!.Experimentals[0].Phases[0];
        var reflections = phase.Reflections.Select(r => (r.H!.Value, r.K!.Value, r.L!.Value)).ToList();
        Assert.Contains((1, 1, 1), reflections);
        Assert.Contains((2, 2, 0), reflections);
        // Face centring removes the mixed-parity 110, 100 and 210. The diamond glide removes 200,
        // since all-even indices need h + k + l to be a multiple of 4.
        Assert.DoesNotContain(reflections, r => r is (2, 0, 0) or (1, 1, 0) or (1, 0, 0) or (2, 1, 0));
        var r111 = phase.Reflections.Single(r => (r.H, r.K, r.L) == (1, 1, 1));
        // The {111} form has 8 members in m-3m.
        Assert.Equal(8, r111.Multiplicity);
        // For a cubic cell d = a/√(h² + k² + l²), giving 3.1356 Å here.
        Assert.Equal(TrueA / System.Math.Sqrt(3), r111.D.Value, 6);
        // 2θ = 2 asin(1.5406 / (2 · 3.1356)) = 2 · 14.22° = 28.44°.
        Assert.Equal(28.44, r111.TwoTheta.Value, 1);
        Assert.True(interpreter.GetRwp() < 0.05);
        Assert.Equal(100, phase.Percentage.Value, 6);
        // 8 Si × 28.09 × 1.6605 / 160.18 Å³ is about 2.33 g/cm³.
        Assert.Equal(2.33, phase.Cell.Density.Value, 2);
        Assert.InRange(phase.RBragg, 0, 0.01);
        // The observed intensity is split from the data, so it must agree with the calculated one
        // within 2 %.
        Assert.InRange(r111.IObs / r111.I.Value, 0.98, 1.02);
    }

    [Fact]
    public async Task Marathon_refines_a_perturbed_cell_and_scale_back_and_writes_them_into_the_text()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        // a is a variable used in the Cell line. The @ marks the values to refine, as the refined
        // a, Scale and Chebyshev results show.
        await interpreter.ExecuteTaskAsync('I', "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800"));
        double before = interpreter.GetRwp();
        await interpreter.ExecuteTaskAsync('M', null);
        Assert.Empty(interpreter.GetErrors());
        // Rwp must both fall fivefold and end below 5 %.
        Assert.True(interpreter.GetRwp() < before / 5 && interpreter.GetRwp() < 0.05, $"Rwp {before} -> {interpreter.GetRwp()}");
        await interpreter.ExecuteTaskAsync('0');
        var phase = interpreter.GetResults()!.Experimentals[0].Phases[0];
        Assert.Equal(TrueA, phase.Cell.A.Value, 4);
        Assert.Equal(TrueScale, phase.Scale.Value, 0);
        string text = interpreter.GetSinText();
        // The refined a is written back in place as @5.430… with its ESD in braces.
        Assert.Matches(@"^a = @5\.430\d+\{±0\.0000\d+\}\n", text);
        Assert.Matches(@"Scale @\d+(\.\d+)?\{±\d+(\.\d+)?\}", text);
    }

    [Fact]
    public async Task The_results_list_the_refined_variables_and_the_formula_units_of_the_cell()
    {
        await WriteDataAsync();
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('W', "a = @5.428\n" + Inscription("data.xy", "a", "@850", "@800"));
        await interpreter.ExecuteTaskAsync('0');
        var results = interpreter.GetResults()!;
        // Only the three @-marked values are listed, in text order.
        Assert.Equal(["a", "Chebyshev parameter [0]", "Scale parameter [0]"], results.Variables.Select(v => v.DisplayIdentifier));
        Assert.All(results.Variables, v => Assert.True(v.Fit && v.Value.ESD > 0));
        var phase = results.Experimentals[0].Phases[0];
        // Z = 8 formula units of Si in the diamond cell.
        Assert.Equal(8, phase.Z);
        // A single phase shows exactly "100" as its percentage text.
        Assert.Equal("100", phase.Percentage.NumberText);
        Assert.InRange(phase.RF, 0, 0.01);
        Assert.InRange(results.r2, 0.99, 1);
    }

    [Fact]
    public async Task An_error_in_the_text_is_reported_with_its_line()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        string text = Inscription("truth", "5.43 5.43", "1").Replace("Chebyshev 1000", "Chebishev 1000");
        await interpreter.ExecuteTaskAsync('I', text);
        var errors = interpreter.GetErrors();
        Assert.Contains(errors, e => e.Line == 6 && e.Code == 1001);
        Assert.Contains(errors, e => e.Line == 10 && e.Code == 1002 && e.ErrorToString().StartsWith("Line 10 |"));
        // A text with errors leaves no chart data.
        Assert.Empty(interpreter.GetChartData().X);
    }

    /// <summary>The texts 018's script builders write: a simulation (as the diffraction simulator assembles it), a search-match
    /// fit, a per-reflection profile fit with split asymmetry, and the FWHM and baseline fits of a Data file.</summary>
    [Fact]
    public async Task The_search_match_and_profile_fit_scripts_are_read_and_computed()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        // The file name on the Interval line is iron.xy, which the later fits read as their data.
        List<string> lines = [.. ProfileFitScriptBuilder.BuildRadiation(1.540562, 1.544390, 0.5, false).Split('\n'),
            "MonochromatorTwoTheta 0 // to apply Lorentz correction", SearchMatchPhaseScriptBuilder.DefaultProfileLine, "Chebyshev 0", "Interval 10.0 90.0 0.02 \"iron.xy\""];
        await interpreter.ExecuteTaskAsync('3', SearchMatchPhaseScriptBuilder.BuildFromLines("simulator", lines,
            [new SearchMatchPhaseScriptBuilder.PhaseBlock("Simulator", 1, "// Iron\nCell \"I m -3 m\" 2.8665\n\tZ 2\n\tFe 0 0 0 1 0.003")]));
        Assert.Empty(interpreter.GetErrors());
        var ticks = interpreter.GetOptionalChartData(reflections: true);
        // For the I-centred cell h + k + l must be even, so 110, 200 and 211 come first.
        Assert.Equal(["110", "200", "211"], ticks.ReflectionMillers[0][0].Select(m => $"{m[0]}{m[1]}{m[2]}"));

        await interpreter.ExecuteTaskAsync('M', SearchMatchPhaseScriptBuilder.Build("iron.xy", 1.540562, null, "Chebyshev @1", 0,
            [new SearchMatchPhaseScriptBuilder.PhaseBlock("Fe", 1, "Cell \"I m -3 m\" 2.8665\n\tFe 0 0 0 1 0.003")], lambda2: 1.544390, tau: 0.5));
        Assert.Empty(interpreter.GetErrors());
        // The fit runs against its own simulated pattern, so Rwp is near zero.
        Assert.True(interpreter.GetRwp() < 1e-4, $"Rwp {interpreter.GetRwp()}");

        string fit = ProfileFitScriptBuilder.Build(new ProfileFitRequest { ProfileShape = ProfileFitProfileShape.PerReflection, Asymmetry = ProfileFitAsymmetryModel.Split },
            ["iron.xy"], [44.67, 65.02], [1000, 150], 0);
        // The first peak starts off in position and height and is marked for refinement.
        await interpreter.ExecuteTaskAsync('M', fit.Replace("ReflectionXI 44.67 1000.0", "ReflectionXI @44.6 @900.0"));
        Assert.Empty(interpreter.GetErrors());
        // Any alerts that do appear concern only the Split object.
        Assert.All(interpreter.GetAlerts(), a => Assert.Equal("Split", a.ObjectClass));
        await interpreter.ExecuteTaskAsync('0');
        var peak = interpreter.GetResults()!.Experimentals[0].Phases[0].Reflections[0];
        Assert.Equal(44.67, peak.TwoTheta.Value, 1);
        Assert.True(peak.ProfileTotal.Fwhm.Value > 0 && peak.I.ESD > 0, $"{peak.ProfileTotal.Fwhm.Value} {peak.I}");

        // The FWHM data rise linearly with 2θ.
        File.WriteAllLines(Path.Combine(folder, "fwhm.xy"), [.. new[] { 30.0, 60, 90, 120 }.Select(x => FormattableString.Invariant($"{x} {0.05 + x / 1000}"))]);
        foreach (string script in new[] { ProfileFitScriptBuilder.BuildCagliotiScript("fwhm.xy"), ProfileFitScriptBuilder.BuildChebyshevScript("fwhm.xy", 0.1),
                     ProfileFitScriptBuilder.BuildBackgroundFunctionScript("fwhm.xy", "Polynomial", 0.1), ProfileFitScriptBuilder.BuildBackgroundFunctionScript("fwhm.xy", "CosineFourier", 0.1) })
        {
            await interpreter.ExecuteTaskAsync('W', script);
            Assert.Empty(interpreter.GetErrors());
        }
        await interpreter.ExecuteTaskAsync('I', "Data \"iron.xy\"\n\tBackgroundFile \"iron.xy\"\n");
        // Using the data file as its own background leaves no misfit.
        Assert.Equal(0, interpreter.GetRwp(), 12);
    }

    /// <summary>A cell as the CIF import writes it: a mixed Site with a fraction declared in place, an anisotropic atom.</summary>
    [Fact]
    public async Task A_site_with_in_place_fractions_and_an_isotropic_uanis_read_like_their_plain_forms()
    {
        // Na takes fNa = 0.25 and K takes 1 - fNa = 0.75 inside the one Site. The chlorine lines
        // are supplied by the caller.
        static string Cell(string chlorine, string chlorineChild) => string.Join("\n",
            "Experimental \"none\"", "\tRadiation 1.5406 1", "\tInterval 20 80 0.05", "\tPhase \"salt\"", "\t\tScale 1",
            "\t\tCell \"F m -3 m\" 5.64", "\t\t\tSite \"M\" 0 0 0 1 0.01", "\t\t\t\tNa (fNa = 0.25)", "\t\t\t\tK (1 - fNa)",
            chlorine, chlorineChild);
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('0', Cell("\t\t\tCl 1/2 1/2 1/2 1.2", "\t\t\t\tUanis 0.02 0.02 0.02 0 0 0"));
        Assert.Empty(interpreter.GetErrors());
        var anisotropic = interpreter.GetResults()!.Experimentals[0].Phases[0];
        // Site members are listed as atoms with their own occupations, followed by chlorine's 1.2.
        Assert.Equal([0.25, 0.75, 1.2], anisotropic.Cell.Atoms.Select(a => a.Occupation.Value));
        var problem = Assert.Single(interpreter.GetParameterProblems());
        Assert.Equal((10, 3, global::Pelrenia.Objects.ParameterProblemAction.Decrease), (problem.Line, problem.IndexInLine, problem.Action));

        await interpreter.ExecuteTaskAsync('0', Cell("\t\t\tCl 1/2 1/2 1/2 1.2 0.02", ""));
        var isotropic = interpreter.GetResults()!.Experimentals[0].Phases[0];
        // A Uanis with equal diagonal terms and no cross terms must give the same F² as a Uiso of
        // 0.02, to a relative 1e-9.
        Assert.Equal(isotropic.Reflections.Select(r => r.F2.Value), anisotropic.Reflections.Select(r => r.F2.Value), (a, b) => System.Math.Abs(a - b) < 1e-9 * a);
        // Na/K and Cl scatter differently, so 111 keeps a sizeable F².
        Assert.Contains(isotropic.Reflections, r => (r.H, r.K, r.L) == (1, 1, 1) && r.F2.Value > 1);
    }

    /// <summary>A rigid body as the CIF import writes it: the pose turns the member about the origin, and an edit of the cell rewrites the member so the body stays whole.</summary>
    [Fact]
    public async Task A_rigid_body_places_its_members_by_its_pose_and_an_edited_cell_rewrites_them()
    {
        // C2 lies 0.1 × 10 Å = 1 Å along x from C1. Turning it 90° about z moves it to (0.3, 0.4,
        // 0.3).
        static string Text(string a) => string.Join("\n",
            "Experimental \"none\"", "\tRadiation 1.5406 1", "\tInterval 20 60 0.05", "\tPhase \"body\"", "\t\tScale 1",
            $"\t\tCell \"P 1\" {a} 10 10 90 90 90", "\t\t\tRigidBody \"CC\"", "\t\t\t\tOrigin \"C1\"", "\t\t\t\tRotation 0 0 90", "\t\t\t\tShift 0 0 0",
            "\t\t\t\tMembers \"C2\"", "\t\t\tC \"C1\" 0.3 0.3 0.3 1 0.01", "\t\t\tC \"C2\" 0.4 0.3 0.3 1 0.01 // member");
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        await interpreter.ExecuteTaskAsync('0', Text("10"));
        Assert.Empty(interpreter.GetErrors());
        var member = interpreter.GetResults()!.Experimentals[0].Phases[0].Cell.Atoms[1];
        Assert.Equal((0.3, 0.4, 0.3), (System.Math.Round(member.X.Value, 9), System.Math.Round(member.Y.Value, 9), System.Math.Round(member.Z.Value, 9)));
        // With the cell unchanged, the rewrite returns the text as it was.
        Assert.Equal(Text("10"), interpreter.RewriteRigidMembersForEditedText(Text("10")));
        // With a = 12.5 the 1 Å offset becomes 0.08, so the member's x is rewritten to 0.38.
        string rewritten = interpreter.RewriteRigidMembersForEditedText(Text("12.5"));
        // After splitting the last line on spaces, the class and the label come first, so fields 2
        // to 4 are x, y and z.
        string[] fields = rewritten.Split('\n')[^1].Split(' ');
        Assert.Equal([0.38, 0.3, 0.3], fields[2..5].Select(f => System.Math.Round(double.Parse(f, CultureInfo.InvariantCulture), 9)));
        // The occupancy, displacement and trailing comment are kept.
        Assert.EndsWith(" 1 0.01 // member", rewritten);
    }

    /// <summary>The preferred orientations the program writes: MarchDollase (the simulator), POSphericalHarmonic (Telchar, sized by the error's hint).</summary>
    [Fact]
    public async Task Preferred_orientation_weighs_the_reflections_and_a_harmonic_of_the_wrong_size_names_the_size()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        string Text(string cell, string po) => string.Join("\n", "Experimental \"none\"", "\tRadiation 1.5406 1", "\tInterval 10 100 0.05",
            "\tPhase \"p\"", "\t\tScale 1", po, $"\t\tCell {cell}", "\t\t\tFe 0 0 0 1 0.01");
        async Task<Dictionary<(int, int, int), double>> Intensities(string po)
        {
            await interpreter.ExecuteTaskAsync('0', Text("\"P m -3 m\" 4", po));
            Assert.Empty(interpreter.GetErrors());
            return interpreter.GetResults()!.Experimentals[0].Phases[0].Reflections.ToDictionary(r => (r.H!.Value, r.K!.Value, r.L!.Value), r => r.I.Value);
        }
        var plain = await Intensities("");
        var march = await Intensities("\t\tMarchDollase [0 0 1] 0.8 1");
        // (r² cos²α + sin²α / r)^-3/2 with r = 0.8 gives r^-3 for the two {100} members along
        // [001] and r^1.5 for the four perpendicular to it, averaged over all six.
        Assert.Equal((2 * System.Math.Pow(0.8, -3) + 4 * System.Math.Pow(0.8, 1.5)) / 6, march[(1, 0, 0)] / plain[(1, 0, 0)], 9);
        var harmonic = await Intensities("\t\tPOSphericalHarmonic 0.2");
        // The cubic harmonic of order 4 goes as x⁴ + y⁴ + z⁴ - 3/5: 2/5 along [100], -4/15 along [111].
        Assert.Equal(-1.5, (harmonic[(1, 0, 0)] / plain[(1, 0, 0)] - 1) / (harmonic[(1, 1, 1)] / plain[(1, 1, 1)] - 1), 6);

        await interpreter.ExecuteTaskAsync('I', Text("\"P m m m\" 4 5 6", "\t\tPOSphericalHarmonic 0"));
        var error = Assert.Single(interpreter.GetErrors());
        Assert.Equal((1132, 6, (object)2), (error.Code, error.Line, error.Hint));
    }

    /// <summary>A peak moved by 2e-6° across the point where its reach (25 FWHM) ends changes the curve there by next to nothing, not by the height of its tail.</summary>
    [Fact]
    public async Task The_curve_does_not_jump_where_the_reach_of_a_peak_crosses_a_point()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        // With psVoigt FWHM 0.1, the reach of 25 FWHM is 2.5°, so for a peak near 40 the point at
        // 37.5 sits exactly at the edge.
        async Task<double> AtEdgeAsync(string position)
        {
            await interpreter.ExecuteTaskAsync('I', string.Join("\n", "Experimental \"none\"", "\tRadiation 1.5406 1", "\tInterval 35 45 0.01",
                "\tPhase \"reference\"", "\t\tpsVoigt 0.1 1", $"\t\tReflectionXI {position} 1000"));
            Assert.Empty(interpreter.GetErrors());
            var chart = interpreter.GetChartData();
            return chart.Yc[0][0][Array.FindIndex(chart.X[0][0], x => System.Math.Abs(x - 37.5) < 1e-6)];
        }
        // Crossing the edge by 2e-6° must change the curve there by less than 0.0005.
        Assert.Equal(await AtEdgeAsync("40.000001"), await AtEdgeAsync("39.999999"), 3);
    }

    /// <summary>An FPA object the diffractometer export writes spreads the peak as its aberration does: the flat-specimen error moves the centroid by a third of its end, -α² cot θ / 4.</summary>
    [Fact]
    public async Task The_equatorial_divergence_of_the_instrument_profile_moves_a_peak_by_its_flat_specimen_error()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        async Task<(double Centroid, double Area)> PeakAsync(string fpa)
        {
            await interpreter.ExecuteTaskAsync('I', string.Join("\n", "Experimental \"none\"", "\tRadiation 1.5406 1", "\tInterval 35 45 0.002", fpa,
                "\tPhase \"reference\"", "\t\tpsVoigt 0.05 0", "\t\tReflectionXI 40 1000"));
            Assert.Empty(interpreter.GetErrors());
            Assert.Empty(interpreter.GetAlerts());
            var chart = interpreter.GetChartData();
            double[] x = chart.X[0][0], y = chart.Yc[0][0];
            // The centroid is the y-weighted mean of x, and the area is the sum of y times the
            // 0.002° step.
            return (x.Zip(y).Sum(p => p.First * p.Second) / y.Sum(), y.Sum() * 0.002);
        }
        var (centroid, area) = await PeakAsync("");
        var (spread, spreadArea) = await PeakAsync("\tEquatorialDivergence 2");
        // With α = 2° and θ = 20°: -(0.0349)² / (4 · 0.364) rad ≈ -0.048°, so the expected shift
        // is about -0.016°.
        double end = -System.Math.Pow(2 * System.Math.PI / 180, 2) / (4 * System.Math.Tan(20 * System.Math.PI / 180)) * 180 / System.Math.PI;
        Assert.Equal(40, centroid, 6);
        Assert.Equal(end / 3, spread - centroid, 4);
        // Spreading the peak moves it but must keep its area.
        Assert.Equal(area, spreadArea, 3);
    }

    /// <summary>The sample absorption the instrument lines write: a capillary weakens the low angles more, a fixed incidence angle goes as 2 / (1 + sin ω / sin(2θ - ω)).</summary>
    [Fact]
    public async Task A_capillary_and_a_fixed_incidence_angle_weigh_the_reflections_by_their_absorption()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        async Task<Dictionary<(int, int, int), (double I, double TwoTheta)>> Intensities(string absorption)
        {
            await interpreter.ExecuteTaskAsync('0', string.Join("\n", "Experimental \"none\"", "\tRadiation 1.5406 1", "\tInterval 10 100 0.05", absorption,
                "\tPhase \"p\"", "\t\tScale 1", "\t\tCell \"P m -3 m\" 4", "\t\t\tFe 0 0 0 1 0.01"));
            Assert.Empty(interpreter.GetErrors());
            Assert.DoesNotContain(interpreter.GetAlerts(), a => a.Code == 2001);
            return interpreter.GetResults()!.Experimentals[0].Phases[0].Reflections.ToDictionary(r => (r.H!.Value, r.K!.Value, r.L!.Value), r => (r.I.Value, r.TwoTheta.Value));
        }
        var plain = await Intensities("");
        var capillary = await Intensities("\tCapillary 1 2 0 0");
        // The higher-angle 211 keeps over 1.2 times the relative intensity of 100.
        Assert.True(capillary[(2, 1, 1)].I / plain[(2, 1, 1)].I > 1.2 * capillary[(1, 0, 0)].I / plain[(1, 0, 0)].I);
        var grazing = await Intensities("\tIncidentAngle 5");
        // The exit angle is 2θ - ω, using the plain run's 2θ for 110.
        double omega = 5 * System.Math.PI / 180, exit = plain[(1, 1, 0)].TwoTheta * System.Math.PI / 180 - omega;
        // The intensity ratio must match 2 / (1 + sin ω / sin(2θ - ω)) to 9 digits.
        Assert.Equal(2 / (1 + System.Math.Sin(omega) / System.Math.Sin(exit)), grazing[(1, 1, 0)].I / plain[(1, 1, 0)].I, 9);
    }

    /// <summary>The microstructure lines the diffraction simulator writes next to MarchDollase are read: a smaller VoigtianSize widens the peaks, and the simulator's own text runs.</summary>
    [Fact]
    public async Task A_smaller_crystallite_size_widens_the_peaks_and_the_simulators_microstructure_text_runs()
    {
        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        interpreter.SetWorkFolder(folder, "work");
        async Task<double> Fwhm111(string size)
        {
            // The size line is appended under the phase after the Si atom.
            await interpreter.ExecuteTaskAsync('0', Inscription("truth", "5.4309", "1000") + $"\n\t\tVoigtianSize {size} 0.5");
            Assert.Empty(interpreter.GetErrors());
            return interpreter.GetResults()!.Experimentals[0].Phases[0].Reflections.Single(r => (r.H, r.K, r.L) == (1, 1, 1)).ProfileTotal.Fwhm.Value;
        }
        double large = await Fwhm111("1000"), small = await Fwhm111("@200");
        // Size 200 must more than double the 111 width. The instrument profile alone already
        // exceeds 0.1.
        Assert.True(small > 2 * large && large > 0.1, $"{large} {small}");

        StructureModel model = new StructureEditor().FromCellText("Cell \"F m -3 m\" 3.615\n\tCu \"Cu1\" 0 0 0 1 0.01\n").Model!;
        using var simulator = new DiffractionSimulator();
        var microstructure = new SimulationMicrostructure(250, 0.5, 0.002, 0.5, new SimulationPreferredOrientation([1, 1, 1], 0.9), new SimulationFaults(0.02, 0.01));
        // The simulator path runs with preferred orientation and faults and must return no errors.
        SimulatedPattern pattern = simulator.Simulate(new SimulationRequest(model, new SimulationRadiation(1.5406, null, 0), 40, 100, 0.02, true, microstructure), TestContext.Current.CancellationToken)!;
        Assert.Empty(pattern.Errors);
    }

    [Fact]
    public void The_scattering_factors_give_the_electron_count_at_zero_angle()
    {
        foreach (string element in ScatteringFactors.Elements)
        {
            int z = global::Pelrenia.Objects.Atoms.AtomicWeight.AtomicInfos.First(a => a.Symbol == element).AtomicNumber;
            // At zero angle each tabulated element's factor must lie within 0.06 of its atomic
            // number.
            Assert.True(System.Math.Abs(ScatteringFactors.F(element, 0) - z) < 0.06, element);
        }
    }
}
