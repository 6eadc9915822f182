/*
 * Stores a min/max box in scene millimetres and derives its width, height and midpoint from the
 * corners.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Scene
{
    /// <summary>Axis-aligned bounds of a set of scene points, millimetres.</summary>
    public readonly record struct SceneBounds(double MinX, double MinY, double MaxX, double MaxY)
    {
        /// <summary>
        /// Min and Max are not checked for order, so Width and Height come out negative when they
        /// are swapped.
        /// </summary>
        public double Width
        {
            get { return MaxX - MinX; }
        }

        public double Height
        {
            get { return MaxY - MinY; }
        }

        public ScenePoint Center
        {
            get { return new ScenePoint((MinX + MaxX) / 2, (MinY + MaxY) / 2); }
        }
    }
}
