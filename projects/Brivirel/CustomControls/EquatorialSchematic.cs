namespace Brivirel.CustomControls;

/// <summary>
/// The equatorial data-flow schematic.
/// </summary>
public sealed class EquatorialSchematic : SchematicControlBase
{
}
