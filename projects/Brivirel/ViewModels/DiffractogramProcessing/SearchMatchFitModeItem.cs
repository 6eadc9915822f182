using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>One selectable Search‑match mode for the mode ComboBox.</summary>
/// <remarks>
/// A mode may be offered with <see cref="IsEnabled"/> = <c>false</c> when it is currently unavailable.
/// </remarks>
public sealed class SearchMatchFitModeItem
{
    public SearchMatchFitModeItem(SearchMatchFitMode mode, string label, bool isEnabled = true)
    {
        Mode = mode;
        Label = label;
        IsEnabled = isEnabled;
    }

    public SearchMatchFitMode Mode { get; }

    public string Label { get; }

    /// <summary>
    /// A disabled mode stays in the list so it can be shown but not chosen.
    /// </summary>
    public bool IsEnabled { get; }

    /// <summary>
    /// Returns the label so a ComboBox without a template shows readable text.
    /// </summary>
    public override string ToString() => Label;
}
