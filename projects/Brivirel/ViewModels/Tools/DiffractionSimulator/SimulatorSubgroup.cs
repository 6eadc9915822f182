using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// One trial colouring, as the simulator's dropdown holds it: the <see cref="SubgroupOption"/> the engine
/// keys off, and the text the user reads.
/// </summary>
public sealed record SimulatorSubgroup(SubgroupOption Option, string Text)
{
	/// <summary>The text the dropdown shows for this row.</summary>
	public override string ToString() => Text;
}
