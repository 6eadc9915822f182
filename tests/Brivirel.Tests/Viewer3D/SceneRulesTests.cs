using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.Tests.Viewer3D;

public class SceneRulesTests
{
    private static CrystalAtom Atom(string element, double x, double y = 0, double z = 0) => new(element, element, x, y, z);

    [Fact]
    public void BondsFollowCovalentRadiiAcrossCellFacesAndSkipMetalPairsBesideNonMetals()
    {
        // C-C 1.5 Å apart in a 3 Å cell: bonded directly and through the next cell along a.
        var carbon = new CrystalStructure(new CrystalCell(3, 3, 3, 90, 90, 90), [Atom("C", 0), Atom("C", 0.5)], []);
        Assert.Equal(
            [new CrystalBond(0, 1, new LatticeShift(-1, 0, 0)), new CrystalBond(0, 1, new LatticeShift(0, 0, 0))],
            CrystalBondFinder.Find(carbon, periodic: true));
        Assert.Single(CrystalBondFinder.Find(carbon, periodic: false));

        // Na-Na at 3 Å is a bond on its own, but not once a non-metal is in the structure.
        var cell = new CrystalCell(10, 10, 10, 90, 90, 90);
        Assert.Single(CrystalBondFinder.Find(new CrystalStructure(cell, [Atom("Na", 0), Atom("Na", 0.3)], []), false));
        Assert.Empty(CrystalBondFinder.Find(new CrystalStructure(cell, [Atom("Na", 0), Atom("Na", 0.3), Atom("O", 0.5, 0.5, 0.5)], []), false));
    }

    [Fact]
    public void PickingFindsTheFrontItemUnderThePointer()
    {
        var scene = new Scene([
            new SphereItem { Id = 1, Center = new(0, 0, -1), Radius = 0.5f },
            new SphereItem { Id = 2, Center = new(0, 0, 1), Radius = 0.5f },
        ]);
        var camera = new Camera();
        camera.Frame(scene);

        DrawList list = new FramePreparer().Prepare(scene, camera, 200, 200);

        // The camera looks down -z, so the sphere at z = 1 is in front.
        Assert.Equal(2, Picker.Pick(list, 100, 100)?.ItemId);
        Assert.Null(Picker.Pick(list, 2, 2));
    }

    [Fact]
    public void PickingReturnsATranslucentTriangleInFrontOfASphere()
    {
        // A half-transparent square at z = 1 covers the sphere at z = -1.
        var square = new MeshItem
        {
            Id = 1, Positions = [new(-2, -2, 1), new(2, -2, 1), new(2, 2, 1), new(-2, 2, 1)], Indices = [0, 1, 2, 0, 2, 3],
            Color = new Rgba(255, 0, 0, 128), DoubleSided = true,
        };
        var scene = new Scene([square, new SphereItem { Id = 2, Center = new(0, 0, -1), Radius = 0.5f }]);
        var camera = new Camera();
        camera.Frame(scene);

        Assert.Equal(1, Picker.Pick(new FramePreparer().Prepare(scene, camera, 200, 200), 100, 100)?.ItemId);
    }

    [Fact]
    public void RecoloringAMeshKeepsItsEdgesAndPicking()
    {
        var mesh = new MeshItem
        {
            Positions = [new(0, 0, 0), new(1, 0, 0), new(0, 1, 0)], Indices = [0, 1, 2], Scalars = [0, 1, 2],
            Edges = [0, 1], EdgeColor = Rgba.Black, EdgeWidth = 3, Pickable = false,
        };

        MeshItem recolored = SurfaceBuilder.Recolor(mesh, new FuncColorMap(_ => Rgba.White));

        Assert.Equal([0, 1], recolored.Edges);
        Assert.Equal(Rgba.Black, recolored.EdgeColor);
        Assert.Equal(3, recolored.EdgeWidth);
        Assert.False(recolored.Pickable);
    }
}
