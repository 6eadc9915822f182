/*
 * Holds the appearance entries for all phases, starting as an empty list.
 */
using System.Collections.Generic;

namespace Brivirel.Models.Results;

public sealed class StructureAppearanceWorkState
{
    public List<StructureAppearanceEntry> Phases { get; set; } = new();
}
