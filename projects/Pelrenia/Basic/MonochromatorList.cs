namespace Pelrenia.Basic;

/// <summary>A monochromator crystal: its reflection (hkl) and d-spacing (Å).</summary>
public sealed record MonochromatorInfo(MonochromatorList.Crystal Crystal, int[] HKL, double D);

/// <summary>The monochromator crystals of powder diffractometers.</summary>
public static class MonochromatorList
{
    public enum Crystal { Graphite002, Germanium111, Silicon111, LiF200 }

    public static MonochromatorInfo[] Monochromators { get; } =
    [
        // Pyrolytic graphite (002), c = 6.708 Å.
        new(Crystal.Graphite002, [0, 0, 2], 3.354),
        // a = 5.6579 Å (Ge), 5.4310 Å (Si), 4.0270 Å (LiF).
        new(Crystal.Germanium111, [1, 1, 1], 3.2666),
        new(Crystal.Silicon111, [1, 1, 1], 3.1356),
        new(Crystal.LiF200, [2, 0, 0], 2.0135),
    ];
}
