/*
 * Plain settable data classes hold display settings, nested as a work state listing one entry per
 * phase, each with its own rule list and removed-bond list. A source-generated JSON context
 * serializes that root type with indented output. It leaves out null members when writing and
 * allows named floating-point literals such as NaN.
 */
using System.Text.Json.Serialization;

namespace Brivirel.Models.Results;

public sealed class StructureAppearanceWorkState
{
    /// <summary>
    /// Starts empty rather than null, so a new state writes as an empty array instead of being left
    /// out.
    /// </summary>
    public List<StructureAppearanceEntry> Phases { get; set; } = [];
}

public sealed class StructureAppearanceEntry
{
    public string PhaseLabel { get; set; } = "";
    public bool ShowAtoms { get; set; } = true;
    public bool ShowBonds { get; set; } = true;
    public bool ShowCell { get; set; } = true;
    public bool ShowPolyhedronCenters { get; set; } = false;
    public string ColorScheme { get; set; } = "";
    /// <summary>
    /// Null means unset: the JSON context omits null members when writing, so this key appears only
    /// once a size is given.
    /// </summary>
    public double? LabelSize { get; set; } = null;
    public string Background { get; set; } = "";
    public string Outline { get; set; } = "";
    public List<StructureAppearanceRule> Rules { get; set; } = [];
    /// <summary>
    /// Nullable but initialized empty, so it writes as [] by default and is omitted only if
    /// explicitly set to null.
    /// </summary>
    public List<string>? PolyhedronSites { get; set; } = [];
    public string? Clip { get; set; } = "";

    public double? SphereRadius { get; set; } = null;
    public double? SphereCenterX { get; set; } = null;
    public double? SphereCenterY { get; set; } = null;
    public double? SphereCenterZ { get; set; } = null;

    public double? MaxBondLength { get; set; } = null;
    public List<StructureRemovedBond>? RemovedBonds { get; set; } = [];
}

public sealed class StructureAppearanceRule
{
    public string Level { get; set; } = "";
    public string? Label { get; set; } = "";
    public int Ordinal { get; set; } = 0;
    public int A { get; set; } = 0;
    public int B { get; set; } = 0;
    public int C { get; set; } = 0;
    public string? Element { get; set; } = "";
    /// <summary>
    /// Rule overrides default to null, so an unset value is left out of the JSON and stays distinct
    /// from false or zero.
    /// </summary>
    public bool? Visible { get; set; } = null;
    public string? Color { get; set; } = "";
    public double? Opacity { get; set; } = null;
    public double? RadiusScale { get; set; } = null;
    public double? MaxBondLength { get; set; } = null;
    public bool? ShowLabel { get; set; } = null;
    public string? LabelText { get; set; } = "";
    public string? FaceColor { get; set; } = "";
    public double? FaceOpacity { get; set; } = null;
    public bool? ShowFaces { get; set; } = null;
    public string? EdgeColor { get; set; } = "";
    public float? EdgeWidth { get; set; } = null;
    public bool? ShowEdges { get; set; } = null;
}

/// <summary>
/// Serialized through the RemovedBonds list of each phase entry.
/// </summary>
public sealed class StructureRemovedBond
{
    public string Central { get; set; } = "";
    public int CentralOrdinal { get; set; } = 0;
    public string Neighbor { get; set; } = "";
    public int NeighborOrdinal { get; set; } = 0;
    public int A { get; set; } = 0;
    public int B { get; set; } = 0;
    public int C { get; set; } = 0;
}

[JsonSourceGenerationOptions(WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals)]
[JsonSerializable(typeof(StructureAppearanceWorkState))]
public partial class StructureAppearanceJsonContext : JsonSerializerContext
{
}
