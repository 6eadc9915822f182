/*
 * Pairs a candidate order with its label, which ToString returns for display.
 */
namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed class SearchMatchCandidateOrderItem(SearchMatchCandidateOrder order, string label)
{
    public SearchMatchCandidateOrder Order { get; } = order;

    public string Label { get; } = label;

    public override string ToString() => Label;
}
