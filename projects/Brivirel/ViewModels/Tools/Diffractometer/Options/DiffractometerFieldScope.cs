/*
 * Internal tags that tie diffractometer fields to a component. Each optics side is split further
 * into its soller and monochromator parts.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

internal enum DiffractometerFieldScope
{
    Goniometer,
    Scan,
    Source,
    IncidentOptics,
    IncidentSoller,
    IncidentMonochromator,
    Sample,
    DiffractedOptics,
    DiffractedSoller,
    DiffractedMonochromator,
    Detector,
}
