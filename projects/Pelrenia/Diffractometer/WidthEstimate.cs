/*
 * Holds optional width contributions in degrees next to a required total, which the record stores
 * as given rather than computing from the contributions.
 */
namespace Pelrenia.Diffractometer
{
    // Contributions to the peak width in degrees, combined in quadrature.
    public sealed record WidthEstimate
    {
        /// <summary>
        /// Constant text shared by every instance; Approximation returns it, so editing it changes
        /// the description on all estimates.
        /// </summary>
        public const string Label = "rough estimate, quadrature of variances";

        public double? SourceDeg { get; init; }
        public double? ReceiverDeg { get; init; }
        public double? FlatSpecimenDeg { get; init; }
        public double? TransparencyDeg { get; init; }
        public double? DefocusingDeg { get; init; }
        public double? AxialDeg { get; init; }
        public double? SpectralDeg { get; init; }
        public double? BeamSizeDeg { get; init; }
        public double? SampleExtentDeg { get; init; }
        public double? PixelDeg { get; init; }
        public double? SensorParallaxDeg { get; init; }
        public required double TotalDeg { get; init; }
        public string Approximation => Label;
    }
}
