/*
 * Builds one SphereItem per point, sizing it with the radius function and colouring it through the
 * colour map, both applied to that point's value, and marking it dashed when an optional per-point
 * flag says so.
 */
using System.Numerics;

namespace Viewer3D;

public static class PointCloudShapes
{
    public static SphereItem[] Build(IReadOnlyList<Vector3> positions, IReadOnlyList<double> values,
        Func<double, float> radius, IColorMap map, IReadOnlyList<bool>? dashed = null, int idBase = 0)
    {
        ArgumentNullException.ThrowIfNull(positions);
        ArgumentNullException.ThrowIfNull(values);
        ArgumentNullException.ThrowIfNull(radius);
        ArgumentNullException.ThrowIfNull(map);
        // Values and the optional flags must match the position count one for one; Ids then run
        // from idBase to idBase + count − 1.
        if (values.Count != positions.Count)
            throw new ArgumentException("There must be one value per point.", nameof(values));
        if (dashed is not null && dashed.Count != positions.Count)
            throw new ArgumentException("There must be one flag per point.", nameof(dashed));

        var result = new SphereItem[positions.Count];
        for (int i = 0; i < result.Length; i++)
            result[i] = new SphereItem
            {
                Id = idBase + i,
                Center = positions[i],
                Radius = radius(values[i]),
                Color = map.Map(values[i]),
                Dashed = dashed is not null && dashed[i],
            };
        return result;
    }
}
