/*
 * Checks that the model service lists the experimentals of a model text, and finds one by its data
 * file as a zero-based position, or null when no experimental uses that file.
 */
using Brivirel.Business.Files;

namespace Brivirel.Tests.Business;

public class ModelInsertionServiceTests
{
    /// <summary>
    /// Two Experimental blocks, each followed by tab-indented lines, then a Calculation line.
    /// corundum.xy belongs to the second block, at index 1.
    /// </summary>
    const string Inscription = "Experimental \"quartz.xy\"\n\tRadiation Kalpha1(Cu)\n\tPhase \"Quartz\"\nExperimental \"corundum.xy\"\n\tPhase \"Corundum\"\nCalculation\n";

    [Fact]
    public void The_experimentals_of_a_model_are_found_by_their_data_file()
    {
        ModelInsertionService service = new();
        Assert.Equal(2, service.ExperimentalLabels(Inscription).Count);
        Assert.Equal(1, service.ExperimentalIndexOf(Inscription, "corundum.xy"));
        Assert.Null(service.ExperimentalIndexOf(Inscription, "halite.xy"));
    }
}
