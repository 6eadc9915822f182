using Pelrenia.SearchMatch;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// What a simulated pattern says differently from the pattern it replaced. Holds no state of its own.
/// </summary>
/// <remarks>
/// <see cref="Difference"/> takes the step from the ghost's grid and asks the grid about each of the
/// current pattern's points as it goes: a point the ghost carries reads the intensity the ghost drew there,
/// subtracted; a point it does not reads <c>NaN</c>.
/// </remarks>
public static class PatternComparison
{
	/// <summary>A micro-degree: the tolerance within which two grid angles count as the same.</summary>
	private const double SameTwoTheta = 1e-06;

	/// <summary>
	/// The per-two-theta difference, over <paramref name="current"/>'s own grid, or null when there is no
	/// ghost, the ghost's grid has fewer than two points, the current grid is empty, or no point matched.
	/// </summary>
	public static double[]? Difference(SimulatedPattern current, SimulatedPattern? ghost)
	{
		ArgumentNullException.ThrowIfNull(current);
		if (ghost is null || ghost.TwoTheta.Length < 2 || current.TwoTheta.Length == 0)
		{
			return null;
		}
		double first = ghost.TwoTheta[0];
		double step = ghost.TwoTheta[1] - first;
		double[] difference = new double[current.TwoTheta.Length];
		bool any = false;
		for (int i = 0; i < difference.Length; i++)
		{
			double angle = current.TwoTheta[i];
			// Assumes the ghost grid is evenly spaced: angle 10.5 on a ghost starting at 10 with
			// step 0.02 lands in slot 25. The check after it rejects a slot whose angle is off by
			// a micro-degree or more, so a shifted or resampled grid reads NaN, not a wrong
			// neighbour.
			int slot = (int)Math.Round((angle - first) / step);
			if (slot >= 0 && slot < ghost.TwoTheta.Length && Math.Abs(ghost.TwoTheta[slot] - angle) < SameTwoTheta)
			{
				difference[i] = current.Intensity[i] - ghost.Intensity[slot];
				any = true;
			}
			else
			{
				difference[i] = double.NaN;
			}
		}
		return any ? difference : null;
	}

	/// <summary>
	/// The <paramref name="count"/> reflections whose <see cref="SimulatedReflection.Intensity"/> changed
	/// most, over the reflections of either pattern — one on the ghost alone changed from its intensity to
	/// none — most changed first, ties in ascending two-theta. Reflections are matched by Miller index.
	/// </summary>
	public static IReadOnlyList<ReflectionChange> Highlights(SimulatedPattern current, SimulatedPattern? ghost, int count)
	{
		ArgumentNullException.ThrowIfNull(current);
		if (ghost is null || count <= 0 || current.Reflections.Count == 0 && ghost.Reflections.Count == 0)
		{
			return Array.Empty<ReflectionChange>();
		}
		// ToDictionary throws if the ghost lists the same Miller index twice.
		Dictionary<(int H, int K, int L), SimulatedReflection> before = ghost.Reflections.ToDictionary(r => (r.H, r.K, r.L));
		List<ReflectionChange> changes = new();
		foreach (SimulatedReflection r in current.Reflections)
		{
			// Removing the match leaves only ghost-only reflections in the dictionary for the loop
			// below. A reflection new in the current pattern counts as rising from 0.
			double was = before.Remove((r.H, r.K, r.L), out SimulatedReflection? match) ? match.Intensity : 0;
			changes.Add(new ReflectionChange(r.H, r.K, r.L, r.TwoTheta, was, r.Intensity));
		}
		foreach (SimulatedReflection gone in before.Values)
		{
			// Reported at the ghost's two-theta, since the current pattern no longer places it.
			changes.Add(new ReflectionChange(gone.H, gone.K, gone.L, gone.TwoTheta, gone.Intensity, 0));
		}
		return changes
			.Where(c => c.Delta != 0)
			.OrderByDescending(c => Math.Abs(c.Delta))
			.ThenBy(c => c.TwoTheta)
			.Take(count)
			.ToList();
	}
}

/// <summary>One reflection the two patterns disagree about: where it was picked, and both intensities.</summary>
public sealed record ReflectionChange(int H, int K, int L, double TwoTheta, double Before, double After)
{
	/// <summary><see cref="After"/> take <see cref="Before"/>.</summary>
	public double Delta => After - Before;
}
