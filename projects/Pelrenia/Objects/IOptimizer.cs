using BaseLibrary;
using Pelrenia.Math.Matrix;
using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects;

/// <summary>Mathematical optimizer contract.</summary>
internal interface IOptimizer
{
    /// <summary>
    /// Computes the convergence factors from the evolution of the variables.
    /// <paramref name="varHighCov"/> is the set of the variables whose pairwise correlation reached the critical
    /// threshold: only these pairs are re-checked at the end for a change of sign of their value increment
    /// (divergence indicator); an empty set disables this check.
    /// </summary>
    (bool IsConvergent, string Factor) CalculeConvergencyFactors(IReadOnlyList<int> varFit, int[] varHighCov, bool isManageHighCorrelation);

    /// <summary>
    /// Computes the weighted sum of squared residuals from the yc residuals, the dynamic-lambda term of the
    /// global factor, and the merit damping from the AMSE curvature memory.
    /// </summary>
    double CalculeDynamicLambda(double[] y, double chi2, double ssr, int countFit);

    /// <summary>
    /// Predicted chi2 ratio of the step that was just accepted (the reduction the quadratic model expected at base
    /// over the reduction it expected at the optimum, both under the same final damping). Exposed for the Emb
    /// structural trust measures; 1.0 until the first accepted step.
    /// </summary>
    double GetPredictedSsrDecrease();

    /// <summary>
    /// Last secant-vs-physics drift check (Emb fourth factor): the worst normalized deviation
    /// between y(new) and the local linear extrapolation of the previous two points' models, measured in residual
    /// standard deviations. 0 on the first pass.
    /// </summary>
    double GetLastSecantDrift();

    /// <summary>
    /// Score of the last one-by-one coupling diagnostic (Emb opt-in track; the present track
    /// remains the exclusion of competing parameter pairs): worst |r| among the retained pairs plus
    /// the corresponding command (one clean step back along the last accepted one-by-one direction).
    /// </summary>
    OneByOneCouplingStep GetLastOneByOneCoupling();

    /// <summary>Clears the Secant curvature memory (h and the inverse Hessian): called when the caller
    /// applies dampingParam explicitly so that the new value is actually used.</summary>
    void ResetBFGS();

    /// <summary>
    /// Computes the ESD of each fitted parameter from the variance-covariance matrix of the last pass
    /// (publication finalization: normal mode writes the values to the engine at the matrix index of the
    /// top solve; one-by-one mode is called with the one-by-one index explicitly).
    /// </summary>
    void CalculeESDVariablesFit(IReadOnlyList<int> varFit, int[] varHighCov, double chi2, int varIndexInMatrix = int.MinValue);

    /// <summary>
    /// N7c integration: the <see cref="CovarianceCaption.UndeterminedDirection"/>
    /// label of the last centered estimation iff the algebraic projector cleared its flag
    /// (a null- or egality-masked directional factor detection; launch-blocking addition N7c-0),
    /// else null. The CalculeESD entrance clears the flag and computes the label within the same call,
    /// before the caller reads it.
    /// </summary>
    bool LastEsdUndetermined { get; }

    /// <summary>
    /// The <see cref="Pelrenia.Math.Nodes.ParameterCovariance"/> of the last
    /// numerical covariance pass that engaged it (the centered path populates it, the legacy path resets it to
    /// null), kept as an OPTIONAL, STALE-SAFE enrichment rider: the halt engagement
    /// returns it as
    /// its <c>Cov</c> payload; null on a legacy-reverted or an exactly-singular degraded pass → the macro rejects
    /// the payload structurally. The centered path additionally installs the public
    /// <see cref="CovarianceMatrix"/> and schedules the display caption on the stateful seam.
    /// </summary>
    ParameterCovariance? LastCovariance { get; }

    /// <summary>
    /// Whether the last covariance pass was reconstructed from the final Jacobian (the article's
    /// formula) or fell back to the optimizer's last-pass matrix.
    /// </summary>
    bool LastEsdFromFullJacobian { get; }

    /// <summary>
    /// Reconstructs the variance-covariance matrix from the final Jacobian (the article's formula,
    /// including the algebraic egality rows of the published ERROR convention) when the condition warrants it within the declared extant scope
    /// (Marquardt damping above the solver threshold, or fallback rounding noise — see the compass scope block); otherwise
    /// writes nothing and returns false, leaving the last-pass matrix in use — the conventional state on
    /// well-conditioned fits. On a fallback result whose Marquardt damping did not lift the block (the matrix
    /// stayed singular), the columns are stamped with the <c>IsNull</c> flags and their esd never propagate
    /// — the publication finalization then installs the dedicated file zero.
    /// </summary>
    /// <param name="functionsYc">The variables of the standard restraint problem.</param>
    /// <param name="varFit">The variables fit for this training.</param>
    /// <param name="dataReadOnly">The data.</param>
    /// <param name="options">The optimizer options (the robust solver choice lives there).</param>
    /// <param name="chi2">The chi2 of the last accepted configuration.</param>
    bool CalculeESDFromFinalJacobian(IReadOnlyList<ICalculeYc> functionsYc, IReadOnlyList<int> varFit,
        DataReadOnly dataReadOnly, IOptimizerOptions options, double chi2);

    /// <summary>N7a: the result of the last HAC robust covariance computation that engaged,
    /// null otherwise (a null result, an inactive page or a method other than the final Jacobian).
    /// Not installed in the engine: the caller or the halt macro decides.</summary>
    RobustCovarianceResult? LastRobustCovariance { get; }

    /// <summary>N7a: computes the HAC robust covariance from the final Jacobian
    /// and exposes the result through <see cref="LastRobustCovariance"/>. Stateless
    /// regarding the engine; consumes the current residuals, the retained k-Jacobian and the cached final
    /// displayed covariance. Returns false (with a diagnostic) on any engagement failure: the caller
    /// keeps the Newton/legacy values.</summary>
    bool CalculeLastPassEsdAndRobustCovariance(IReadOnlyList<int> varFit, DataReadOnly dataReadOnly,
        IOptimizerOptions options, double chi2);

    /// <summary>Emits the deferred collinearity diagnostics of the columns still null at the end of the training:
    /// all of them in a joint solve, none in a one-by-one, whose annihilated under-train columns are a nominal case.</summary>
    void ReportPendingNullColumns();

    /// <summary>The columns the last solve left null (engine key, master first in a joint solve):
    /// empty when the last solve cured the singularity. The master key is negative only on the ill-conditioned
    /// preamble. Read by the faithful pyramid to prune the rungs whose cured columns
    /// exposed a previously hidden block; every other caller ignores it.</summary>
    IReadOnlyList<int> LastNullColumns { get; }

    /// <summary>
    /// Solves the normal system for the given parameters.
    /// </summary>
    /// <param name="functionsYc">The optimization points.</param>
    /// <param name="varFit">The variables to fit.</param>
    /// <param name="dataReadOnly">The data.</param>
    /// <param name="options">The optimizer options.</param>
    /// <param name="varToOptimize">The variable to optimize in one-by-one mode (equal to <see cref="int.MinValue"/> in normal mode to optimize all variables).</param>
    /// <returns>The result, the indices mapped in the matrix, the variables fit (the tail-exiled ones overlay), and the Hessian.</returns>
    (GOSResult Result, int[] IndexMatrix, IReadOnlyCollection<int> ActiveVariables, iMatrix Hessian) Optimize(IReadOnlyList<ICalculeYc> functionsYc, List<int> varFit, DataReadOnly dataReadOnly, IOptimizerOptions options, int varToOptimize = int.MinValue);

    /// <summary>
    /// Clears all the data kept by the optimizer between trainings: counter, variables exiled to the tail, heuristic
    /// damping memory, change of direction, and the lambda-out adaptive state.
    /// </summary>
    void ResetAll();

    /// <summary>
    /// Maintains the quadratic jumps: the variables in <paramref name="varToJump"/> move along the
    /// differential that they entail (all the variables of <paramref name="varFit"/> are updated).
    /// </summary>
    void UpDateYRapid(IReadOnlyList<int> varFit, IReadOnlyList<int> varToJump, double[] yc, double[] ycOld);

}
