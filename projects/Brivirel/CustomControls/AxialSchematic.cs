namespace Brivirel.CustomControls;

/// <summary>
/// The axial data-flow schematic.
/// </summary>
public sealed class AxialSchematic : SchematicControlBase
{
}
