using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Globalization;
using Pelrenia.Objects.Atoms;

namespace Brivirel.Models.COD
{
    /// <summary>
    /// A single atom site from the asymmetric unit: the element, the
    /// fractional coordinates, and the site occupancy as a 0..1 weight.
    /// </summary>
    public readonly record struct CodAtom(
        byte AtomicNumber,
        float X,
        float Y,
        float Z,
        float Occupation);

    /// <summary>
    /// Detail-grid display of a <see cref="CodAtom"/>: element symbol,
    /// fractional coordinates and occupancy, formatted once at
    /// construction.
    /// </summary>
    public sealed class CodAtomDisplay
    {
        public string Symbol { get; }
        public string X { get; }
        public string Y { get; }
        public string Z { get; }
        public string Occupation { get; }

        /// <summary>
        /// Values are formatted once with invariant culture, so the decimal separator is always '.'
        /// whatever the UI culture is. For example, 0.25 shows as "0.2500".
        /// </summary>
        public CodAtomDisplay(CodAtom atom)
        {
            Symbol = SymbolOf(atom.AtomicNumber);
            X = atom.X.ToString("F4", CultureInfo.InvariantCulture);
            Y = atom.Y.ToString("F4", CultureInfo.InvariantCulture);
            Z = atom.Z.ToString("F4", CultureInfo.InvariantCulture);
            Occupation = atom.Occupation.ToString("F3", CultureInfo.InvariantCulture);
        }

        private static string SymbolOf(byte z)
        {
            // AtomicInfos is sorted by ascending atomic number: element Z
            // sits at index Z-1. The guard falls back to the bare number
            // for anything unexpected.
            AtomicWeightInfo[] infos = AtomicWeight.AtomicInfos;
            int i = z - 1;
            // An atomic number of 0 gives index -1, so it shows as "0". The AtomicNumber
            // comparison catches a table whose order differs from Z-1.
            return i >= 0 && i < infos.Length && infos[i].AtomicNumber == z && infos[i].Symbol != null
                ? infos[i].Symbol
                : z.ToString(CultureInfo.InvariantCulture);
        }
    }
}
