using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// The Wyckoff positions of the group: multiplicity, letter, site symmetry, the coordinates, and the atoms
/// and voids of the cell at each site.
/// </summary>
public sealed partial class WyckoffPositionsPageViewModel : SymmetryPageViewModel
{
  public WyckoffPositionsPageViewModel(
    EvroMex.ICopyTextClipboard? clipboard = null)
    : base(clipboard)
  {
  }

  [Reactive]
  public partial IReadOnlyList<WyckoffRow> Positions { get; private set; } = [];

  /// <summary>The centring's own set, written out; empty for a primitive lattice, which has only the one.</summary>
  [Reactive]
  public partial string CentringText { get; private set; } = string.Empty;

  /// <summary>The atoms of the cell, each at its Wyckoff position.</summary>
  [Reactive]
  public partial string SitesText { get; private set; } = string.Empty;

  protected override void OnShow(CrystallographySymmetrySnapshot snapshot)
  {
    // The cell's atoms and its voids read in one list, the voids marked as such.
    List<AtomWyckoffSite> sited = [.. snapshot.Sites];
    // Voids are copied with a "(void)" suffix on the label; the original void records are left
    // unchanged.
    sited.AddRange(snapshot.VoidSites.Select(v => v with { Label = $"{v.Label} (void)" }));
    IReadOnlyList<AtomWyckoffSite> sites = sited;

    Positions = [.. snapshot.Report.Positions.Select(p =>
    {
      // Sites are matched by both letter and multiplicity, because a letter alone could match a
      // site from another position list.
      List<string> atVertices = [.. sites.Where(s => s.Letter == p.Letter && s.Multiplicity == p.Multiplicity)
                                         .Select(s => s.Label)];

      return new WyckoffRow(SymmetryTable.I(p.Multiplicity), p.Letter.ToString(), p.SiteSymmetry,
                            string.Join("   ", p.Coordinates.Select(c => $"({c})")),
                            string.Join(", ", atVertices), atVertices.Count > 0);
    })];

    // The first word of CenteringText names the set and the remaining words are the translations.
    // For example "(0,0,0)+ (1/2,1/2,0)+" gives the set "(0,0,0)+" plus "(1/2,1/2,0)+".
    CentringText = snapshot.Report.Identification.CenteringVectors.Count > 1
                     ? $"Coordinates of the {snapshot.Report.CenteringText.Split(' ')[0]} set; add {string.Join(" ", snapshot.Report.CenteringText.Split(' ').Skip(1))} to each."
                     : string.Empty;

    // A query has no atoms, so its message takes precedence over the empty-cell text.
    SitesText = snapshot.IsQuery
                  ? "Space group only: no atoms to place. Write a Cell with lattice parameters and atoms to see their positions."
                  : sites.Count == 0
                    ? "The cell has no atoms."
                    : string.Join("; ", sites.Select(s => $"{s.Label} in {SymmetryTable.I(s.Multiplicity)}{s.Letter} ({s.SiteSymmetry})"));
  }

  internal override string TableText() => SymmetryTable.Build(
    ["Multiplicity", "Letter", "Site symmetry", "Coordinates", "Atoms"],
    Positions.Select(r => (IReadOnlyList<string>)[r.Multiplicity, r.Letter, r.SiteSymmetry, r.Coordinates, r.Atoms]));
}
