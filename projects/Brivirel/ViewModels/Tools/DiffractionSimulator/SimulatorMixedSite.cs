namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// One MIXED site: the site's index and the label it is listed by.
/// </summary>
public sealed record SimulatorMixedSite(int Site, string Label)
{
	/// <summary>
	/// The same <see cref="Label"/> the site is listed by, so the dropdown shows the site's own name.
	/// </summary>
	public override string ToString() => Label;
}
