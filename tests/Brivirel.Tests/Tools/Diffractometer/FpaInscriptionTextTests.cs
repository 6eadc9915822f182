using Brivirel.ViewModels.Tools.Diffractometer;
using Pelrenia.Diffractometer;

namespace Brivirel.Tests.Tools.Diffractometer;

public class FpaInscriptionTextTests
{
    [Fact]
    public void The_default_instrument_is_written_as_its_FPA_objects()
    {
        // Cu tube, 0.5 deg fixed slit, 20 mm sample, R = 240 mm.
        string text = new InscriptionTextService().Write(new DiffractometerSetup());

        Assert.Contains("Radiation 1.540598 1", text);
        Assert.Contains("EquatorialDivergence 0.5 (20 / 240)", text);
        Assert.Contains("ReceivingSlitWidth", text);
    }
}
