/*
 * Regions of the diffractometer tool: schematic or charts, with None for neither.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer;

public enum DiffractometerArea
{
    None,
    Schematic,
    Charts,
}
