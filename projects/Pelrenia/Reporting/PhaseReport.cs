using System.Collections.Generic;
using BaseLibrary.Numbers;
using Pelrenia.Results;

namespace Pelrenia.Reporting
{
    /// <summary>
    /// A structure report for a phase refined against a measured pattern.
    ///
    /// <para>
    /// It names the phase, the experimental pattern it was fitted against, its method
    /// and its profiles. It holds tables of the cell and atom parameters, the atoms, the
    /// reflections and the microstructure. It also holds the bond distances, angles and
    /// valences of the refined geometry.
    /// </para>
    /// </summary>
    public sealed record PhaseReport(
        string Label,
        string ExperimentalLabel,
        string Method,
        IReadOnlyList<string> Profiles,
        ReportTable CellAndAtoms,
        ReportTable Atoms,
        ReportTable Reflections,
        ReportTable Microstructure,
        ReportTable BondDistances,
        ReportTable BondAngles,
        ReportTable BondValences);
}
