using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// One quantity in the particle size calculation's selector, the enum value Pelrenia names it by beside the label it is shown
/// under.
/// </summary>
public sealed record SizeQuantityOption(SizeQuantity Value, string Label) {
    /// <summary>
    /// The enum value of the quantity.
    /// </summary>
    public SizeQuantity Value { get; } = Value;
}
