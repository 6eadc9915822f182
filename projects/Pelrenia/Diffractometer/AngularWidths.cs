/*
 * Carries an immutable set of angular widths in degrees, where null marks a width that was not
 * supplied.
 */
namespace Pelrenia.Diffractometer
{
    // Angular-width budget in degrees; every entry is optional.
    public sealed record AngularWidths
    {
        public double? ApparentFocusDeg { get; init; }
        public double? ReceivingSlitDeg { get; init; }
        public double? AntiScatterSlitDeg { get; init; }
        public double? AnalyzerAcceptanceDeg { get; init; }
        public double? ChannelDeg { get; init; }
        public double? CoverageDeg { get; init; }
        /// <summary>
        /// Init-only, so changing a width means copying the record with a with-expression.
        /// </summary>
        public double? UsedWindowDeg { get; init; }
        public double? ParallaxAtWindowEdgeDeg { get; init; }
    }
}
