using System;
using System.Collections.Generic;

namespace Brivirel.Business.Crystals
{
    /// <summary>
    /// What one save did to the collection.
    /// </summary>
    /// <param name="Added">Submitted crystals that were added to the collection.</param>
    /// <param name="Updated">Submitted crystals that replaced a record already in the collection.</param>
    /// <param name="Skipped">Submitted crystals left out.</param>
    /// <param name="SkippedNames">The names of the skipped crystals.</param>
    public readonly record struct CrystalsSaveOutcome(
        int Added,
        int Updated,
        int Skipped,
        IReadOnlyList<string> SkippedNames)
    {
        /// <summary>Nothing saved.</summary>
        public static CrystalsSaveOutcome Empty { get; } =
            new(0, 0, 0, Array.Empty<string>());
    }
}
