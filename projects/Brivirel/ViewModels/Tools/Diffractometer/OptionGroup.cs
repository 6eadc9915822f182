/*
 * Groups of diffractometer options, from general settings and geometry through to scan range.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer;

public enum OptionGroup
{
    General,
    Geometry,
    Source,
    IncidentOptics,
    Sample,
    DiffractedOptics,
    Detector,
    ScanRange,
}
