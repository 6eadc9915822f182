namespace Pelrenia.Telchar;

/// <summary>
/// The variable one cycle's story chose, with the counts of the forward walk that chose it.
/// </summary>
public sealed class TelcharDecision
{
    /// <summary>
    /// When this is false, the other members keep their defaults. Line and ParameterIndex stay 0,
    /// outside their 1-based ranges, and Chi2AfterWalk stays NaN.
    /// </summary>
    public bool VariableChosen { get; init; }
    public int Offset { get; init; }
    public double Value { get; init; }
    public double Derivative { get; init; }
    public string? Identifier { get; init; }

    /// <summary>
    /// Directive the story chose for the variable (<c>EQUA</c> / <c>ELIMINATE</c> /
    /// <c>SIMULATION</c> / <c>EXPERIMENT</c> / <c>SET</c>); null for Vary.
    /// </summary>
    public string? EntryKeyword { get; init; }

    /// <summary>
    /// 1-based source line of the variable.
    /// </summary>
    public int Line { get; init; }

    /// <summary>
    /// 1-based index of this candidate among the block's parameters.
    /// </summary>
    public int ParameterIndex { get; init; }

    /// <summary>How many candidates the forward walk refined.</summary>
    public int CandidatesEvaluated { get; init; }

    /// <summary>χ² left in the story by the accepted walk (<c>NaN</c> when unknown).</summary>
    public double Chi2AfterWalk { get; init; } = double.NaN;

    /// <summary>Candidates the walk refined and reverted.</summary>
    public int RevertedCount { get; init; }

    /// <summary>Candidates held back for a later pass this cycle.</summary>
    public int DeferredCount { get; init; }

    /// <summary>
    /// True when one or more candidates were excluded by the recovery.
    /// </summary>
    public bool FixedByRecovery { get; init; }

    /// <summary>
    /// A new instance is built on every read.
    /// </summary>
    public static TelcharDecision None => new() { VariableChosen = false };
}
