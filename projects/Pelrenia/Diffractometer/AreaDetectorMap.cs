namespace Pelrenia.Diffractometer
{
    /// <summary>
    /// A map of the area detector: the 2θ and chi angles resolved at every detector pixel, together with which pixels are active.
    /// </summary>
    /// <param name="RowCount">The number of rows in the rendered map.</param>
    /// <param name="ColumnCount">The number of columns in the rendered map.</param>
    /// <param name="BinFactor">The number of detector pixels averaged into one map pixel along each side.</param>
    /// <param name="DetectorRowCount">The number of rows in the detector image.</param>
    /// <param name="DetectorColumnCount">The number of columns in the detector image.</param>
    /// <param name="TwoThetaDeg">The 2θ angle in degrees resolved at every detector pixel.</param>
    /// <param name="ChiDeg">The chi angle in degrees resolved at every detector pixel.</param>
    /// <param name="IsActive">Whether each pixel is active; masked pixels carry false.</param>
    public sealed record AreaDetectorMap
    {
        /// <summary>
        /// A map axis defaults to this many cells; the row and column counts come from the map's
        /// builder, so this value alone does not fix them.
        /// </summary>
        public const int DefaultCellsPerAxis = 1024;
        /// <summary>
        /// Upper bound on cells along either axis, so one map's arrays hold at most 2048 × 2048 =
        /// 4,194,304 entries each.
        /// </summary>
        public const int MaxCellsPerAxis = 2048;
        public int RowCount { init; get; }
        public int ColumnCount { init; get; }
        public int BinFactor { init; get; }
        public int DetectorRowCount { init; get; }
        public int DetectorColumnCount { init; get; }
        /// <summary>
        /// Row-major and indexed through IndexOf, so the length must equal RowCount × ColumnCount.
        /// </summary>
        public required double[] TwoThetaDeg { init; get; }
        public required double[] ChiDeg { init; get; }
        /// <summary>
        /// Uses the same indexing as TwoThetaDeg and ChiDeg; a false entry marks a masked pixel
        /// whose angles are not to be used.
        /// </summary>
        public required bool[] IsActive { init; get; }
        /// <summary>
        /// Returns the index into a <see cref="RowCount"/>-by-<see cref="ColumnCount"/> grid of the point at the given row and column.
        /// </summary>
        public int IndexOf(int row, int column) => row * ColumnCount + column;
    }
}
