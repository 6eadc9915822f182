using Pelrenia.Diffractometer;

namespace Brivirel.Tests.Instrument;

public class AreaDetectorTests
{
    private static AreaDetectorFrameResult Frame(FlatAreaDetector detector)
    {
        var setup = new DiffractometerSetup { Detector = detector };
        return AreaDetectorCalculator.TryCreate(setup, new BeamContext(setup, new RadiationListWavelengthTable())).Frame();
    }

    [Fact]
    public void AFlatDetectorCoversTheConeToItsCorners()
    {
        // 100 x 100 mm centred on the direct beam at 150 mm: 2theta runs from 0 to atan(50·√2 / 150).
        var frame = Frame(new FlatAreaDetector());
        Assert.True(frame.DirectBeamOnDetector);
        Assert.Equal(0, frame.TwoThetaMinDeg, 6);
        Assert.Equal(Math.Atan(50 * Math.Sqrt(2) / 150) * 180 / Math.PI, frame.TwoThetaMaxDeg, 3);
        Assert.Equal(1000, frame.RowCount);
    }

    [Fact]
    public void AnArmSwungDetectorLeavesTheDirectBeam()
    {
        var frame = Frame(new FlatAreaDetector { ArmTwoThetaDeg = 60 });
        Assert.False(frame.DirectBeamOnDetector);
        // The detector centre sits at 60 deg; its half-width of 50 mm at 150 mm spans atan(1/3) either way in the arm plane.
        Assert.Equal(60 - Math.Atan(1.0 / 3) * 180 / Math.PI, frame.TwoThetaMinDeg, 3);
    }

    [Fact]
    public void AnArmSwungDetectorCrossesItsArmPlaneAroundTheArmAngle()
    {
        // The arm plane runs through the detector centre: its crossing spans 60 deg ± atan(50 / 150).
        var frame = Frame(new FlatAreaDetector { ArmTwoThetaDeg = 60 });
        Assert.True(frame.CrossesDiffractionPlane);
        Assert.Equal(60 - Math.Atan(1.0 / 3) * 180 / Math.PI, frame.EquatorialMinDeg, 3);
        Assert.Equal(60 + Math.Atan(1.0 / 3) * 180 / Math.PI, frame.EquatorialMaxDeg, 3);
    }
}
