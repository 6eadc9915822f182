using System.Collections.Generic;
using System.Linq;

namespace Viewer3D
{
    /// <summary>
    /// A parsed Wavefront OBJ as a list of <see cref="MeshItem"/>s with its vertex count and parse warnings.
    /// Viewer-independent, so it can be built and tested without any graphics context — upload it later
    /// through <see cref="Scene"/>.
    /// </summary>
    public sealed class ObjModel
    {
        internal ObjModel(IReadOnlyList<MeshItem> meshes, int vertexCount, IReadOnlyList<string> warnings)
        {
            Meshes = meshes;
            VertexCount = vertexCount;
            Warnings = warnings;
            // Fixed at construction, so it is computed once from the meshes as given.
            TriangleCount = meshes.Sum(m => m.TriangleCount);
        }

        public IReadOnlyList<MeshItem> Meshes { get; }
        public int TriangleCount { get; }
        public int VertexCount { get; }
        public IReadOnlyList<string> Warnings { get; }

        /// <summary>A scene made of just this model. A convenience for the common case of viewing an OBJ file.</summary>
        public Scene ToScene() => new(Meshes);
    }
}
