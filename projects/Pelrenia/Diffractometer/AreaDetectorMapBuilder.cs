using System;
using Pelrenia.Diffractometer;

namespace Pelrenia.Diffractometer
{
    using Math = System.Math;
    /// <summary>
    /// Turns a frame into a deliberately coarse map of angles and active cells.
    /// </summary>
    internal static class AreaDetectorMapBuilder
    {
        /// <summary>
        /// The integer bin factor: the ceiling of the larger pixel count over the
        /// cell budget, never below one, so a budget larger than the frame returns
        /// the native factor unchanged.
        /// </summary>
        public static int BinFactor(int rowCount, int columnCount, int maxCellsPerAxis)
        {
            // The budget is held to 1 to 2048, so a zero or negative budget cannot cause a
            // division by zero.
            int budget = Math.Clamp(maxCellsPerAxis, 1, 2048);
            // For example, 3000 rows and a budget of 512 give a factor of 6. A budget of 4000
            // gives 1, which is the native grid.
            return Math.Max(1, CeilingDivide(Math.Max(rowCount, columnCount), budget));
        }

        public static AreaDetectorMap Build(IAreaDetectorFrame frame, int maxCellsPerAxis)
        {
            int rows = frame.RowCount;
            int columns = frame.ColumnCount;
            int factor = BinFactor(rows, columns, maxCellsPerAxis);

            int mapRows = CeilingDivide(rows, factor);
            int mapColumns = CeilingDivide(columns, factor);
            // A frame with zero rows or columns gives zero cells and empty arrays. The guard below
            // skips the pixel lookup in that case.
            int cells = mapRows * mapColumns;

            var twoTheta = new double[cells];
            var chi = new double[cells];
            var active = new bool[cells];

            if (mapRows > 0 && mapColumns > 0)
            {
                // The frame's pixel size is constant, so one pixel decides the
                // pixel size for the whole grid, while every cell's active flag
                // still comes from its own centre pixel below.
                AreaPixel referencePixel = frame.PixelAt(0, 0);

                for (int mapRow = 0; mapRow < mapRows; mapRow++)
                {
                    int firstRow = mapRow * factor;
                    // The last bin along an axis may be narrower than the factor, and its centre
                    // is taken from its true extent. For example, 10 rows with a factor of 4 give
                    // bins 0 to 4, 4 to 8 and 8 to 10, centred at 2, 6 and 9 rows.
                    int lastRowExclusive = Math.Min(firstRow + factor, rows);
                    // The bin's geometry is taken from its middle coordinates along
                    // every map axis; both the chi and the angle are nonlinear in
                    // position, so a corner coordinate would no longer be the bin's
                    // middle value.
                    double rowCoordinateMm = ((firstRow + lastRowExclusive) * 0.5) * referencePixel.Size1Mm;
                    // Integer division picks the centre pixel, so a bin with an even width uses
                    // the pixel just past its geometric middle.
                    int centreRow = (firstRow + lastRowExclusive) / 2;

                    for (int mapColumn = 0; mapColumn < mapColumns; mapColumn++)
                    {
                        int firstColumn = mapColumn * factor;
                        int lastColumnExclusive = Math.Min(firstColumn + factor, columns);
                        double columnCoordinateMm = ((firstColumn + lastColumnExclusive) * 0.5) * referencePixel.Size2Mm;
                        int centreColumn = (firstColumn + lastColumnExclusive) / 2;

                        Vec3 position = frame.SurfacePoint(rowCoordinateMm, columnCoordinateMm).Position;
                        // The arrays are row-major, with the map column changing fastest.
                        int index = (mapRow * mapColumns) + mapColumn;
                        twoTheta[index] = AreaPixelMath.TwoThetaDeg(position);
                        chi[index] = AreaPixelMath.ChiDeg(position);

                        // The cell is active when its centre pixel is.
                        active[index] = frame.IsActive(centreRow, centreColumn);
                    }
                }
            }

            return new AreaDetectorMap
            {
                RowCount = mapRows,
                ColumnCount = mapColumns,
                BinFactor = factor,
                DetectorRowCount = rows,
                DetectorColumnCount = columns,
                TwoThetaDeg = twoTheta,
                ChiDeg = chi,
                IsActive = active,
            };
        }

        /// <summary>
        /// Exact ceiling division; the long intermediate avoids overflow.
        /// </summary>
        private static int CeilingDivide(int value, int divisor)
        {
            // For example, 7 divided by 3 gives 3. Without the long intermediate, a value near
            // int.MaxValue plus the divisor would overflow.
            return (int)((value + (long)divisor - 1) / divisor);
        }
    }
}
