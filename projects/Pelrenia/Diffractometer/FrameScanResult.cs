using System.Linq;

namespace Pelrenia.Diffractometer
{
    /// <summary>
    /// The answer from an area-detector frame scan: how many frames are required and at what settings.
    /// </summary>
    /// <param name="Frames">The number of area-detector frames required.</param>
    /// <param name="StepDeg">The angular separation between successive frames, in degrees.</param>
    /// <param name="FrameCoverageDeg">The angular width of one frame along the sampled variable.</param>
    /// <param name="RangeDeg">The scan range of the sampled variable, in degrees.</param>
    /// <param name="Overlap">The fraction by which neighbouring frames overlap.</param>
    /// <param name="ArmPositionsDeg">The position of each frame in degrees, in measurement order.</param>
    public sealed record FrameScanResult
    {
        /// <summary>
        /// The number of area-detector frames required.
        /// </summary>
        public int Frames { init; get; }
        /// <summary>
        /// The angular separation between successive frames, in degrees.
        /// </summary>
        public double StepDeg { init; get; }
        /// <summary>
        /// The angular width of one frame along the sampled variable.
        /// </summary>
        public double FrameCoverageDeg { init; get; }
        /// <summary>
        /// The scan range of the sampled variable, in degrees.
        /// </summary>
        public double RangeDeg { init; get; }
        /// <summary>
        /// The fraction by which neighbouring frames overlap.
        /// </summary>
        public double Overlap { init; get; }
        /// <summary>
        /// The position of each frame in degrees, in measurement order.
        /// </summary>
        public required double[] ArmPositionsDeg { init; get; }
    }
}
