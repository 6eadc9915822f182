using Pelrenia.SearchMatch;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// A click's hit on the pattern, with the reflections it could have been: <see cref="Overlapping"/>
/// carries every candidate and <see cref="SelectedIndex"/> names the one the click chose.
/// </summary>
public sealed record SimulatedReflectionPick(
	IReadOnlyList<SimulatedReflection> Overlapping,
	int SelectedIndex)
{
	/// <summary>The reflection the click chose.</summary>
	public SimulatedReflection Selected => Overlapping[SelectedIndex];
}

/// <summary>
/// The arithmetic between a click and a <see cref="SimulatedReflectionPick"/>: which reflections sit in
/// the window around the decoded angle, and which of those to select. Static and free of every piece of the
/// page, so the rules are the ones the tests see.
/// </summary>
internal static class SimulatedReflectionPicker
{
	/// <summary>
	/// The reflections within <paramref name="halfWindow"/> of the one nearest <paramref name="twoTheta"/>,
	/// in ascending two-theta, with the nearest as the selection. Null when nothing lies within the window
	/// or the inputs are not finite.
	/// </summary>
	public static SimulatedReflectionPick? PickAt(IReadOnlyList<SimulatedReflection> reflections, double twoTheta, double halfWindow)
	{
		ArgumentNullException.ThrowIfNull(reflections);
		if (!double.IsFinite(twoTheta) || !double.IsFinite(halfWindow) || halfWindow < 0)
		{
			return null;
		}
		SimulatedReflection? best = null;
		var bestDistance = double.PositiveInfinity;
		foreach (SimulatedReflection r in reflections)
		{
			double distance = Math.Abs(r.TwoTheta - twoTheta);
			// A non-finite two-theta gives a NaN or infinite distance, so it is skipped and can
			// never become the nearest.
			if (double.IsFinite(r.TwoTheta) && distance < bestDistance)
			{
				bestDistance = distance;
				best = r;
			}
		}
		// Only the nearest reflection has to fall within the window of the click. Others join the
		// list by their distance from that reflection, so the list can reach up to twice the
		// window away from the click.
		if (best is null || bestDistance > halfWindow)
		{
			return null;
		}
		// Strict less-than above keeps the first of equally near reflections, and since best
		// itself passes this filter, IndexOf always finds it.
		List<SimulatedReflection> overlapping = reflections
			.Where(r => double.IsFinite(r.TwoTheta) && Math.Abs(r.TwoTheta - best.TwoTheta) <= halfWindow)
			.OrderBy(r => r.TwoTheta)
			.ToList();
		return new SimulatedReflectionPick(overlapping, overlapping.IndexOf(best));
	}
}
