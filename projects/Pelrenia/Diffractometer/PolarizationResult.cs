namespace Pelrenia.Diffractometer
{
    // Scalar polarization factor and whether the source is a synchrotron.
    public sealed record PolarizationResult
    {
        public required double Factor { get; init; }
        /// <summary>
        /// Stored independently of Factor; nothing in this record ties the two together.
        /// </summary>
        public required bool IsSynchrotron { get; init; }
    }
}
