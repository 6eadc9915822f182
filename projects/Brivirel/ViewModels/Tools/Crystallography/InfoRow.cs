namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// One data row of the information on the crystal structure.
/// </summary>
/// <param name="Name">The property name.</param>
/// <param name="Value">The property value.</param>
/// <param name="Unit">The quantity unit.</param>
public sealed record InfoRow(string Name, string Value, string Unit);
