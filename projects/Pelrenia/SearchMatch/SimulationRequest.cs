using Pelrenia.CIF;

namespace Pelrenia.SearchMatch;

/// <summary>Simulates one structure's pattern over a 2θ grid.</summary>
/// <param name="Model">The structure to feed Pelrenia; serialised to cell text before every use.</param>
/// <param name="Radiation">The source wavelength and Kα ratio.</param>
/// <param name="TwoThetaMin">First grid point, in degrees 2θ.</param>
/// <param name="TwoThetaMax">Last grid point, in degrees 2θ.</param>
/// <param name="Step">Grid spacing, in degrees 2θ.</param>
/// <param name="WithReflections">
/// Whether to compute the reflection list Pelrenia returns alongside the pattern.
/// </param>
/// <param name="Microstructure">
/// The model's declared microstructure, expressed as the profile lines the pattern inscription adds
/// to the phase. Leave <c>null</c> (the default) for none.
/// </param>
/// <param name="Noise">
/// Poisson counting noise to add to the pattern, for testing the search engine's robustness. It is
/// applied after the pattern is read back, so the reflections Pelrenia returns describe the noise-free
/// model. Leave <c>null</c> (the default) for the exact pattern.
/// </param>
public sealed record SimulationRequest(
    StructureModel Model,
    SimulationRadiation Radiation,
    double TwoThetaMin,
    double TwoThetaMax,
    double Step,
    bool WithReflections,
    SimulationMicrostructure? Microstructure = null,
    SimulationNoise? Noise = null);
