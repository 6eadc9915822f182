/*
 * Projects a source focus onto the take-off direction. A point focus foreshortens its length and a
 * line focus its width by sin(take-off). For example, a 0.4 mm wide line focus at 6° appears
 * 0.4·0.1045 ≈ 0.042 mm wide.
 */
using BaseLibrary.Math;
using M = System.Math;

namespace Pelrenia.Diffractometer;

internal static class SourceGeometry
{
    public static (double WidthMm, double LengthMm) ApparentFocus(FocusShape shape, double widthMm, double lengthMm, double takeOffAngleDeg)
    {
        double sine = M.Sin(MathMethods.Radians(takeOffAngleDeg));
        return shape == FocusShape.Point
            ? (widthMm, lengthMm * sine)
            : (widthMm * sine, lengthMm);
    }
}
