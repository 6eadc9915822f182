/*
 * CodPeak pairs a D value with an intensity; CodPeakIndex pairs a CodEntryFile number with an
 * integer DKey.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Brivirel.Models.COD
{
    public readonly record struct CodPeak(float D, float Intensity);
    
    public class CodPeakIndex
    {
        public int CodEntryFile { get; set; }
        public int DKey { get; set; }
    }
}
