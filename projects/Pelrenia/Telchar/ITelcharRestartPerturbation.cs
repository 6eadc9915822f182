using System.Collections.Generic;
using Pelrenia.Objects;

namespace Pelrenia.Telchar
{
    /// <summary>
    /// Restart-loop perturbation for a host-driven refinement.
    /// </summary>
    internal interface ITelcharRestartPerturbation
    {
        /// <summary>
        /// The multiple of the error estimate a restart perturbs by.
        /// </summary>
        double EsdMultiple { get; }

        /// <summary>
        /// The seed used for the given restart number.
        /// </summary>
        ulong SeedFor(int restart);

        /// <summary>
        /// Returns the perturbed text. lineScale may be left out and defaults to null.
        /// </summary>
        string Perturb(IPelreniaTextServices services, string text, int restart, IReadOnlyDictionary<int, double> lineScale = null);
    }
}
