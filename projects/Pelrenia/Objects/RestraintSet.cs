using System.Buffers;
using Pelrenia;
using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>A block of external biasing restraints: the weighted terms <c>sqrt(weight)*(value-target)/sigma</c> that
/// belong to the objective function next to the experimental points, added as extra rows of the normal system.</summary>
/// <remarks>
/// The block enters the engine exactly like an experimental dataset: it is an <see cref="ICalculeYc"/> whose
/// residuals are the restraint rows, so <c>ys2</c>, the gradient, the information matrix and the centered
/// covariance all include it without a single special case in the optimizer.
/// </remarks>
public sealed class RestraintSet : IRestraintBlock, ICalculeYc
{
    private readonly IPools pools;
    private readonly int terminalLevel;
    private readonly RestraintTerm[] terms;
    private HashSet<Variable>? dependence;

    // The residuals of the current numeric value — captured before the Jacobian pass
    // (SaveYcBeforeOptimization) to reuse as the one-sided perturbation base in CalculeYDeriv.
    private double[]? baseResiduals;

    /// <param name="weight">The restraint weight (<c>w</c>); its square root multiplies the terms.</param>
    /// <param name="terminalLevel">The engine terminal level at which the evaluation errors are written.</param>
    public RestraintSet(IPools pools, IReadOnlyList<RestraintTerm> terms, double weight = 1,
        int terminalLevel = 2)
    {
        ArgumentNullException.ThrowIfNull(pools);
        ArgumentNullException.ThrowIfNull(terms);
        // The negated test also rejects NaN, which would pass a plain "weight < 0" check.
        if (!(weight >= 0)) throw new ArgumentOutOfRangeException(nameof(weight), weight, "The restraint weight must be zero or positive.");

        this.pools = pools;
        // The terms are copied so later changes to the caller's list cannot shift the rows against
        // Yc.
        this.terms = [.. terms];
        this.terminalLevel = terminalLevel;
        Weight = weight;

        int n = this.terms.Length;
        // One-based indices, e.g. three terms give X = {1, 2, 3}.
        X = [[.. Enumerable.Range(1, n).Select(i => (double)i)]];
        Y = [new double[n]];
        W = [[.. Enumerable.Repeat(1.0d, n)]];
        Yc = [new double[n]];
        Yb = [new double[n]];
    }

    /// <summary>The restraint weight (the <c>w</c> of <c>RESTRAINT (w) ... ENDRESTRAINT</c>).</summary>
    public double Weight { get; }

    /// <summary>The number of restraint terms (the deep-copy check checks <c>Terms.Count</c>).</summary>
    public int Count => terms.Length;

    /// <summary>The restraint terms, in source order; the evaluation rows match this order.</summary>
    public IReadOnlyList<RestraintTerm> Terms => terms;

    /// <summary>True until the residuals have been evaluated once.</summary>
    public bool XYEChanged { get; private set; } = true;

    /// <summary>Zero when the weight is not positive (the block must not be evaluated), otherwise the term count.</summary>
    public int NPoints => Weight > 0 ? terms.Length : 0;

    /// <summary>One series holding the one-based index of each restraint term.</summary>
    public double[][] X { get; }

    /// <summary>One series of zeros: the residuals already hold the distance to the target.</summary>
    public double[][] Y { get; }

    /// <summary>One weight per term, all equal to one (the restraint weight is already inside the residuals).</summary>
    public double[][] W { get; }

    /// <summary>The residuals <c>Si</c>: <c>sqrt(weight)*(expression-target)/sigma</c> per term.</summary>
    public double[][] Yc { get; }

    /// <summary>Unused by the restraint block: stays zero.</summary>
    public double[][] Yb { get; }

    /// <summary>A block is never a simple curve: it joins the per-point accumulation of the Jacobian.</summary>
    public void PreCalculateNode()
    {
    }

    /// <summary>The closed forms do not apply to the restraint block.</summary>
    public void PreCalculate()
    {
    }

    /// <summary>The sparse strategy does not apply to the restraint block (its size is small).</summary>
    public void PrepareSparseDerivative(bool dualSide)
    {
    }

    /// <summary>Evaluates the restraint residuals <c>Si</c> at the current state.</summary>
    public void CalculateYc(bool isDerivate = false)
    {
        // The current residuals ARE the baseline: saved by SaveYcBeforeOptimization at the header of the
        // Jacobian pass before any eps-perturbation, and reused by CalculeYDeriv as its perturbation base.
        double[] y = Residuals(raiseErrors: !isDerivate);
        // Copied into the existing Yc array instead of replacing it, so holders of Yc[0] see the
        // new residuals.
        Array.Copy(y, Yc[0], y.Length);
        XYEChanged = false;
    }

    /// <summary>Saves the residuals of the numeric value for the derivative pass (called once per Jacobian pass,
    /// before any eps-perturbation).</summary>
    public void SaveYcBeforeOptimization() => baseResiduals = (double[])Yc[0].Clone();

    /// <summary>The restraint residual derivative with respect to one variable, by finite differences: one-sided
    /// against the saved residuals, or dual-side between the +eps and -eps perturbations. Returns true when every
    /// derivative is zero.</summary>
    public bool CalculeYDeriv(int varToDeriv, int indexExperimental, bool isDualSide, int localTerminalLevel)
    {
        Variable varDeriv = pools.VariablesReadNotThreadSafe(varToDeriv);
        double[] localDeriv = new double[terms.Length];

        // Not in the cone: the derivative stays zero without any perturbation (exact).
        if (!Dependence().Contains(varDeriv))
        {
            // The derivative row is replaced on every call, so no value from a previous variable
            // or pass can leak into this slot.
            varDeriv.DerivY[indexExperimental] = [localDeriv];
            return true;
        }

        // The one-sided base: the saved residuals when they match the terms, otherwise evaluated before the
        // variable is perturbed. The dual-side base is computed after the -eps perturbation below.
        double[]? yCenterCalc = isDualSide ? null : baseResiduals is { } baseRes && baseRes.Length == terms.Length ? baseRes : Residuals(raiseErrors: false);

        // The +eps step must be set before IsCalculeDerivative is raised and dependents
        // recomputed, so yPlus sees the perturbed value.
        varDeriv.CalculeDeltaDerivative(false);
        try
        {
            varDeriv.IsCalculeDerivative = true;
            double deltaX = varDeriv.DeltaDeriv;
            pools.CalculeAllVariablesThatDependOf(varDeriv.IndexPoolVar);
            double[] yPlus = Residuals(raiseErrors: false);

            if (isDualSide)
            {
                varDeriv.CalculeDeltaDerivative(true);
                // DeltaDeriv now holds the -eps step, so deltaX becomes the distance between the
                // two perturbed states, e.g. +0.01 minus -0.01 gives 0.02.
                deltaX -= varDeriv.DeltaDeriv;
                pools.CalculeAllVariablesThatDependOf(varDeriv.IndexPoolVar);
                yCenterCalc = Residuals(raiseErrors: false);
            }

            bool isNull = true;
            for (int j = 0; j < localDeriv.Length; j++)
            {
                // A dual-side pass divides by the full span between the +eps and -eps steps, so
                // the formula serves both modes unchanged; a non-finite quotient (zero span,
                // failed evaluation) becomes a zero derivative rather than poisoning the normal
                // system.
                double deriv = (yPlus[j] - yCenterCalc![j]) / deltaX;
                localDeriv[j] = double.IsFinite(deriv) ? deriv : 0;
                if (localDeriv[j] != 0) isNull = false;
            }

            varDeriv.DerivY[indexExperimental] = [localDeriv];
            return isNull;
        }
        finally
        {
            // Runs even when an evaluation throws: the variable leaves derivative mode and its
            // dependents are recomputed, restoring the unperturbed state for the next variable or
            // the next pass.
            varDeriv.IsCalculeDerivative = false;
            pools.CalculeAllVariablesThatDependOf(varDeriv.IndexPoolVar);
        }
    }

    /// <summary>Evaluates every restraint term at the current state: value, target, sigma, normalized residual and
    /// its weighted contribution to the objective.</summary>
    public IReadOnlyList<RestraintEvaluation> Evaluate()
    {
        RestraintEvaluation[] rows = new RestraintEvaluation[terms.Length];
        for (int i = 0; i < terms.Length; i++)
        {
            RestraintTerm term = terms[i];
            double value = pools.EvaluateNode(term.Expression);
            double target = pools.EvaluateNode(term.Target);
            double sigma = pools.EvaluateNode(term.Sigma);
            // Unlike the residual rows, the weight is applied to the squared term: weight 4 and
            // residual 0.5 give a contribution of 1, the square of the row sqrt(4)*0.5 = 1.
            double residual = (value - target) / sigma;
            rows[i] = new RestraintEvaluation(term.Label, term.Line, value, target, sigma, residual, Weight * residual * residual);
        }
        return rows;
    }

    private double[] Residuals(bool raiseErrors)
    {
        // Square root of the weight, so each squared row adds weight times the squared normalized
        // distance to the sum of squares.
        double root = System.Math.Sqrt(Weight);
        double[] rows = new double[terms.Length];
        for (int i = 0; i < terms.Length; i++)
        {
            RestraintTerm term = terms[i];
            double value = pools.EvaluateNode(term.Expression);
            double target = pools.EvaluateNode(term.Target);
            double sigma = pools.EvaluateNode(term.Sigma);
            rows[i] = root * (value - target) / sigma;

            // During derivative passes the residuals are computed silently, so perturbation probes
            // never add error reports.
            if (!raiseErrors) continue;
            // Written as a negated comparison so a NaN sigma is reported with the sigma code, not
            // only zero or negative ones.
            if (!(sigma > 0))
            {
                RaiseProblem(term, SigmaNodes(term), 2220, "sigma", 3,
                    $"The sigma of the restraint \"{term.Label}\" must be positive, and it is {sigma}.");
            }
            else if (!double.IsFinite(rows[i]))
            {
                RaiseProblem(term, TermNodes(term), 2210, "value", 2,
                    $"The restraint \"{term.Label}\" could not be evaluated (value {value}, target {target}).");
            }
        }
        return rows;
    }

    // The culprit set for the problem propagation: the sigma and the fitted variables it depends on.
    private static List<Node> SigmaNodes(RestraintTerm term)
    {
        List<Node> nodes = [term.Sigma];
        foreach (Variable variable in FitDependence(term.Sigma))
            if (!nodes.Contains(variable)) nodes.Add(variable);
        return nodes;
    }

    // The culprit set for the problem propagation: the expression/target/sigma nodes and the fitted
    // variables they depend on.
    private static List<Node> TermNodes(RestraintTerm term)
    {
        List<Node> nodes = [term.Expression, term.Target, term.Sigma];
        foreach (Node node in new[] { term.Expression, term.Target, term.Sigma })
            foreach (Variable variable in FitDependence(node))
                if (!nodes.Contains(variable)) nodes.Add(variable);
        return nodes;
    }

    private void RaiseProblem(RestraintTerm term, List<Node> culprits, int code, string parameter, byte errorType,
        string message)
    {
        ((IErrorSink)pools).AddErrorNode(terminalLevel, term.Line, code, "Restraint", message, TermNodes(term));
        pools.ProcessNodeProblemsWhitoutVariables(culprits, parameter, term.Label, errorType, 0);
    }

    // The fitted variables the expression, target and sigma of every term depend on, directly or through
    // intermediate variables; computed once and compared by reference.
    private HashSet<Variable> Dependence()
    {
        if (dependence is not null) return dependence;
        // Reference equality keeps distinct variable instances apart even if Variable overrides
        // equality; the set is built once, so terms are assumed fixed for the lifetime of the
        // block.
        dependence = new HashSet<Variable>(ReferenceEqualityComparer.Instance);
        foreach (RestraintTerm term in terms)
        {
            foreach (Node node in new[] { term.Expression, term.Target, term.Sigma })
                dependence.UnionWith(FitDependence(node));
        }
        return dependence;
    }

    private static IEnumerable<Variable> FitDependence(Node node)
    {
        if (node is Variable variable)
        {
            // A fit variable counts itself, then every fit variable reached through its own chain.
            if (variable.IsFit) yield return variable;
            foreach (Variable dependent in ChainOf(variable)) yield return dependent;
            yield break;
        }
        // Nodes without dependent variables depend on no fitted variable.
        if (node.VariablesDependent is null) yield break;
        foreach (Variable dependent in node.VariablesDependent)
        {
            if (dependent.IsFit) yield return dependent;
            foreach (Variable chained in ChainOf(dependent)) yield return chained;
        }
    }

    /// <summary>
    /// An empty chain is returned without calling GetVariablesFitDependence when the variable has
    /// no dependents.
    /// </summary>
    private static IReadOnlyList<Variable> ChainOf(Variable variable) =>
        variable.VariablesDependent is null ? [] : variable.GetVariablesFitDependence();
}
