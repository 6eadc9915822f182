using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>A restraint block: a fixed number of weighted terms that come on top of the experimental
/// points in the objective function (the prior terms enter the same <c>ys2</c>, gradient, information
/// matrix, covariance, corrections and drops).</summary>
public interface IRestraintBlock : ICalculeYc
{
    /// <summary>The restraint weight (the <c>w</c> of <c>RESTRAINT (w) ... ENDRESTRAINT</c>); a zero weight
    /// disables the block entirely.</summary>
    double Weight { get; }

    /// <summary>The number of restraint terms in the block (the deep-copy check checks it).</summary>
    int Count { get; }

    /// <summary>The restraint terms, in source order (the evaluation rows match this order).</summary>
    IReadOnlyList<RestraintTerm> Terms { get; }

    /// <summary>Evaluates every term at the current state (the rows match <see cref="Terms"/>).</summary>
    IReadOnlyList<RestraintEvaluation> Evaluate();
}
