/*
 * Builds a crystal scene with one chlorine atom, frames the camera on it and renders the viewer
 * off screen to PNG bytes. It then decodes the image to check its size and that the centre pixel
 * shows the atom's colour.
 */
using Viewer3D;
using Viewer3D.Avalonia;
using Viewer3D.Crystal;

namespace Brivirel.Tests.Viewer3D;

public class ViewerExportTests
{
    [Fact]
    public void CrystalSceneWithDefaultOptionsRendersToAPngOfTheScaledSize()
    {
        // The single atom sits at the cell centre, fractional 0.5, 0.5, 0.5.
        var structure = new CrystalStructure(new CrystalCell(4, 4, 4, 90, 90, 90), [new CrystalAtom("Cl1", "Cl", 0.5, 0.5, 0.5)], []);
        CrystalScene crystal = new CrystalSceneBuilder().Build(structure, new CrystalSceneOptions());
        var camera = new Camera();
        camera.Frame(crystal.Scene);
        var viewer = new Viewer3DControl { Scene = crystal.Scene, Camera = camera, AxesFrame = new AxesFrameOptions(["x", "y", "z"]) };

        // A 40 by 30 view at scale 2 gives an 80 by 60 pixel image.
        byte[] png = viewer.RenderToPng(40, 30, 2);

        using var bitmap = SkiaSharp.SKBitmap.Decode(png);
        Assert.Equal((80, 60), (bitmap.Width, bitmap.Height));
        // The chlorine atom, green in the element table, is in the middle of the view.
        SkiaSharp.SKColor middle = bitmap.GetPixel(40, 30);
        // Pixel (40, 30) is the centre of the 80 by 60 image. The colour is printed if the check
        // fails.
        Assert.True(middle.Green > 150 && middle.Red < 100, middle.ToString());
    }
}
