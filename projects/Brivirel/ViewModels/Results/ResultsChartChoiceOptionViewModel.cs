namespace Brivirel.ViewModels.Results;
using global::Pelrenia.Results;
using System;

/// <summary>
/// One member of a chart's grouped-choice argument, as offered by the result's provider.
/// </summary>
public sealed class ResultsChartChoiceOptionViewModel {

    /// <summary>
    /// The option is copied once, so later changes to it are not reflected here.
    /// </summary>
    public ResultsChartChoiceOptionViewModel(ResultsChartChoiceOption option) {
        ArgumentNullException.ThrowIfNull(option);
        this.Key = option.Key;
        this.Label = option.Label;
        this.IsAvailable = option.IsAvailable;
        this.UnavailableReason = option.UnavailableReason;
    }

    public string Key { get; }

    public string Label { get; }

    public bool IsAvailable { get; }

    public string? UnavailableReason { get; }

    /// <summary>
    /// The label is the text shown when the option is displayed without a template.
    /// </summary>
    public override string ToString() {
        return this.Label;
    }
}
