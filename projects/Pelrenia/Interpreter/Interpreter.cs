using System.Globalization;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects;
using Pelrenia.Results;

namespace Pelrenia.Interpreter;

/// <summary>
/// The Pelrenia engine (see <see cref="InscriptionReader"/> for the language it reads). A text is read
/// into a model whose numbers marked @ or ! are refined by damped least squares (Levenberg-Marquardt)
/// against the experimental data; the refined values and their esds are written back into the text.
/// </summary>
public sealed partial class Interpreter : IInterpreter
{
    private readonly object stateLock = new();
    private readonly Queue<Exception> exceptions = new();
    private IProgress<PelreniaProgressArgument>? progress;
    private string? folder, name;
    private volatile bool cancel;
    private bool readLimits;

    private string text = string.Empty;
    private InscriptionReader? model;
    private List<Error> errors = [];
    /// <summary>The errors of the last finished pass, read without waiting for a running one.</summary>
    private volatile Error[] publishedErrors = [];
    private double[][][] yc = [];
    private double[][][] yb = [];
    private double[][][][] phaseCurves = [];
    private double[][] covariance = [];
    private List<Variable> fitted = [];
    private double chi2 = double.NaN, rwp = double.NaN, ssr = double.NaN;
    private bool completed, experimentalChanged, postCalculationException;
    private LastRunInfo? lastRun;
    private ResultsMain? results;
    private string[] previousFiles = [];

    public void SetWorkFolder(string? folder, string? name)
    {
        this.folder = folder;
        this.name = name;
    }

    public void SetProgressNotification(IProgress<PelreniaProgressArgument> progress) => this.progress = progress;

    /// <summary>True: the min/max limits written with a variable (rest={min a max b}) bound its refined value.</summary>
    public void SetFunctionLimitReader(bool value) => readLimits = value;

    public void ExecuteCancel() => cancel = true;

    public Task ExecuteTaskAsync(char pass, string? inscription = null) => Task.Run(() =>
    {
        lock (stateLock)
        {
            try { Execute(pass, inscription); }
            catch (Exception ex)
            {
                exceptions.Enqueue(ex);
                postCalculationException = completed;
                errors.Add(new Error { Code = 9000, MessageError = ex.Message, ObjectClass = ex.GetType().Name });
            }
            // A cancel asked for before the pass began still stops it; it ends with the pass.
            finally
            {
                cancel = false;
                publishedErrors = errors.ToArray();
            }
        }
    });

    private void Execute(char pass, string? inscription)
    {
        // Reload ('r') drops the model, its results (χ² too) and errors and reads nothing: the next pass given a text reads it;
        // one without a text (a chart or results pass) has no model then and does nothing.
        if (pass == 'r') { model = null; results = null; lastRun = null; errors = []; chi2 = rwp = double.NaN; return; }
        if (inscription is not null)
        {
            if (!Read(inscription)) return;
        }
        else if (model is null || errors.Count > 0) return;

        switch (pass)
        {
            case 'S': Refine(1, false); break;
            case 'W': Refine(System.Math.Max(model!.Cycles, 1), false); break;
            case 'M': Refine(200, true); break;
            case '0': Evaluate(true); results = BuildResults(); break;
            case '1': case '2': case '3': case '4': Evaluate(true); break;
            case 'D': Evaluate(); ComputeImpact(); break;
            default: Evaluate(); break;
        }
        WriteIntervalFiles();
        completed = true;
        Report($"{Name(pass)}: χ² = {chi2.ToString("G6", CultureInfo.InvariantCulture)}, Rwp = {(rwp * 100).ToString("F3", CultureInfo.InvariantCulture)} %");
    }

    private static string Name(char pass) => pass switch { 'S' => "Step", 'W' => "Walk", 'M' => "Marathon", '0' => "Results", _ => "Interpret" };

    private void Report(string message) => progress?.Report(new PelreniaProgressArgument { Terminal = message + Environment.NewLine });

    /// <summary>Writes the calculated pattern of each Interval that names a file, into the work folder.</summary>
    private void WriteIntervalFiles()
    {
        for (int i = 0; i < model!.Experimentals.Count; i++)
            if (model.Experimentals[i] is { IntervalFile: { } file, HasData: false } e && e.X.Length > 0)
                File.WriteAllLines(folder is null ? file : Path.Combine(folder, file), e.X[0].Select((x, k) =>
                    x.ToString("R", CultureInfo.InvariantCulture) + " " + yc[i][0][k].ToString("R", CultureInfo.InvariantCulture)));
    }

    /// <summary>Reads the text and its data; false when it has errors.</summary>
    private bool Read(string inscription)
    {
        text = inscription;
        completed = false;
        postCalculationException = false;
        results = null;
        lastRun = null;
        covariance = [];
        hac = null;
        refined = false;
        var reader = new InscriptionReader(inscription);
        reader.Read(inscription);
        model = reader;
        errors = reader.Errors;
        if (errors.Count == 0) LoadData();
        fitted = reader.Pools.VariablesRead().Values.Where(v => v.IsFit).ToList();
        // The esds a text writes with all its refined numbers (Telchar's final text: those of its last refining pass)
        // are the covariance's diagonal until a pass here refines, so the results of that text keep them.
        double[] esds = [.. fitted.Select(v => reader.Slots.FirstOrDefault(s => ReferenceEquals(s.Variable, v))?.Esd ?? double.NaN)];
        if (esds.Length > 0 && esds.All(e => e > 0)) covariance = [.. esds.Select((e, p) => esds.Select((_, q) => p == q ? e * e : 0).ToArray())];
        if (errors.Count > 0)
        {
            yc = yb = [];
            chi2 = rwp = double.NaN;
            return false;
        }
        string[] files = reader.Experimentals.SelectMany(e => e.Files).ToArray();
        experimentalChanged = !files.SequenceEqual(previousFiles);
        previousFiles = files;
        return true;
    }

    private void LoadData()
    {
        foreach (ExperimentalModel e in model!.Experimentals)
        {
            var x = new List<double[]>();
            var y = new List<double[]>();
            var sigma = new List<double[]>();
            string? missing = null;
            foreach (string file in e.Files)
            {
                string? path = DataFile(file);
                if (path is null) { missing = file; continue; }
                var (fx, fy, fs) = ReadData(path);
                if (fx.Length == 0) { errors.Add(new Error { Code = 1005, Line = e.Line, ObjectClass = "Experimental", MessageError = $"The data file \"{file}\" holds no points." }); continue; }
                x.Add(fx); y.Add(fy); sigma.Add(fs);
            }
            if (x.Count == 0 && e.Interval is { } interval)
            {
                double from = interval[0].GetValue(), to = interval[1].GetValue(), step = interval[2].GetValue();
                if (!(step > 0) || !(to > from))
                {
                    errors.Add(new Error { Code = 1003, Line = e.Line, ObjectClass = "Interval", MessageError = "The Interval needs from < to and a step above 0." });
                    continue;
                }
                int n = (int)System.Math.Floor((to - from) / step + 1e-9) + 1;
                x.Add(Enumerable.Range(0, n).Select(i => from + i * step).ToArray());
                y.Add(new double[n]);
                sigma.Add(Enumerable.Repeat(1.0, n).ToArray());
            }
            else if (missing is not null || x.Count == 0)
            {
                errors.Add(new Error { Code = 1005, Line = e.Line, ObjectClass = "Experimental", MessageError = $"The data file \"{missing ?? e.Label}\" is not in the work folder." });
                continue;
            }
            else e.HasData = true;
            e.X = [.. x]; e.Y = [.. y]; e.Sigma = [.. sigma];
            foreach (var (file, line) in e.BackgroundFileNames)
            {
                var (bx, by, _) = DataFile(file) is { } path ? ReadData(path) : ([], [], []);
                if (bx.Length == 0)
                    errors.Add(new Error { Code = 1005, Line = line, ObjectClass = "BackgroundFile", MessageError = $"The background file \"{file}\" is not in the work folder or holds no points." });
                else e.BackgroundFiles.Add((bx, by));
            }
        }
    }

    private string? DataFile(string file)
    {
        string path = Path.IsPathRooted(file) || folder is null ? file : Path.Combine(folder, file);
        if (File.Exists(path)) return path;
        foreach (string extension in new[] { ".xy", ".xye", ".dat" })
            if (File.Exists(path + extension)) return path + extension;
        return null;
    }

    /// <summary>Reads an xy / xye / dat file: 2θ, counts and optionally their esd, a point a line; other lines are skipped.</summary>
    internal static (double[] X, double[] Y, double[] Sigma) ReadData(string path)
    {
        var points = new List<(double X, double Y, double S)>();
        foreach (string line in File.ReadLines(path))
        {
            string[] f = line.Split([' ', '\t', ',', ';'], StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 2
                || !double.TryParse(f[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                || !double.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y)) continue;
            double s = f.Length > 2 && double.TryParse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double e) && e > 0
                ? e : System.Math.Sqrt(System.Math.Max(y, 1));
            points.Add((x, y, s));
        }
        points.Sort((a, b) => a.X.CompareTo(b.X));
        return (points.Select(p => p.X).ToArray(), points.Select(p => p.Y).ToArray(), points.Select(p => p.S).ToArray());
    }

    /// <summary>Computes every experimental at the current values; the sum of squares and the merits follow.</summary>
    private void Evaluate(bool curves = false)
    {
        var exps = model!.Experimentals;
        yc = new double[exps.Count][][];
        yb = new double[exps.Count][][];
        phaseCurves = new double[exps.Count][][][];
        for (int i = 0; i < exps.Count; i++)
        {
            ExperimentalModel e = exps[i];
            yb[i] = new double[e.X.Length][];
            phaseCurves[i] = curves ? e.Phases.Select(_ => new double[e.X.Length][]).ToArray() : [];
            yc[i] = PatternCalculator.Calculate(e, curves ? phaseCurves[i] : null, yb[i], Parallelism);
        }
        double[] r = Residuals();
        ssr = r.Sum(v => v * v);
        int points = exps.Where(e => e.HasData).Sum(e => e.X.Sum(s => s.Length));
        chi2 = points > 0 ? ssr / System.Math.Max(points - fitted.Count, 1) : double.NaN;
        double sw = 0, sd = 0;
        for (int i = 0; i < exps.Count; i++)
            if (exps[i].HasData)
                for (int s = 0; s < exps[i].X.Length; s++)
                    for (int k = 0; k < exps[i].X[s].Length; k++)
                    {
                        double w = 1 / (exps[i].Sigma[s][k] * exps[i].Sigma[s][k]);
                        sd += w * System.Math.Pow(exps[i].Y[s][k] - yc[i][s][k], 2);
                        sw += w * exps[i].Y[s][k] * exps[i].Y[s][k];
                    }
        rwp = sw > 0 ? System.Math.Sqrt(sd / sw) : double.NaN;
    }

    /// <summary>The weighted residuals of the data and the restraints at the current values.</summary>
    private double[] Residuals()
    {
        var r = new List<double>();
        for (int i = 0; i < model!.Experimentals.Count; i++)
        {
            ExperimentalModel e = model.Experimentals[i];
            if (!e.HasData) continue;
            for (int s = 0; s < e.X.Length; s++)
                for (int k = 0; k < e.X[s].Length; k++)
                    r.Add((e.Y[s][k] - yc[i][s][k]) / e.Sigma[s][k]);
        }
        foreach (RestraintModel restraint in model.Restraints)
            r.Add(System.Math.Sqrt(model.RestraintWeight) * (restraint.Expression.GetValue() - restraint.Target.GetValue()) / restraint.Sigma.GetValue());
        return [.. r];
    }

    private double[] ResidualsAtCurrent()
    {
        model!.Pools.CalculeAllVariables();
        for (int i = 0; i < model.Experimentals.Count; i++)
            yc[i] = PatternCalculator.Calculate(model.Experimentals[i], parallel: Parallelism);
        return Residuals();
    }
}
