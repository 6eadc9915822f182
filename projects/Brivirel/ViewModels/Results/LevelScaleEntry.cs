/*
 * Immutable record holding one scale entry: label, hex color and negative flag.
 */
namespace Brivirel.ViewModels.Results;

public sealed record LevelScaleEntry(string Label, string ColorHex, bool IsNegative);
