using Pelrenia.Agent.Knowledge;
using Pelrenia.Math.Matrix;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Brivirel.Tests.Pelrenia;

public class RefinementRulesTests
{
    private static Restraint Restraint(Pools pools, params string[] parameters) =>
        new(new ObjectFields(pools, "Restraint", [.. parameters.Select((p, i) => (NodeType.Number, p, i))], [], 12));

    [Fact]
    public void RestraintsPenaliseTheDistanceToTheirTarget()
    {
        var pools = new Pools();
        var a = new Variable("a", 1.2, isFit: true);
        a.SetIndexPool(0);
        pools.VariablesTryAdd(a);
        var twice = new Variable("twice", pools.ReadNode("2 * a", 3, 0));
        twice.SetIndexPool(1);
        pools.VariablesTryAdd(twice);

        // (a - 1.0) / 0.1 = 2 and (2a - 2.6) / 0.2 = -1; the weight 4 multiplies each square.
        var block = new RestraintSet(pools, [Restraint(pools, "a", "1.0", "0.1", "\"bond\"").ToTerm(),
                                              Restraint(pools, "twice", "2.6", "0.2").ToTerm()], weight: 4);
        IReadOnlyList<RestraintEvaluation> rows = block.Evaluate();
        Assert.Equal(("bond", 2.0, 16.0), (rows[0].Label, Math.Round(rows[0].Residual, 9), Math.Round(rows[0].Contribution, 9)));
        Assert.Equal(("restraint_12", -1.0, 4.0), (rows[1].Label, Math.Round(rows[1].Residual, 9), Math.Round(rows[1].Contribution, 9)));

        // The rows of the sum of squares are sqrt(weight) * residual, and their derivative by a is
        // sqrt(4)/0.1 and sqrt(4)*2/0.2, through the defined variable.
        block.CalculateYc();
        Assert.Equal([4.0, -2.0], block.Yc[0].Select(v => Math.Round(v, 9)));
        block.SaveYcBeforeOptimization();
        Assert.False(block.CalculeYDeriv(0, 0, isDualSide: true, 0));
        Assert.Equal([20.0, 20.0], a.DerivY[0][0].Select(v => Math.Round(v, 5)));
        Assert.Equal(1.2, a.GetValue());

        // A sigma that is not positive is an error of the text.
        Restraint(pools, "a", "1", "0");
        Assert.Equal(1, pools.ErrorsCount());
    }

    /// <summary>
    /// Least squares through the engine's own pieces: the residual rows and their numerical
    /// derivatives come from a restraint block (model - data per point), and each Gauss-Newton step
    /// is the coupled one-by-one solve of the normal equations for (p, q).
    /// </summary>
    private static (double P, double Q, int Steps) Fit(string model, double[] x, double[] y, double p0, double q0)
    {
        var pools = new Pools();
        var p = new Variable("p", p0, isFit: true);
        var q = new Variable("q", q0, isFit: true);
        p.SetIndexPool(0);
        q.SetIndexPool(1);
        pools.VariablesTryAdd(p);
        pools.VariablesTryAdd(q);
        var terms = x.Select((xi, i) => Restraint(pools, model.Replace("X", $"({xi})"), $"{y[i]}", "1").ToTerm()).ToList();
        var block = new RestraintSet(pools, terms);

        for (int step = 1; step <= 30; step++)
        {
            block.CalculateYc();
            double[] rows = block.Yc[0];
            block.SaveYcBeforeOptimization();
            block.CalculeYDeriv(0, 0, isDualSide: true, 0);
            block.CalculeYDeriv(1, 0, isDualSide: true, 0);
            double[] jp = p.DerivY[0][0], jq = q.DerivY[0][0];
            double Dot(double[] a, double[] b) => a.Zip(b, (u, v) => u * v).Sum();

            Assert.True(MatrixMethods.TryInverseLU(new MatrixArrays(new[] { new[] { Dot(jp, jp) } }), out iMatrix inverse));
            var coupled = OneByOneCoupling.Solve(inverse, [true], [Dot(jp, jq)], Dot(jq, jq), -Dot(jq, rows), 0, [-Dot(jp, rows)])!;
            p.UpdateDelta(coupled.DeltaJ[0]);
            q.UpdateDelta(coupled.DeltaO);
            if (Math.Abs(coupled.DeltaO) < 1e-9 && Math.Abs(coupled.DeltaJ[0]) < 1e-9)
                return (p.GetValue(), q.GetValue(), step);
        }
        return (p.GetValue(), q.GetValue(), int.MaxValue);
    }

    [Fact]
    public void LeastSquaresConvergesOnALinearAndANonlinearModel()
    {
        double[] x = [0, 1, 2, 3, 4, 5];

        // y = 1 + 2x: the first step lands on the solution, the second only confirms it.
        var line = Fit("p + q * X", x, [.. x.Select(v => 1 + 2 * v)], 0, 0);
        Assert.Equal((1.0, 2.0), (Math.Round(line.P, 6), Math.Round(line.Q, 6)));
        Assert.Equal(2, line.Steps);

        // y = 3 exp(-0.7 x) from (1, 0.2).
        var decay = Fit("p * exp(0 - q * X)", x, [.. x.Select(v => 3 * Math.Exp(-0.7 * v))], 1, 0.2);
        Assert.Equal((3.0, 0.7), (Math.Round(decay.P, 6), Math.Round(decay.Q, 6)));
        Assert.True(decay.Steps < 30);
    }

    [Fact]
    public void CovarianceOfAStraightLineFit()
    {
        // y = p0 + p1 x at x = 0, 1, 2 with unit weights: the normal matrix is [[3, 3], [3, 5]]
        // and its inverse (the covariance at Chi2 = 1) is [[5, -3], [-3, 3]] / 6. A third
        // parameter with no effect (null column) is left out and undetermined.
        var normal = new MatrixArrays(new[] { new[] { 3.0, 3.0, 0.0 }, new[] { 0.0, 5.0, 0.0 }, new[] { 0.0, 0.0, 0.0 } });
        var result = new FullParameterCovariance().Compute(normal, [true, true, true]);

        Assert.True(result.Converged);
        Assert.Equal([2], result.NullColumns);
        Assert.Equal([true, true, false], result.Determined);
        double[,] covariance = new double[2, 2];
        for (int i = 0; i < 2; i++)
            for (int j = 0; j < 2; j++)
                covariance[i, j] = result.Inverse[i, j];
        Assert.Equal(5.0 / 6, covariance[0, 0], 12);
        Assert.Equal(-0.5, covariance[0, 1], 12);
        Assert.Equal(0.5, covariance[1, 1], 12);

        var parameters = new ParameterCovariance([7, 9], [true, true], covariance, 0.9);
        Assert.Equal(-3 / Math.Sqrt(15), parameters.Correlation(0, 1), 12);
    }

    [Fact]
    public void ObjectHelpJoinsTheCatalogueAndTheManual()
    {
        var help = new ObjectHelpService().GetObjectHelp("restraint");

        Assert.NotNull(help);
        Assert.Contains("Can appear under: Calculation", help);
        Assert.Contains("sigma must be more than 0", help);
        Assert.Null(new ObjectHelpService().GetObjectHelp("NoSuchObject"));
        Assert.Contains("RestraintWeight", ManualLibrary.Embedded().FindSection("Restraints")!.Text);
    }

    // Object help on an atom line ("Na 0 0 0 1") shows the atom entry of the catalogue.
    [Fact]
    public void ObjectHelpOnAnElementSymbolShowsTheAtomEntry() =>
        Assert.StartsWith("# AtomSymbol", new ObjectHelpService().GetObjectHelp("Na"));
}

public class SoftwareCitationTests
{
    [Fact]
    public void CitationIsReadFromTheReferenceFileAndWrittenInApaStyle()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var citation = new global::Pelrenia.Citation.SoftwareCitation();
        Assert.Null(citation.TryRead(folder));

        File.WriteAllLines(Path.Combine(folder, "brivirel_reference.ris"),
        [
            "TY  - COMP", "AU  - Doe, J.", "AU  - Roe, R.", "TI  - Brivirel", "ET  - 2.1", "PY  - 2026", "DO  - 10.1/b", "ER  - ",
            "TY  - COMP", "AU  - Doe, J.", "TI  - Pelrenia", "PY  - 2025", "UR  - https://pelrenia.example", "ER  - ",
        ]);
        var record = citation.TryRead(folder)!;

        Assert.Equal("Doe, J., & Roe, R. (2026). Brivirel (Version 2.1) [Computer software]. https://doi.org/10.1/b", citation.Apa(record, record.Brivirel));
        Assert.Equal("Doe, J. (2025). Pelrenia [Computer software].", citation.Apa(record, record.Pelrenia, false));
    }
}
