/*
 * Which schematic views to show: both, equatorial, axial or detector face.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

public enum SchematicLayout
{
    Both,
    Equatorial,
    Axial,
    DetectorFace,
}
