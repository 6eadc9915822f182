/*
 * Merges an FPA export into the first paragraph of an inscription and checks the text that comes
 * out. The merger and its Pools share one PelreniaTextServices instance. Merge runs on the raw
 * text first. ReadFpa then reads the merged text back, and a second Merge on that text, with the
 * final flag false, must throw.
 */
using Pelrenia.Diffractometer;
using Pelrenia.Diffractometer.Inscription;
using Pelrenia.Objects;

namespace Brivirel.Tests.Pelrenia;

public class FpaInscriptionTests
{
    [Fact]
    public void AnExportReplacesTheParagraphsFpaObjectsAndReadsBack()
    {
        var services = new PelreniaTextServices();
        var merger = new FpaInscriptionMerger(services, new Pools(services));
        string inscription = "Experimental \"a.xy\"\n\tAxialDivergence 2.5 12\n\tPhase \"NaCl\"\n\t\tScale @1";
        // The Experimental-placed entry and the Phase-placed entry both end up directly under the
        // paragraph, ahead of the Phase line, as the expected text shows.
        var export = new FpaExport
        {
            Entries =
            [
                new FpaExportEntry { ObjectClass = "AxialDivergence", Parameters = [new FpaParameter("soller", "#2.3", 2.3), new FpaParameter("length", "#12", 12)], Placement = FpaPlacement.Experimental },
                new FpaExportEntry { ObjectClass = "Tilt", Parameters = [new FpaParameter("tilt", "@0.01", 0.01)], Placement = FpaPlacement.Phase }
            ]
        };

        string merged = merger.Merge(inscription, 0, export, true);
        // The old AxialDivergence goes; the export's lines stand under the paragraph, the Phase kept.
        Assert.Equal("Experimental \"a.xy\"\n\tAxialDivergence #2.3 #12\n\tTilt @0.01\n\tPhase \"NaCl\"\n\t\tScale @1", merged);
        // ReadFpa lists the merged paragraph's objects in text order, so the old AxialDivergence
        // has not survived alongside the new one.
        Assert.Equal(["AxialDivergence", "Tilt"], merger.ReadFpa(merged, 0).Select(e => e.ObjectClass));
        Assert.Throws<InvalidOperationException>(() => merger.Merge(merged, 0, export, false));
    }
}
