namespace Brivirel.ViewModels.Results;

/// <summary>
/// One choice of a question in the particle size calculation's manual, the raw answer Pelrenia hands back when the choice is
/// picked beside the label the dialog shows.
/// </summary>
public sealed record SizeManualChoice(string Value, string Label) {
    /// <summary>
    /// The raw answer of the choice.
    /// </summary>
    public string Value { get; } = Value;

    /// <inheritdoc/>
    public override string ToString() {
        // Returning the label means any list that shows items by their text shows the label, not
        // the raw answer.
        return Label;
    }
}
