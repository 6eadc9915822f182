using System.Numerics;

namespace Viewer3D;

/// <summary>
/// What <see cref="Picker.Pick"/> hit: the scene item, the source triangle of a mesh (-1 for
/// circles, segments and ellipses) and the barycentric weights of the hit point in that triangle.
/// </summary>
public sealed record PickResult(SceneItem Item, int Triangle, Vector3 Weights)
{
    public int ItemId => Item.Id;

    /// <summary>The mesh vertex of the hit triangle with the largest weight, or -1 when none.</summary>
    public int NearestVertex
    {
        get
        {
            if (Item is not MeshItem mesh || Triangle < 0 || 3 * Triangle + 2 >= mesh.Indices.Length) return -1;
            int corner = Weights.X >= Weights.Y && Weights.X >= Weights.Z ? 0 : Weights.Y >= Weights.Z ? 1 : 2;
            return mesh.Indices[3 * Triangle + corner];
        }
    }
}
