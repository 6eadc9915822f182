using System.Collections.Generic;

namespace Pelrenia.Runs
{
    /// <summary>
    /// The comparison between two inscriptions.
    /// </summary>
    public interface IInscriptionDiff
    {
        /// <summary>
        /// The significant changes between <paramref name="before"/> and <paramref name="after"/>.
        /// <paramref name="esdById"/> gives the uncertainties of the value parameters by identifier.
        /// </summary>
        InscriptionDiffResult Compare(
            string before,
            string after,
            IReadOnlyDictionary<string, double> esdById = null);

        /// <summary>
        /// The value parameters of <paramref name="text"/>.
        /// </summary>
        IReadOnlyList<InscriptionParameter> Parameters(string text);
    }
}
