namespace Brivirel.Business.Crystals.Presets;


/// <summary>
/// Immutable descriptor of a curated AMS crystal entry. Each instance is a static
/// fact about a crystal that has been observed at least once: the actual cell is
/// resolved lazily by consulting the matched 3D view file.
/// </summary>
public sealed record CrystalPreset(
  String Key,
  String Name,
  String Group,
  String? Formula,
  String? StructureType,
  String? Description,
  String? Source,
  String? Reference,
  String? Temperature,
  String ResourceName) // matches "<ResourceName>_1.ams3d" under Assets/Structures/3D_views
{
  /// <summary>
  /// Declared physical density in g/cm³ from the source article.
  /// When present the UI displays it as-is.
  /// </summary>
  public Double? DeclaredDensity { get; init; }

  /// <summary>
  /// Declared pressure condition, e.g. "0 GPa", "12 GPa".
  /// Free-form text as it appears in the source article.
  /// </summary>
  public String? Pressure { get; init; }

  /// <summary>
  /// Visual data for tile rendering: projection vector (planar normal pointing
  /// AT the viewer) and the crystal extent along each lattice direction.
  /// Populated at startup by <c>CrystalPresetCatalog.LoadAsync</c> from the
  /// matching <c>.ams3d</c> asset.
  /// </summary>
  public CrystalPresetView View { get; init; }
}
