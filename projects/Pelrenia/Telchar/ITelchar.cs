using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;

namespace Pelrenia.Telchar;

/// <summary>
/// A Telchar run over a script, with an optional asymmetry refinement.
/// </summary>
public interface ITelchar
{
    /// <summary>
    /// Sets the folder and the name the tool works with.
    /// </summary>
    void SetWorkFolder(string folder, string name);

    /// <summary>
    /// The plain run of the script.
    /// </summary>
    Task<GOSResult> RunAsync(string pelreniaText, TelcharRunOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// The run with the asymmetry refinement.
    /// </summary>
    Task<TelcharAsymmetryFit> RefineWithAsymmetryReviewAsync(string pelreniaText, TelcharRunOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Drops whatever the tool remembers between refinements.
    /// </summary>
    void ResetRefinementMemory();
}
