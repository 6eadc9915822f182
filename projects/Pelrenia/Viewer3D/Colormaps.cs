using System;
using System.Collections.Generic;
using System.Linq;

namespace Viewer3D;
/// <summary>
/// Discrete coloring of a scalar field by levels: a level span fills with exactly one color (and its
/// alpha). Levels are sorted on construction, so the consumer does not have to, and values below the
/// first level still take the first span's color instead of vanishing.
/// </summary>
public sealed class LevelColorMap : IColorMap {
  /// <summary><paramref name="levels"/> ascending: span i, starting at level i, uses colors[i],
  /// reaching to the next level (the last one - to infinity). Both have to have the same length.</summary>
  public LevelColorMap(IReadOnlyList<double> levels, IReadOnlyList<Rgba> colors) {
    ArgumentNullException.ThrowIfNull(levels);
    ArgumentNullException.ThrowIfNull(colors);
    if (levels.Count != colors.Count)
      throw new ArgumentException("There must be one color per level.", nameof(colors));
    if (levels.Count == 0)
      throw new ArgumentException("At least one level is needed.", nameof(levels));
    // The inputs are copied, so later changes by the caller leave the map alone, and sorting the
    // copies never reorders the caller's lists.
    this.levels = levels.ToArray();
    this.colors = colors.ToArray();
    // Sorting levels with colors as keyed items keeps each color paired with its level.
    Array.Sort(this.levels, this.colors);
  }

  public IReadOnlyList<double> Levels { get => levels; }
  public IReadOnlyList<Rgba> Colors { get => colors; }

  public Rgba Map(double value) {
    // The search needs the ascending order set up in the constructor.
    int n = Array.BinarySearch(levels, value);
    if (n < 0) {
      // Not found: '~n' is the index of the first level above the value, so the span the value
      // falls in starts one before it.
      n = ~n - 1;
    } else {
      // With duplicate levels the search may land on any of them; move to the last one equal to
      // the value.
      while (n + 1 < levels.Length && levels[n + 1] == value) ++n;
    }
    // Capping to case of lower values than presented in the levels.
    return colors[Math.Max(n, 0)];
  }

  private readonly double[] levels;
  private readonly Rgba[] colors;
}

/// <summary>Coloring by a closure; handy for code-defined maps.</summary>
public sealed class FuncColorMap : IColorMap {
  private readonly Func<double, Rgba> map;

  public FuncColorMap(Func<double, Rgba> map) {
    // Only null is rejected; what the closure returns for any value, including NaN, is up to the
    // caller.
    this.map = map ?? throw new ArgumentNullException(nameof(map));
  }

  public Rgba Map(double value) => map(value);
}
