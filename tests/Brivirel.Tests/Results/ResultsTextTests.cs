/*
 * Checks the plain-text results writer and the helpers around it, using one quartz refinement with
 * a single phase and a single atom. The text tests split the output on CRLF and locate the Chi²
 * line, because the line after it depends on whether a robust esd method was used. The temperature
 * tests cover two pieces. The applier merges stored per-experimental temperatures into the results
 * and redoes the thermal analysis. The store has to leave a file it cannot parse exactly as it
 * found it.
 */
using System.Collections.ObjectModel;
using BaseLibrary.Numbers;
using Pelrenia.Results;
using Pelrenia.Results.Text;
using Pelrenia.Workspace;

namespace Brivirel.Tests.Results;

public class ResultsTextTests
{
    /// <summary>
    /// Builds a fresh object on each call, so tests that add experimentals or set a thermal input
    /// do not affect each other; robust switches the corrected esd method on.
    /// </summary>
    private static ResultsMain Results(bool robust) => new()
    {
        WorkName = "Quartz", Chi2 = 1.5, Rwp = 0.08, Rp = 0.06, RExp = 0.05, r2 = 0.99, TotalPoints = 4000,
        HasRobustEsd = robust, RobustEsdMethod = robust ? "Newey-West" : null,
        Experimentals = new ObservableCollection<ResultsExperimental>
        {
            new()
            {
                Label = "P1", Points = 4000,
                Phases =
                [
                    new ResultsPhase
                    {
                        Label = "Quartz", Percentage = new NumberESD(100, 0), RBragg = 0.03, RF = 0.02,
                        Cell = new ResultsCell
                        {
                            A = new NumberESD(4.9134, 0.0002), B = new NumberESD(4.9134, 0.0002), C = new NumberESD(5.4052, 0.0003),
                            Alpha = new NumberESD(90, 0), Beta = new NumberESD(90, 0), Gamma = new NumberESD(120, 0),
                            SGHM = "P 32 2 1", SGNum = 154,
                            Atoms = [new ResultsAtom { Label = "Si1", Type = "Si4+", Multiplicity = 3, Wyckoff = 'a',
                                X = new NumberESD(0.4697, 0.0003), Y = new NumberESD(0, 0), Z = new NumberESD(0, 0),
                                Occupation = new NumberESD(1, 0), Uiso = new NumberESD(0.0061, 0.0004) }]
                        }
                    }
                ]
            }
        }
    };

    [Fact]
    public void ResultsTextWritesEsdValuesAndTheCorrectedEsdLineAfterChi2()
    {
        string[] lines = new ResultsMainText().GetResultText(Results(robust: true)).Split("\r\n");

        int chi2 = Array.FindIndex(lines, l => l.StartsWith("Chi²:", StringComparison.Ordinal));
        // Chi² is written with five decimals.
        Assert.Equal("Chi²: 1.50000", lines[chi2]);
        // With a robust esd, the method name comes on the very next line after Chi².
        Assert.Equal("Corrected esd: Newey-West", lines[chi2 + 1]);
        // Values with an esd print its last digits in brackets: 4.9134 with esd 0.0002 becomes
        // 4.9134(2).
        Assert.Contains("    a / Å: 4.9134(2)", lines);
        // Values with a zero esd print bare, so y, z and the occupancy read 0 0 1.
        Assert.Contains("      Si1 Si4+ 3 a 0.4697(3) 0 0 1 0.0061(4)", lines);
        // Without a robust method, no corrected esd line is written at all.
        Assert.DoesNotContain(new ResultsMainText().GetResultText(Results(robust: false)).Split("\r\n"), l => l.StartsWith("Corrected esd:"));
    }

    // The saved results text puts the run analysis right below the Chi² and Corrected esd pair.
    [Fact]
    public void TheAnalysisGoesRightBelowTheCorrectedEsdLine()
    {
        // The composer receives the finished text and an analysis block, here the single word
        // Analysis, to place into it.
        string[] lines = new Brivirel.ViewModels.Results.ResultsTextComposer().Compose(new ResultsMainText().GetResultText(Results(robust: true)), "Analysis").Split("\r\n");

        int chi2 = Array.FindIndex(lines, l => l.StartsWith("Chi²:", StringComparison.Ordinal));
        Assert.Equal(["Chi²: 1.50000", "Corrected esd: Newey-West", "Analysis"], lines[chi2..(chi2 + 3)]);
    }

    [Fact]
    public void SignedPercentAndTemperatureTexts()
    {
        // Fractions are shown as percent: 0.123 becomes +12.3, and the esds 0.004 and 0.006 become
        // 0.4 and the bracketed 0.6.
        Assert.Equal("+12.3 ± 0.4 (0.6)%", ResultsSiteContribution.SignedPercentText(0.123, 0.004, 0.006));
        // NaN esds are dropped, leaving just the signed value with one decimal.
        Assert.Equal("-5.0%", ResultsSiteContribution.SignedPercentText(-0.05, double.NaN, double.NaN));
        // A NaN value gives no text at all.
        Assert.Null(ResultsSiteContribution.SignedPercentText(double.NaN, 0.01, 0.01));
        // A temperature of 293.2 with esd 0.5 is written as 293.2(5) K.
        Assert.Equal("293.2(5) K", MeasurementTemperatureSourceText.Describe(new ResultsExperimental { MeasurementTemperatureK = 293.2, MeasurementTemperatureEsd = 0.5 }));
    }

    [Fact]
    public void StoredTemperaturesApplyExceptWhereTheModelDeclaresOne()
    {
        ResultsMain results = Results(robust: false);
        results.Experimentals.Add(new ResultsExperimental { Label = "P2", MeasurementTemperatureK = 100, MeasurementTemperatureSource = MeasurementTemperatureSource.Pelrenia });
        results.Experimentals.Add(new ResultsExperimental { Label = "P3", MeasurementTemperatureK = 400, MeasurementTemperatureSource = MeasurementTemperatureSource.User });

        // P1 has a stored 295, P2 a stored 500, and P3 none.
        new MeasurementTemperatureApplier().Apply(results, new Dictionary<string, double> { ["P1"] = 295, ["P2"] = 500 });

        // A stored temperature that is taken in is marked with the User source.
        Assert.Equal((295.0, MeasurementTemperatureSource.User), (results.Experimentals[0].MeasurementTemperatureK!.Value, results.Experimentals[0].MeasurementTemperatureSource));
        // P2's own temperature, from the Pelrenia source, is kept over its stored 500.
        Assert.Equal((100.0, MeasurementTemperatureSource.Pelrenia), (results.Experimentals[1].MeasurementTemperatureK!.Value, results.Experimentals[1].MeasurementTemperatureSource));
        // P3's user-sourced 400 has no stored counterpart, so it is cleared.
        Assert.Null(results.Experimentals[2].MeasurementTemperatureK);
    }

    [Fact]
    public void AnAppliedTemperatureRemakesTheThermalAnalysisAndAClearedOneLeavesItWithout()
    {
        ResultsMain results = Results(robust: false);
        ResultsCell cell = results.Experimentals[0].Phases[0].Cell;
        // One Si–O bond between two sites is enough for the analysis to produce site results.
        cell.ThermalInput = new ThermalInput
        {
            Sites = [new ThermalInputSite { Labels = ["Si1"], Nox = 4, Mass = 28.09, U = [0.006, 0.006, 0.006, 0, 0, 0] },
                new ThermalInputSite { Labels = ["O1"], Nox = -2, Mass = 16.00, U = [0.01, 0.01, 0.01, 0, 0, 0] }],
            Bonds = [new ThermalInputBond { Central = 0, Neighbor = 1, Vector = [1.61, 0, 0], R0 = 1.624 }],
        };

        new MeasurementTemperatureApplier().Apply(results, new Dictionary<string, double> { ["P1"] = 295 });
        // The source text says the temperature was entered for this work, and the
        // temperature-dependent valence term becomes finite.
        Assert.Equal((295.0, "entered for this work"), (cell.Thermal.TemperatureK!.Value, cell.Thermal.TemperatureSource));
        Assert.True(double.IsFinite(cell.Thermal.Sites[0].BondValenceSumDifferential.Value));

        // An empty map clears the temperature, and the Debye temperature turns NaN without one.
        new MeasurementTemperatureApplier().Apply(results, new Dictionary<string, double>());
        Assert.Null(cell.Thermal.TemperatureK);
        Assert.True(double.IsNaN(cell.Thermal.Sites[0].ApparentDebyeTemperature.Value));
    }

    [Fact]
    public void RecordingATemperatureKeepsAnUnreadableTemperatureFile()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            string path = MeasurementTemperatureStore.PathOf(folder);
            // The JSON is cut off mid-object, so the store cannot read it.
            const string unreadable = "{\"schemaVersion\": 1, \"experimentals\": {\"P1\": 295,";
            File.WriteAllText(path, unreadable);

            // Anything Write throws is caught, because only the file's content is under test.
            Record.Exception(() => new MeasurementTemperatureStore().Write(folder, "P2", 300));

            // The unreadable file is left unchanged.
            Assert.Equal(unreadable, File.ReadAllText(path));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
