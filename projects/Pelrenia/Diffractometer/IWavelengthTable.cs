using System.Collections.Generic;

namespace Pelrenia.Diffractometer
{
    /// <summary>
    /// Source of a characteristic emission line.
    /// </summary>
    public interface IWavelengthTable
    {
        /// <summary>
        /// Wavelengths for <paramref name="anode"/>, or null when the anode is unknown.
        /// </summary>
        Wavelengths Find(AnodeMaterial anode);

        /// <summary>
        /// The anodes this table can look up.
        /// </summary>
        IReadOnlyList<AnodeMaterial> AvailableAnodes { get; }
    }
}
