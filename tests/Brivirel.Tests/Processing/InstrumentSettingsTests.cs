/*
 * Picking a cobalt anode sets Lambda1 to about 1.789 Å. The snapshot that
 * ProcessingStepFragments.Instrument renders then holds two Radiation lines, one for each Kα line.
 * Setting IsMonochromatic leaves a single line.
 */
using Brivirel.ViewModels.DiffractogramProcessing;

namespace Brivirel.Tests.Processing;

// Instrument settings for matching: InstrumentalToolViewModel -> the Experimental lines the model gets.
public class InstrumentSettingsTests
{
    [Fact]
    public void An_anode_choice_sets_the_radiation_lines_and_monochromatic_drops_K_alpha2()
    {
        var instrument = new InstrumentalToolViewModel();
        // The first anode whose label starts with Co is chosen, ignoring case.
        instrument.SelectedAnode = instrument.Anodes.First(a => a.Label.StartsWith("Co", StringComparison.OrdinalIgnoreCase));
        Assert.InRange(instrument.Lambda1, 1.788, 1.790);

        var lines = ProcessingStepFragments.Instrument(InstrumentSnapshot.From(instrument)).Split('\n');
        Assert.Equal(2, lines.Count(l => l.StartsWith("Radiation ")));
        Assert.Contains(lines, l => l.StartsWith("Radiation 1.78"));

        instrument.IsMonochromatic = true;
        lines = ProcessingStepFragments.Instrument(InstrumentSnapshot.From(instrument)).Split('\n');
        Assert.Single(lines, l => l.StartsWith("Radiation "));
    }
}
