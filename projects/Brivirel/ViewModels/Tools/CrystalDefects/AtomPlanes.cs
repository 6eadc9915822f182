using System.Collections.Generic;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

/// <summary>
/// Complete atom planes for a cluster's cells. <paramref name="PlaneOf"/> holds each cell's plane integer (0-based).
/// </summary>
/// <param name="PlaneOf">Each cell's atom-plane integer (0-based).</param>
/// <param name="Count">Number of distinct complete atom planes.</param>
/// <param name="Core">The added atom's complete-plane index (the plane it sits squeezed within).</param>
public sealed record AtomPlanes(IReadOnlyList<int> PlaneOf, int Count, int Core);
