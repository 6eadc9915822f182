/*
 * Tests text helpers that turn identifiers into result labels and renumber names, and a task queue
 * that runs its jobs one after another.
 */
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;

namespace Brivirel.Tests.BaseLibrary;

public class TextAndQueueTests
{
    /// <summary>
    /// The whole chain is applied in this fixed order, so only the final label is checked. For
    /// example, twoTheta must come out as 2θ.
    /// </summary>
    [Theory]
    [InlineData("twoTheta", "2θ")]
    [InlineData("latticeParamA", "Lattice Param A")]
    [InlineData("DELTA", "Δ")]
    public void ResultLabelsFromIdentifiers(string identifier, string expected)
        => Assert.Equal(expected, identifier.FirstLetterToUpper().CamelCaseWithSpace().TextToNumberBetweenSpaces()
            .TextToGreekBetweenSpaces().RemoveSpaceBetweenNumberGreek());

    [Fact]
    public void NumberedNamesAreNumberedAgain()
    {
        // The bracketed number is split off the name, so renumbering Quartz (2) with 3 gives
        // Quartz (3) rather than a second suffix.
        var (name, sufix) = "Quartz (2)".GetNameAndSufixAvailable(null);
        Assert.Equal("Quartz (3)", TextExtensions.CombineNameAndSufix(name, sufix, 3));
        // The strict form drops the space and the hyphen and capitalises each word.
        Assert.Equal("QuartzLowT", "quartz low-T".TextWithWhiteSpaceToCamelCaseStrict());
    }

    [Fact]
    public async Task QueueRunsInOrderAndGoesOnAfterAFault()
    {
        var queue = new TaskQueue();
        var order = new List<int>();
        // The first job sleeps. If jobs ran at the same time, 3 would be added before 1, so the
        // final order proves they run one at a time.
        Task first = queue.Enqueue(() => { Thread.Sleep(50); order.Add(1); });
        Task failing = queue.Enqueue(() => throw new InvalidOperationException());
        Task<int> third = queue.Enqueue(() => { order.Add(3); return 3; });
        await queue.WaitAllAsync();
        // The failing job between them does not stop the third. Its exception stays on its own
        // task for whoever awaits it.
        Assert.Equal([1, 3], order);
        Assert.Equal(3, await third);
        await Assert.ThrowsAsync<InvalidOperationException>(() => failing);
    }
}
