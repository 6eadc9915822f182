namespace Pelrenia.Telchar;

using System;


/// <summary>
/// Position of a parameter within its entry.
/// </summary>
internal readonly record struct ParameterContext(
	string EntryWord,
	int    IndexInEntry,
	int    CountInEntry
);

/// <summary>
/// Predicate describing whether a parameter is to be blocked from optimisation.
/// </summary>
internal sealed record RefinementCondition(
	string Description,
	Func<ParameterContext, bool> Blocks
);
