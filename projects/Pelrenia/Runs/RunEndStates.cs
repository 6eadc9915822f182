using System;

namespace Pelrenia.Runs;

/// <summary>
/// The end state of a whole run, the step's verdict and the run history's record when the
/// verdict is not. A Rietveld run always finishes, converged or not, so
/// <see cref="WorkOutcome"/> never says a run failed to converge; this names the whole run
/// in the terms the tabulated contract uses, and says why the verdict is what it is when it
/// is not a plain convergence.
/// </summary>
public static class RunEndStates
{
    /// <summary>The run settled: the refinement met its stopping rules.</summary>
    public const string Converged = "converged";

    /// <summary>The run ran out of lambda before the refinement settled: the reported
    /// parameters are the last ones accepted.</summary>
    public const string LambdaOut = "lambda_out";

    /// <summary>The user stopped the run: the reported parameters are the last ones accepted.</summary>
    public const string Stopped = "stopped";

    /// <summary>The run could not finish: the engine rejected the work, or an internal
    /// exception ended it.</summary>
    public const string Error = "error";

    /// <summary>The end state a run's facts settle on, in precedence order.</summary>
    public static string From(WorkRunFacts facts)
    {
        ArgumentNullException.ThrowIfNull(facts);
        // An internal exception outranks everything, so even a run the user stopped reports an
        // error if an exception occurred.
        if (facts.InternalExceptionCount > 0)
            return Error;
        // A user stop counts as stopped only when the run completed; a canceled run that did not
        // complete falls through to error.
        if (facts.CanceledByUser && facts.Completed)
            return Stopped;
        if (!facts.Completed || facts.ErrorCount > 0)
            return Error;
        // A completed, error-free run ends as lambda_out when it diverged and as converged
        // otherwise.
        return facts.Diverged ? LambdaOut : Converged;
    }
}
