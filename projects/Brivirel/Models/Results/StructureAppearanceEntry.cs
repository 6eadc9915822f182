/*
 * Holds the mutable display settings for one phase of a structure view, with defaults showing
 * atoms, bonds, cell and polyhedron centres. Nullable numbers are optional settings, and the Rules
 * list starts empty.
 */
using System.Collections.Generic;

namespace Brivirel.Models.Results;

public sealed class StructureAppearanceEntry
{
    public string PhaseLabel { get; set; } = string.Empty;
    public bool ShowAtoms { get; set; } = true;
    public bool ShowBonds { get; set; } = true;
    public bool ShowCell { get; set; } = true;
    public bool ShowPolyhedronCenters { get; set; } = true;
    public string ColorScheme { get; set; } = "Element";
    public string Background { get; set; } = "Theme";
    public string Outline { get; set; } = "Default";
    public double? LabelSize { get; set; }
    /// <summary>
    /// This list, Clip and RemovedBonds have no initializer, so they stay null until they are
    /// assigned.
    /// </summary>
    public List<string> PolyhedronSites { get; set; }
    public string Clip { get; set; }
    public List<StructureAppearanceRule> Rules { get; set; } = new();

    /// <summary>
    /// The sphere settings store a radius and a centre, one value per axis, and each can be left
    /// unset.
    /// </summary>
    public double? SphereRadius { get; set; }
    public double? SphereCenterX { get; set; }
    public double? SphereCenterY { get; set; }
    public double? SphereCenterZ { get; set; }
    public double? MaxBondLength { get; set; }
    public List<StructureRemovedBond> RemovedBonds { get; set; }
}
