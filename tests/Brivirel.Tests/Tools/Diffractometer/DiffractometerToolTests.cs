using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Tools.Diffractometer;

namespace Brivirel.Tests.Tools.Diffractometer;

public class DiffractometerToolTests
{
    [Fact]
    public void The_tool_follows_the_chosen_two_theta_with_its_point_and_drawing()
    {
        _ = new ViewModelServices();
        var tool = new DiffractometerToolViewModel();
        try
        {
            Assert.NotNull(tool.CurrentPoint);
            Assert.NotEmpty(tool.EquatorialScene!.Primitives);

            tool.Goniometer.TwoThetaDeg = 60;

            // Bragg-Brentano: the sample turns to half the diffraction angle.
            Assert.Equal(60, tool.CurrentPoint!.Point.TwoThetaDeg, 9);
            Assert.Equal(30, tool.CurrentPoint.Point.OmegaDeg, 9);
            Assert.Contains(tool.EquatorialScene!.Primitives, p => p.Key == "Sample");

            // The scan runs in the background and ends in the instrument's FPA inscription.
            for (int i = 0; i < 200 && tool.InscriptionText.Length == 0; i++)
                Thread.Sleep(50);
            Assert.Contains("EquatorialDivergence 0.5", tool.InscriptionText);
        }
        finally
        {
            tool.Closing();
        }
    }
}
