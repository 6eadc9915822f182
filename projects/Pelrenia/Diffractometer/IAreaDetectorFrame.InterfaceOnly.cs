/*
 * Describes an area detector frame as a grid of rows and columns with two millimetre extents and a
 * reference distance. It maps grid indices, surface positions and rays to AreaPixel values and
 * reports two-theta and equatorial angular ranges.
 */
using Pelrenia.Math.Linear;
using Pelrenia.Math.Output;

namespace Pelrenia.Diffractometer
{
    internal interface IAreaDetectorFrame
    {
        int RowCount { get; }
        int ColumnCount { get; }
        double Extent1Mm { get; }
        double Extent2Mm { get; }
        double ReferenceDistanceMm { get; }
        AreaPixel SurfacePoint(double along1Mm, double along2Mm);
        AreaPixel PixelAt(int row, int column);
        bool IsActive(int row, int column);
        bool TryHit(Vec3 direction, out AreaPixel pixel);
        bool TryIntersect(Vec3 origin, Vec3 direction, out AreaPixel point);
        (double minDeg, double maxDeg) TwoThetaLimits();
        bool TryEquatorialRange(DiffractionPlane plane, out double minDeg, out double maxDeg);
    }
}
