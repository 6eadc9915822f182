/*
 * Writes an FPA export as inscription text and merges it into an Experimental paragraph, then
 * checks that both read back with their classes and values. Merging the same diffractometer export
 * a second time must leave the text unchanged.
 */
using Pelrenia.Diffractometer;
using Pelrenia.Diffractometer.Inscription;
using Pelrenia.Objects;

namespace Brivirel.Tests.Instrument;

public class FpaInscriptionTests
{
    /// <summary>
    /// Shared export: one entry placed with the phase and one at experimental level. The (0.2*2)
    /// text has the value 0.4.
    /// </summary>
    private static readonly FpaExport Export = new()
    {
        Entries =
        [
            new FpaExportEntry { ObjectClass = "EquatorialDivergence", Parameters = [new FpaParameter("alphadiv", "0.5", 0.5)], Comment = "slit aperture", Placement = FpaPlacement.Phase },
            new FpaExportEntry { ObjectClass = "TubeTails", Parameters = [new FpaParameter("a", "0.1", 0.1), new FpaParameter("b", "(0.2*2)", 0.4)], Placement = FpaPlacement.Experimental },
        ],
    };

    [Fact]
    public void AnFpaExportWrittenAsInscriptionReadsBack()
    {
        var services = new PelreniaTextServices();
        var pools = new Pools();

        string text = new FpaInscriptionWriter(services, pools).Write(Export);
        // Keeps only the parsed objects that have a class.
        var objects = services.GetObjects(ref text, pools).Where(o => !string.IsNullOrEmpty(o.ObjectClass)).ToList();

        Assert.Equal(["EquatorialDivergence", "TubeTails"], objects.Select(o => o.ObjectClass));
        // The parameter text is kept verbatim, so the expression stays (0.2*2) in the written
        // text.
        Assert.Equal(["0.1", "(0.2*2)"], objects[1].Parameters.Select(p => p.Value));
        // The experimental-level entry is written under the writer's group label.
        Assert.Contains(FpaInscriptionWriter.ExperimentalGroupLabel, text);
    }

    [Fact]
    public void AnExportMergedIntoAnExperimentalParagraphReadsBackWithItsValues()
    {
        var merger = new FpaInscriptionMerger(new PelreniaTextServices(), new Pools());
        string inscription = "Experimental \"sample\"\n\tPhase \"quartz\"\n";

        // Index 0 selects the first Experimental paragraph. replaceExisting lets existing FPA
        // lines be replaced.
        string merged = merger.Merge(inscription, 0, Export, replaceExisting: true);
        // ReadFpa returns numeric values, so (0.2*2) comes back as 0.4.
        var read = merger.ReadFpa(merged, 0);

        // Each ExperimentalNames entry ends with the quoted name, so the last space-separated
        // token is unquoted.
        Assert.Equal(["sample"], merger.ExperimentalNames(merged).Select(n => n.Split(' ')[^1].Trim('"')));
        // The lines go directly under the paragraph, ahead of its Phase, and read back with their values.
        Assert.Equal(["EquatorialDivergence", "TubeTails"], read.Select(e => e.ObjectClass));
        Assert.Equal([0.5], read[0].Parameters.Select(p => p.Value));
        Assert.Equal([0.1, 0.4], read[1].Parameters.Select(p => p.Value));
        Assert.Contains("\tPhase \"quartz\"", merged);
    }

    [Fact]
    public void ADiffractometerExportMergedAgainLeavesTheParagraphAsTheFirstMergeDid()
    {
        var merger = new FpaInscriptionMerger(new PelreniaTextServices(), new Pools());
        FpaExport export = new DiffractometerCalculator().BuildFpaExport(new DiffractometerSetup());
        string once = merger.Merge("Experimental \"sample\"\n\tPhase \"quartz\"\n", 0, export, replaceExisting: true);

        // The second merge, with replaceExisting, must reproduce the first result exactly.
        Assert.Equal(once, merger.Merge(once, 0, export, replaceExisting: true));
    }
}
