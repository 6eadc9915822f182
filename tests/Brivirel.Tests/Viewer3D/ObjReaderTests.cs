/*
 * Checks the OBJ reader and the folder sequence reader against small files written into a
 * temporary folder for each test. They cover material colour and opacity, splitting polygons into
 * triangles, the error for a face that points past the defined vertices, and the order of frames
 * taken from a folder.
 */
using Viewer3D;

namespace Brivirel.Tests.Viewer3D;

public sealed class ObjReaderTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose afterwards, so every test gets
    /// its own empty folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("objreader").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    private string Write(string name, string text)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void ReadsPolygonsAsTrianglesInTheirMaterialColorAndRefusesUndefinedVertices()
    {
        // Kd 1 0 0 is diffuse red. d 0.5 is half opacity, which appears as alpha 128.
        Write("red.mtl", "newmtl red\nKd 1 0 0\nd 0.5\n");
        // The face mixes v/vt/vn, plain and negative indices; -1 means the last vertex defined.
        // The quad is split from its first vertex into triangles 0,1,2 and 0,2,3.
        string quad = Write("quad.obj", "mtllib red.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nusemtl red\nf 1/1/1 2/2/2 3 -1\n");

        ObjModel model = ObjReader.Read(quad, null, TestContext.Current.CancellationToken);

        MeshItem mesh = Assert.Single(model.Meshes);
        Assert.Equal([0, 1, 2, 0, 2, 3], mesh.Indices);
        Assert.Equal(new Rgba(255, 0, 0, 128), mesh.Color);
        Assert.Empty(model.Warnings);

        var error = Assert.Throws<ObjReadException>(() => ObjReader.Read(Write("bad.obj", "v 0 0 0\nv 1 0 0\nf 1 2 5\n"), null, TestContext.Current.CancellationToken));
        Assert.Equal((ObjReadError.IndexOutOfRange, 3, "bad.obj"), (error.Reason, error.Line, error.FileName));
    }

    [Fact]
    public void FolderFramesFollowTheNumbersInTheirNames()
    {
        // frame10 is written first and would sort before frame2 alphabetically. Numeric order puts
        // frame2 (3 vertices) before frame10 (4 vertices).
        Write("frame10.obj", "v 0 0 0\nv 1 0 0\nv 0 1 0\nv 0 0 1\nf 1 2 3\nf 1 2 4\n");
        Write("frame2.obj", "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");

        SceneSequence sequence = ObjSequenceReader.ReadFolder(folder, TimeSpan.FromMilliseconds(100), null, 1000, TestContext.Current.CancellationToken);

        Assert.Equal([3, 4], sequence.Frames.Select(f => ((MeshItem)f.Items[0]).Positions.Length));
        // One file is not enough for a sequence, so Read fails with TooFewFrames.
        Assert.Equal(ObjReadError.TooFewFrames, Assert.Throws<ObjReadException>(
            () => ObjSequenceReader.Read([Path.Combine(folder, "frame2.obj")], TimeSpan.FromMilliseconds(100), null, 1000, TestContext.Current.CancellationToken)).Reason);
    }
}
