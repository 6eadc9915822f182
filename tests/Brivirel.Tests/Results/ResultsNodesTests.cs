/*
 * Feeds hand-built results objects into the view models for the cell, data, composition histogram
 * and plausibility nodes, then reads back what each one exposes. Each node is filled by SetResults
 * or SetAnalysis, and the tests then empty it with a null argument or Clear. The cell test sets
 * plausibility findings before the results, and atoms are flagged by matching a finding's
 * phase/label subject.
 */
using BaseLibrary.Numbers;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Results;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using Pelrenia.Analysis;
using Pelrenia.Results;

namespace Brivirel.Tests.Results;

/// <summary>The results tree's nodes, filled from a results object the test builds (the Interpreter is not in yet).</summary>
public class ResultsNodesTests : IClassFixture<ViewModelServices>
{
    // The results text and analysis services, as the main bootstrapper registers them.
    public ResultsNodesTests() => new VMResultsBootstrappers();

    /// <summary>
    /// A cubic NaCl cell with two symmetry operations and two atoms; the finding subject NaCl/Na
    /// refers to the first of these atoms.
    /// </summary>
    private static ResultsCell NaCl() => new()
    {
        A = new NumberESD(5.6402, 0.0003), B = new NumberESD(5.6402, 0.0003), C = new NumberESD(5.6402, 0.0003),
        Alpha = new NumberESD(90, 0), Beta = new NumberESD(90, 0), Gamma = new NumberESD(90, 0),
        SGHM = "F m -3 m", SGNum = 225, Laue = "pm-3m",
        SymmetryOperations = ["x,y,z", "-x,-y,-z"],
        Atoms = [new ResultsAtom { Label = "Na", Type = "Na+" }, new ResultsAtom { Label = "Cl", Type = "Cl-" }],
    };

    [Fact]
    public void CellNodeShowsTheCellAndFlagsAtomsByTheirFindings()
    {
        var cell = new ResultsCellViewModel();
        // An error outranks a warning on the same atom; a finding of another phase is not matched.
        cell.SetPhaseFindings("NaCl", [
            new PlausibilityFinding("warning", "U", "Large U", "", Subject: "NaCl/Na"),
            new PlausibilityFinding("error", "OCC", "Occupancy above 1", "", Subject: "NaCl/Na"),
            new PlausibilityFinding("error", "OCC", "Other phase", "", Subject: "KCl/Cl")]);
        cell.SetResults(NaCl());

        Assert.Equal("F m -3 m", cell.SGHM);
        // The Laue class is shown without the leading p it was given with.
        Assert.Equal("m-3m", cell.Laue);
        Assert.Equal(5.6402, cell.A.Value);
        // Symmetry operations are numbered from 1, in their given order.
        Assert.Equal(["1: x,y,z", "2: -x,-y,-z"], cell.SymmetryOperations.ToArray());
        Assert.Equal(["Na", "Cl"], cell.Atoms.Select(a => a.Label));
        // Na carries both a warning and an error, and its flag shows the error's text.
        Assert.Equal(("!", "Occupancy above 1"), (cell.Atoms[0].Flag, cell.Atoms[0].FlagText));
        Assert.Equal(string.Empty, cell.Atoms[1].Flag);

        // A null results object clears the atoms and the text fields.
        cell.SetResults(null!);
        Assert.Empty(cell.Atoms);
        Assert.Equal(string.Empty, cell.SGHM);
    }

    [Fact]
    public void DataNodeListsFilesPropertiesAndFunctions()
    {
        var data = new ResultsDataViewModel();
        data.SetResults(new ResultsData
        {
            Label = "xrd1", Files = ["nacl.xy"], Points = 4000,
            ParametersOthers = [(1, "Wavelength", "1.5406"), (0, "Radiation", "CuKa")],
            Functions = [new ResultsObjectsGeneral { Name = "Background" }],
        });

        Assert.Equal(["nacl.xy"], data.Files);
        Assert.Equal(4000, data.TotalExperimentalPoints);
        // One row per property, in the order of their index.
        Assert.Equal(["Radiation", "Wavelength"], data.Properties.Select(p => p.Name));
        Assert.Equal(["Background"], data.Functions.Select(f => f.Name));
    }

    [Fact]
    public void CompositionHistogramDrawsTheChosenFraction()
    {
        var histogram = new ResultsCompositionHistogramViewModel();
        histogram.SetResults(new ResultsCompositionDistribution
        {
            Variable = "x",
            Slices = [new() { X = 0.1, VolumeFraction = 0.25, MassFraction = 0.2 }, new() { X = 0.3, VolumeFraction = 0.75, MassFraction = 0.8 }],
        });
        var bars = (ColumnSeries<ObservablePoint>)histogram.Series[0];

        Assert.True(histogram.HasBars);
        Assert.Equal([0.25, 0.75], bars.Values!.Select(p => p.Y!.Value));
        // Half a zone of padding on each side of the first and last bars.
        Assert.Equal(0.0, histogram.XAxes[0].MinLimit!.Value, 9);

        // Changing the selected fraction refills the same series object with the mass fractions.
        histogram.SelectedFraction = "Mass fraction";
        Assert.Equal([0.2, 0.8], bars.Values!.Select(p => p.Y!.Value));

        histogram.Clear();
        Assert.False(histogram.HasBars);
    }

    [Fact]
    public void PlausibilityNodeListsTheRunsFindingsErrorsFirst()
    {
        var results = new ResultsMain { Chi2 = 4, Experimentals = [], Datas = [] };
        // Only the results and the diverged flag matter here; the two other inputs are null.
        RunAnalysis analysis = RunAnalysisBuilder.Build(new RunAnalysisInput(results, null!, null!, Diverged: true),
                                                        new PlausibilityChecker(), new SerialCorrelationEsdFactor());
        var node = new ResultsPlausibilityViewModel();

        node.SetAnalysis(analysis);

        // A Chi² of 4 gives a goodness of fit of 2, its square root.
        Assert.Equal(2.0, analysis.Gof);
        // The divergence produces an error finding, which is listed before any warning.
        Assert.Equal("error", node.Findings[0].Severity);
        Assert.Contains(node.Findings, f => f.Message.Contains("diverged"));
        // Every finding counts as either an error or a warning.
        Assert.Equal(node.Findings.Count, node.ErrorCount + node.WarningCount);

        node.SetAnalysis(null);
        Assert.Empty(node.Findings);
    }
}
