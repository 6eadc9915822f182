using Pelrenia.Basic;

namespace Pelrenia.Diffractometer;

/// <summary>
/// The monochromator presets offered for selection: one per crystal of the crystal table, named as the
/// <see cref="Monochromator"/> defaults are ("Graphite (002)", "Ge (111)") with the table's spacing.
/// </summary>
public static class CuratedMonochromators
{
    public static IReadOnlyList<Monochromator> List { get; } = MonochromatorList.Monochromators
        .Select(m => new Monochromator
        {
            Crystal = (m.Crystal switch
            {
                MonochromatorList.Crystal.Graphite002 => "Graphite",
                MonochromatorList.Crystal.Germanium111 => "Ge",
                MonochromatorList.Crystal.Silicon111 => "Si",
                _ => "LiF",
            }) + " (" + string.Concat(m.HKL) + ")",
            DSpacingA = m.D,
        })
        .ToArray();
}
