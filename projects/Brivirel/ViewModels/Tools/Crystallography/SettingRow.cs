using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// One row of the setting table: a lattice setting of the space group, its symbol,
/// its family label and the transformation that carries the coordinates onto the setting.
/// </summary>
public sealed record SettingRow(
    SettingOption Option,
    string Symbol,
    string Description,
    string Transformation,
    bool IsCurrent);
