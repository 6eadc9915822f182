/*
 * Immutable record bundling one COD search match candidate's values.
 */
namespace Brivirel.Models.COD
{
    /// <summary>
    /// Record equality compares the Peaks array by reference, not by contents.
    /// </summary>
    public sealed record CodSearchMatchCandidate(int File, string Mineral, string ChemName, string CommonName, string Formula, string Sg, byte[] Peaks, int PeakFormatVersion);
}
