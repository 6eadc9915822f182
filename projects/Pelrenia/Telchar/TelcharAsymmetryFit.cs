using BaseLibrary;

namespace Pelrenia.Telchar;

/// <summary>The refinements' output, their final state, and the written record of each asymmetry decision.</summary>
/// <param name="Text">The output text of the refinements.</param>
/// <param name="Result">The final state.</param>
/// <param name="AsymmetryRecord">One line per asymmetry decision, in the order they were made.</param>
public sealed record TelcharAsymmetryFit(string Text, GOSResult Result, IReadOnlyList<string> AsymmetryRecord);
