using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// Labels a validation issue with the page section its field belongs to.
/// </summary>
/// <remarks>
/// The engine reports a flat list whose fields are the page's property paths
/// (<c>"Source.Voltage"</c>, <c>"TwoThetaDeg"</c>, …). The page lays the same
/// fields out under its sections, so the mapping belongs here — keyed off the
/// field path, not off wording — and lets the design expand a group where its
/// problem is rather than in one shared list.
/// </remarks>
internal static class ValidationGroupResolver
{
    /// <summary>The group of a field, or <see cref="OptionGroup.General"/> when it is not one the page lays out.</summary>
    public static OptionGroup Resolve(string field)
    {
        if (string.IsNullOrEmpty(field))
            return OptionGroup.General;

        // Only the first path segment decides the group: "Source.Voltage" and "Source" both map to
        // Source.
        int dot = field.IndexOf('.');
        string root = dot < 0 ? field : field[..dot];

        // Matching is exact and case-sensitive; a root not listed, or a renamed page property,
        // falls to General without error.
        return root switch
        {
            "Goniometer" or "TwoThetaDeg" or "OmegaDeg" => OptionGroup.Geometry,
            "Source" => OptionGroup.Source,
            "IncidentOptics" => OptionGroup.IncidentOptics,
            "Sample" or "PenetrationFraction" => OptionGroup.Sample,
            "DiffractedOptics" => OptionGroup.DiffractedOptics,
            "Detector" => OptionGroup.Detector,
            "Scan" => OptionGroup.ScanRange,
            _ => OptionGroup.General,
        };
    }
}
