/*
 * Collects refinement diagnostics into report lists. ParameterProblem records one flagged
 * parameter with its text position, value, action and stage. The static builders append problem
 * entries from function-limit hits and high-correlation entries from fitted variables, skipping
 * nodes with no text position and any entry already present for the same line and in-line
 * position. Both list builders accept a null list and create it only when something qualifies, so
 * callers must keep the returned list. BuildFrozenMask merges two index sets into per-fit-variable
 * flags.
 */
using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>
/// IndexInLine defaults to -1 and Stage to Convert when the caller leaves them out.
/// </summary>
public sealed class ParameterProblem(
    int indexSinText, int length, string identifier, int line, double value,
    ParameterProblemAction action, string message, int indexInLine = -1,
    bool isLiteral = false, CalculationStage stage = CalculationStage.Convert)
{
    public bool IsLiteral { get; } = isLiteral;
    public int IndexSinText { get; } = indexSinText;
    public int Length { get; } = length;
    public string Identifier { get; } = identifier;
    public int Line { get; } = line;
    public int IndexInLine { get; } = indexInLine;
    public double Value { get; } = value;
    public ParameterProblemAction Action { get; } = action;
    public string Message { get; } = message;
    public CalculationStage Stage { get; } = stage;
}

public static class RefinementReportBuilder
{
    /// <summary>
    /// Returns the target's zero-based position among positioned variables on its own line,
    /// counting those with a smaller text index; variables at text indexes 10, 25 and 40 on one
    /// line give 2 for the one at 40. The target itself is never counted, and a null or
    /// unpositioned target gives -1.
    /// </summary>
    public static int ComputeIndexInLine(IEnumerable<Variable> allVariables, Variable target)
    {
        if (target == null || target.IndexSinText < 0)
            return -1;

        var index = 0;
        foreach (var variable in allVariables)
        {
            if (variable == null || variable.IndexSinText < 0)
                continue;
            if (variable.Line != target.Line)
                continue;
            if (variable.IndexSinText < target.IndexSinText)
                index++;
        }
        return index;
    }

    public static List<HighCorrelationParameter> BuildHighCorrelationParameters(
        IEnumerable<int> keys,
        IReadOnlyDictionary<int, Variable> variables,
        List<HighCorrelationParameter> existing)
    {
        foreach (var index in keys)
        {
            // Each key is read through the indexer, so every key is expected to exist in the
            // dictionary.
            var v = variables[index];
            if (v == null || !v.IsFit || v.IndexSinText < 0)
                continue;
            // The list is created only when a qualifying variable appears, so a null input stays
            // null if none qualify.
            existing ??= [];
            // This rescans all variables for each key, so the cost grows with keys times
            // variables.
            var indexInLine = ComputeIndexInLine(variables.Values, v);
            // Entries are deduplicated by line and in-line position, not by identifier.
            if (!existing.Any(p => p.IndexInLine == indexInLine && p.Line == v.Line))
                existing.Add(new HighCorrelationParameter(
                    v.Identifier, v.Line, indexInLine, -1, v.GetValue()));
        }
        return existing;
    }

    /// <summary>
    /// Builds ParameterProblem entries from FunctionLimit.
    /// </summary>
    public static List<ParameterProblem> BuildFunctionLimitParameterProblems(
        IReadOnlyList<(Node Token, byte Action, string Message)> functionLimit,
        List<ParameterProblem> existing,
        IReadOnlyList<CalculationStage> stages = null)
    {
        // An empty input returns the list unchanged and unsorted.
        if (functionLimit == null || functionLimit.Count == 0)
            return existing;

        for (int idx = 0; idx < functionLimit.Count; idx++)
        {
            var (node, action, message) = functionLimit[idx];
            // Stages run parallel to functionLimit; a missing or short stage list falls back to
            // Convert for the unmatched entries.
            var stage = stages != null && idx < stages.Count ? stages[idx] : CalculationStage.Convert;
            if (node == null || node.IndexParameter < 0)
                continue;
            existing ??= [];
            // The node's IndexParameter serves as the in-line position both for this duplicate
            // check and for the stored entry.
            if (existing.Any(p => p.Line == node.Line && p.IndexInLine == node.IndexParameter))
                continue;
            // Nodes that are not fitted are marked as literals.
            var isLiteral = !node.IsFit;
            // Only Variable nodes supply text index, length and identifier; other nodes get -1, 0
            // and "(parameter)". The action byte is cast straight to the enum.
            existing.Add(new ParameterProblem(
                node is Variable v ? v.IndexSinText : -1,
                node is Variable length ? length.Length : 0,
                node is Variable v2 ? v2.Identifier : "(parameter)", node.Line,
                node.GetValue(), (ParameterProblemAction)action, message,
                node.IndexParameter, isLiteral, stage));
        }

        // Sorting runs after appending, so entries passed in are reordered too.
        SortByLineAndIndexInLine(existing);
        return existing;
    }

    private static void SortByLineAndIndexInLine(List<ParameterProblem> list)
    {
        if (list == null || list.Count < 2)
            return;
        var tagged = new (ParameterProblem p, int idx)[list.Count];
        for (int k = 0; k < list.Count; k++)
            tagged[k] = (list[k], k);
        Array.Sort(tagged, (a, b) =>
        {
            var c = a.p.Line.CompareTo(b.p.Line);
            if (c != 0)
                return c;
            c = a.p.IndexInLine.CompareTo(b.p.IndexInLine);
            return c != 0 ? c : a.idx.CompareTo(b.idx);
        });
        for (int k = 0; k < tagged.Length; k++)
            list[k] = tagged[k].p;
    }

    public static bool[] BuildFrozenMask(List<int> varFit, IReadOnlyList<int> oneByOne, int[] highCorr)
    {
        // Null is returned when both sources are empty, and also when no varFit entry matches.
        if ((oneByOne == null || oneByOne.Count == 0) && (highCorr == null || highCorr.Length == 0))
            return null;
        var set = new HashSet<int>();
        if (oneByOne != null)
            foreach (var idx in oneByOne)
                set.Add(idx);
        if (highCorr != null)
            foreach (var idx in highCorr)
                set.Add(idx);
        bool[] mask = null;
        // Flag i is set when varFit[i] is in either set: varFit [3,7,9], oneByOne [7] and highCorr
        // [9,12] give [false,true,true]. varFit must be non-null whenever either set has items.
        for (int i = 0; i < varFit.Count; i++)
            if (set.Contains(varFit[i]))
            {
                mask ??= new bool[varFit.Count];
                mask[i] = true;
            }
        return mask;
    }
}
