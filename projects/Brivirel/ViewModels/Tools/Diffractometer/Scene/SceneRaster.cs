/*
 * A grid of values laid out from Origin, indexed row-major, with its size in millimetres and a
 * point hit-test.
 */
using System.Collections.Generic;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

public sealed record SceneRaster(string Key, OptionGroup Group, SceneRole Role, string Tooltip,
                                 ScenePoint Origin, double CellWidthMm, double CellHeightMm, int Rows, int Columns,
                                 IReadOnlyList<double> Values, IReadOnlyList<bool> IsActive,
                                 double Min, double Max) : ScenePrimitive(Key, Group, Role, Tooltip)
{
    public double WidthMm => Columns * CellWidthMm;
    public double HeightMm => Rows * CellHeightMm;

    /// <summary>
    /// Row-major: with 4 columns, row 2, column 1 gives 2*4+1 = 9.
    /// </summary>
    public int IndexOf(int row, int column) => row * Columns + column;

    /// <summary>
    /// Every edge is inclusive, so a point exactly on the far corner counts as inside.
    /// </summary>
    public bool Contains(ScenePoint point) =>
        point.X >= Origin.X && point.X <= Origin.X + WidthMm
        && point.Y >= Origin.Y && point.Y <= Origin.Y + HeightMm;
}
