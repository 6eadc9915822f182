/*
 * Immutable settings record that holds view choices, per-structure customizations keyed by string,
 * an optional window placement and two flags.
 */
using System.Collections.Generic;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Tools.Crystallography;
public sealed record CrystallographyCustomizations
{
	public CrystallographyViewChoices View {get;init;}
	/// <summary>
	/// Defaults to an empty dictionary rather than null; init-only stops reassignment, not adding
	/// entries.
	/// </summary>
	public Dictionary<string,CrystallographyStructureCustomization> Structures {get;init;} = new();
	public DetachedWindowPlacement? Window {get; init;}
	public bool StructureFocused {get; init;}
	public bool StructureDetached {get;init;}
}
