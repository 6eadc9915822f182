namespace Brivirel.ViewModels.Results;

/// <summary>
/// Abstracts the access to last run plot data.
/// </summary>
public interface IRunResultProvider
{
    /// <summary>
    /// Full results produced by the running of software
    /// </summary>
    Task<global::Pelrenia.Results.ResultsMain> GetInterpretResult();

    /// <summary>
    /// Structral information of the last running
    /// </summary>
    global::Pelrenia.PelreniaChartData GetInterpretData();

    /// <summary>
    /// Information about experimental errors of intensities.
    /// It exists only for MIS profiles - for other profile types it is empty.
    /// </summary>
    double[][][] GetExperimentalErrors();

    /// <summary>
    /// Says if last finished run is succesful
    /// </summary>
    bool ResultsPassFailed { get; }

    /// <summary>
    /// Says the last finished run ended in divergence: every iteration had its χ² rejected and the
    /// final state is the pre-run one (a diverged Rietveld winds up back where the unconstrained
    /// part started — equally true of a valid starting point, which is designed to sit almost at
    /// the found minimum). Lets the panel name that outcome instead of offering "Accept the
    /// calculation" against a failure.
    /// </summary>
    bool LastRunDiverged { get; }
}
