/*
 * Groups one penetration calculation's results; every required member must be set in the object
 * initializer, or the construction does not compile.
 */
namespace Pelrenia.Diffractometer
{
    // Penetration depth and effective volume, lengths in millimetres.
    public sealed record PenetrationResult
    {
        public required double MuPerMm { get; init; }
        public required double PathFactor { get; init; }
        public required double DepthOneOverEMm { get; init; }
        public required double Fraction { get; init; }
        public required double DepthForFractionMm { get; init; }
        /// <summary>
        /// These two stay null unless the creator sets them.
        /// </summary>
        public double? ThicknessMm { get; init; }
        public double? ThinSampleFraction { get; init; }
        public required double EffectiveVolumeMm3 { get; init; }
    }
}
