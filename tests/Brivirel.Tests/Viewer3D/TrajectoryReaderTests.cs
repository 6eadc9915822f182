/*
 * Checks the two trajectory readers on text given through a StringReader. AXSF steps share one
 * cell and become periodic frames with their atoms. XYZ blocks become open frames. A PRIMCOORD
 * with no cell before it, or an XYZ block with fewer atom lines than its count, throws
 * TrajectoryReadException.
 */
using Viewer3D.Crystal;

namespace Brivirel.Tests.Viewer3D;

public class TrajectoryReaderTests
{
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    [Fact]
    public void AxsfGivesEveryFrameWithItsCellAndAtoms()
    {
        // Two steps of a 4 Å cubic cell; the second atom is given by atomic number (17 = Cl).
        const string axsf = """
            ANIMSTEPS 2
            CRYSTAL
            PRIMVEC
             4 0 0
             0 4 0
             0 0 4
            PRIMCOORD 1
            2 1
            Na 0 0 0
            17 2 2 2
            PRIMCOORD 2
            2 1
            Na 0 0 0
            Cl 2 2 3
            """;

        CrystalTrajectory trajectory = AxsfReader.Read(new StringReader(axsf), null, Token);

        Assert.Equal(2, trajectory.Frames.Count);
        Assert.Empty(trajectory.Warnings);
        CrystalStructure second = trajectory.Frames[1].Structure;
        Assert.True(trajectory.Frames[1].IsPeriodic);
        Assert.Equal(4, second.Cell.A, 6);
        Assert.Equal(["Na", "Cl"], second.Atoms.Select(a => a.Element));
        // Cl is at Cartesian z = 3 in a 4 Å cell. It is stored as a fraction, so 3 / 4 = 0.75.
        Assert.Equal(0.75, second.Atoms[1].Z, 6);
        // In the first frame the second atom was given as 17 but is read back as the symbol Cl.
        Assert.Equal("Cl", trajectory.Frames[0].Structure.Atoms[1].Element);

        // A PRIMCOORD with no cell before it ends the read.
        var error = Assert.Throws<TrajectoryReadException>(() => AxsfReader.Read(new StringReader("PRIMCOORD\n1 1\nNa 0 0 0\n"), null, Token));
        Assert.Equal(TrajectoryReadError.Malformed, error.Reason);
    }

    [Fact]
    public void XyzGivesOpenFramesAndRefusesATruncatedOne()
    {
        // Each XYZ frame is an atom count, a comment line, then that many atom lines. Here there
        // are two frames of three atoms each.
        const string xyz = "3\nwater\nO 0 0 0\nH 0.96 0 0\nH -0.24 0.93 0\n3\nwater\nO 0 0 0.1\nH 0.96 0 0.1\nH -0.24 0.93 0.1\n";

        CrystalTrajectory trajectory = XyzTrajectoryReader.Read(new StringReader(xyz), null, Token);

        Assert.Equal(2, trajectory.Frames.Count);
        // XYZ carries no cell, so its frames are not periodic.
        Assert.False(trajectory.Frames[0].IsPeriodic);
        Assert.Equal(["O", "H", "H"], trajectory.Frames[1].Structure.Atoms.Select(a => a.Element));
        // The count says 3 but only one atom line follows, so the frame is incomplete.
        Assert.Throws<TrajectoryReadException>(() => XyzTrajectoryReader.Read(new StringReader("3\nwater\nO 0 0 0\n"), null, Token));
    }
}
