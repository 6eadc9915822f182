namespace Pelrenia.SearchMatch;

/// <summary>
/// Computes predicted diffraction profiles for search/match.
/// </summary>
public interface IDiffractionSimulator : IDisposable
{
    /// <summary>
    /// Simulates a profile for one structure as described by the request.
    /// </summary>
    Task<SimulatedPattern> SimulateAsync(
        SimulationRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>Synchronous entry point for callers that cannot await; prefer <see cref="SimulateAsync"/>.</summary>
    SimulatedPattern Simulate(
        SimulationRequest request,
        CancellationToken cancellationToken = default);
}
