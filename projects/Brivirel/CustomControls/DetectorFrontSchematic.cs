namespace Brivirel.CustomControls;

/// <summary>
/// The detector-front data-flow schematic.
/// </summary>
public sealed class DetectorFrontSchematic : SchematicControlBase
{
}
