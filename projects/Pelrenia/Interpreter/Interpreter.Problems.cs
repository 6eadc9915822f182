using System.Globalization;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects;

namespace Pelrenia.Interpreter;

/// <summary>What a refinement strategy reads besides the fit: parameters out of their physical range, each
/// parameter's effect on the sum of squares, the measurement temperatures and the anisotropic displacements.</summary>
public sealed partial class Interpreter
{
    private int maxDegreeOfParallelism = -1;
    private IReadOnlyList<ParameterImpact>? impact;

    /// <summary>Loads the tables the engine computes from (space groups, scattering factors), so the first run does not wait for them.</summary>
    public void Initialize()
    {
        _ = Pelrenia.Crystallography.Symbols.SpaceGroups.Length;
        _ = ScatteringFactors.Has("H");
    }

    /// <summary>The most threads the structure factors of a calculation may use (-1: no limit).</summary>
    public void SetMaxDegreeOfParallelism(int value) => maxDegreeOfParallelism = value;

    internal ParallelOptions Parallelism => new() { MaxDegreeOfParallelism = maxDegreeOfParallelism };

    /// <summary>The parameters whose current value lies outside its physical range (or is not a number), with the way back.</summary>
    public IReadOnlyList<ParameterProblem> GetParameterProblems()
    {
        lock (stateLock)
        {
            if (model is null) return [];
            var found = new List<ParameterProblem>();
            foreach (RangeCheck check in model.Checks)
            {
                double value = check.Node.GetValue();
                ParameterProblemAction? action = double.IsNaN(value) ? ParameterProblemAction.Change
                    : value < check.Min ? ParameterProblemAction.Increase
                    : value > check.Max ? ParameterProblemAction.Decrease : null;
                if (action is null) continue;
                NumberSlot? slot = model.Slots.FirstOrDefault(s => ReferenceEquals(s.Variable, check.Node));
                bool literal = slot is not null && check.Node is Variable { Identifier: var id } && id.Length > 0 && id[0] is '@' or '!' or '#';
                string identifier = check.Node is Variable v && !literal ? v.Identifier
                    : $"{check.ObjectClass} parameter [{check.Index.ToString(CultureInfo.InvariantCulture)}]";
                string message = action switch
                {
                    ParameterProblemAction.Increase => $"The {check.What} ({value.ToString("G6", CultureInfo.InvariantCulture)}) is below {check.Min.ToString(CultureInfo.InvariantCulture)}.",
                    ParameterProblemAction.Decrease => $"The {check.What} ({value.ToString("G6", CultureInfo.InvariantCulture)}) is above {check.Max.ToString(CultureInfo.InvariantCulture)}.",
                    _ => $"The {check.What} is not a number.",
                };
                found.Add(new ParameterProblem(slot is null ? -1 : model.LineStarts[slot.Line] + slot.Column, slot?.Length ?? 0, identifier,
                    check.Line, value, action.Value, message, check.Index, literal));
            }
            return found;
        }
    }

    /// <summary>The effect of each fitted parameter on the sum of squares, from the last impact pass ('D').</summary>
    public IReadOnlyList<ParameterImpact>? GetParameterImpact() => impact;

    /// <summary>
    /// Steps each fitted variable up and down by its derivative step: the slope of the sum of squares and the
    /// change on each side (both positive at a minimum of that parameter).
    /// </summary>
    private void ComputeImpact()
    {
        var found = new List<ParameterImpact>();
        double at = ssr;
        foreach (Variable v in fitted)
        {
            double h = Step(v);
            v.UpdateDelta(h);
            double above = Sum(ResidualsAtCurrent());
            v.RestoreOldValue();
            v.UpdateDelta(-h);
            double below = Sum(ResidualsAtCurrent());
            v.RestoreOldValue();
            NumberSlot? slot = model!.Slots.FirstOrDefault(s => ReferenceEquals(s.Variable, v));
            found.Add(new ParameterImpact(slot is null ? -1 : model.LineStarts[slot.Line] + slot.Column, slot?.Length ?? 0, v.Identifier, v.GetValue(),
                (above - below) / (2 * h), System.Math.Sign(above - at), System.Math.Sign(below - at), System.Math.Sign(above - at) == System.Math.Sign(below - at)));
        }
        ResidualsAtCurrent();
        impact = found;
    }

    private static double Sum(double[] r) => r.Sum(v => v * v);

    /// <summary>The measurement temperatures (K) the Experimental paragraphs declare.</summary>
    public IReadOnlyList<double> GetInscriptionTemperatures() =>
        model?.Experimentals.Where(e => e.Temperature is not null).Select(e => e.Temperature!.GetValue()).ToArray() ?? [];

    /// <summary>The atoms whose Uanis is not a positive-definite tensor.</summary>
    public int CountNonPositiveDefiniteUanis() => model?.Experimentals.SelectMany(e => e.Phases).Select(p => p.Cell).OfType<CellModel>()
        .SelectMany(c => c.Atoms).Where(a => a.Uanis is not null).DistinctBy(a => a.UanisLine).Count(a => !PositiveDefinite(Values(a.Uanis!))) ?? 0;

    /// <summary>
    /// The Uanis lines to write so each tensor lies in the physical range: diagonal terms clamped to
    /// [lower, upper], off-diagonal terms to 0.99 of the geometric mean of their diagonals. Only lines of plain
    /// or marked numbers are rewritten (the markers kept); (1-based line, new parameters).
    /// </summary>
    public IReadOnlyList<(int Line, string Row)> GetUanisPhysicalClampRewrites(double lower, double upper)
    {
        var rows = new List<(int, string)>();
        if (model is null) return rows;
        foreach (AtomModel atom in model.Experimentals.SelectMany(e => e.Phases).Select(p => p.Cell).OfType<CellModel>()
                     .SelectMany(c => c.Atoms).Where(a => a.Uanis is not null).DistinctBy(a => a.UanisLine))
        {
            if (!atom.Uanis!.All(n => n is Variable { Identifier: var id } && (id.Length == 0 || !char.IsLetter(id[0])))) continue;
            double[] u = Values(atom.Uanis!);
            double[] c = (double[])u.Clone();
            for (int i = 0; i < 3; i++) c[i] = System.Math.Clamp(c[i], lower, upper);
            (int, int)[] pairs = [(0, 1), (0, 2), (1, 2)];
            for (int k = 0; k < 3; k++)
            {
                double limit = 0.99 * System.Math.Sqrt(c[pairs[k].Item1] * c[pairs[k].Item2]);
                c[3 + k] = System.Math.Clamp(c[3 + k], -limit, limit);
            }
            if (c.SequenceEqual(u)) continue;
            rows.Add((atom.UanisLine, string.Join(" ", c.Select((v, i) =>
                (model.Slots.FirstOrDefault(s => ReferenceEquals(s.Variable, atom.Uanis![i]))?.Marker.ToString() ?? string.Empty)
                + v.ToString("G6", CultureInfo.InvariantCulture)))));
        }
        return rows;
    }

    private static double[] Values(Node[] nodes) => nodes.Select(n => n.GetValue()).ToArray();

    /// <summary>Sylvester's test of the tensor [U11 U12 U13; U12 U22 U23; U13 U23 U33].</summary>
    private static bool PositiveDefinite(double[] u) =>
        u[0] > 0 && u[0] * u[1] - u[3] * u[3] > 0
        && u[0] * (u[1] * u[2] - u[5] * u[5]) - u[3] * (u[3] * u[2] - u[5] * u[4]) + u[4] * (u[3] * u[5] - u[1] * u[4]) > 0;
}
