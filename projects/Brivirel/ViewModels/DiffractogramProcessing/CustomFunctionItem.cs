/*
 * Wraps a custom background function with its label; ToString returns that label for text display.
 */
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed class CustomFunctionItem(CustomBackgroundFunction function, string label)
{
    public CustomBackgroundFunction Function { get; } = function;

    public string Label { get; } = label;

    public override string ToString() => Label;
}
