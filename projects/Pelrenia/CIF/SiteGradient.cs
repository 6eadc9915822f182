using System.Collections.Generic;

namespace Pelrenia.CIF;

/// <summary>
/// The positions of one site: its fractional coordinates and the symmetry
/// images' coordinates.
/// </summary>
public sealed record SiteGradient(int Site, double[] Fractional, IReadOnlyList<double[]> Images);
