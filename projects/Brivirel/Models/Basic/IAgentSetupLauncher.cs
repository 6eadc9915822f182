using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.Models.Basic;

/// <summary>
/// Starts the external setup executable and reports its outcome.
/// </summary>
public interface IAgentSetupLauncher
{
    /// <summary>
    /// Full path of the setup executable.
    /// </summary>
    string? ExecutablePath { get; }

    /// <summary>
    /// Whether the setup executable is present; the request, outcome and cancellation behaviour are
    /// defined by the implementation, not by this contract.
    /// </summary>
    bool IsInstalled { get; }

    /// <summary>
    /// Starts the setup executable for the given request and returns what happened.
    /// </summary>
    /// <returns>
    /// The outcome of the setup run.
    /// </returns>
    Task<AgentSetupOutcome> RunSetupAsync(AgentSetupRequest request, CancellationToken cancellationToken);
}
