using System;
using System.Collections.Generic;

namespace Pelrenia.CIF;

/// <summary>Immutable result of building and measuring a crystallographic cell.</summary>
public sealed class CellInscriptionResult
{
    /// <summary>True when no diagnostics were produced and a cell exists.</summary>
    public bool Success => Diagnostics.Count == 0 && Cell is not null;

    /// <summary>The matrix-bearing cell built from the declared parameters (and, when present, symmetry).</summary>
    public Pelrenia.Results.ResultsCell? Cell { get; init; }

    /// <summary>Metric quantities of the cell.</summary>
    public CellMetric? Metric { get; init; }

    /// <summary>Z declared with the data.</summary>
    public int? DeclaredZ { get; init; }

    /// <summary>Z implied by the cell formula, when a formula was derivable.</summary>
    public int? ContentZ { get; init; }

    /// <summary>True when both Z values exist but disagree.</summary>
    public bool ZDiffers => DeclaredZ is { } a && ContentZ is { } b && a != b;

    /// <summary>Density declared with the data, g·cm⁻³. Null when the data omitted it.</summary>
    public double? DeclaredDensity { get; init; }

    /// <summary>Relative difference <c>(calculated − declared) / declared</c>, when both exist.</summary>
    public double? DensityRelativeDifference => DeclaredDensity is { } declared && declared > 0
        ? (CalculatedDensity - declared) / declared
        : null;

    /// <summary>Every problem found.</summary>
    public IReadOnlyList<CellDiagnostic> Diagnostics { get; init; } = Array.Empty<CellDiagnostic>();

    /// <summary>Index of the space group the symmetry resolved to, or -1 when none was resolved.</summary>
    public int SpaceGroupIndex { get; init; } = -1;

    /// <summary>The reflection list of the cell.</summary>
    public IReadOnlyList<CellReflection> Reflections { get; init; } = Array.Empty<CellReflection>();

    /// <summary>
    /// The cell's chemistry, one entry per element.
    /// Empty when no formula could be derived.
    /// </summary>
    public IReadOnlyList<CellElementContent> Composition { get; init; } = Array.Empty<CellElementContent>();

    /// <summary>The cell formula used to count elements and derive Z.</summary>
    public string Formula { get; init; } = string.Empty;

    /// <summary>Number of formula units per cell.</summary>
    public int Z { get; init; } = 1;

    /// <summary>Total formula mass, unified atomic mass units.</summary>
    public double FormulaMass { get; init; } = double.NaN;

    /// <summary>Calculated density, g·cm⁻³.</summary>
    public double CalculatedDensity { get; init; } = double.NaN;

    /// <summary>Atoms per cubic ångström.</summary>
    public double AtomsPerCubicAngstrom { get; init; } = double.NaN;

    /// <summary>The X-ray wavelength, ångströms.</summary>
    public double Lambda { get; init; } = double.NaN;

    /// <summary>Mixture mass attenuation coefficient (μ/ρ), cm²·g⁻¹.</summary>
    public double MassAttenuation { get; init; } = double.NaN;

    /// <summary>Linear attenuation for the solid crystal, cm⁻¹.</summary>
    public double LinearAttenuation { get; init; } = double.NaN;

    /// <summary>Powder fill fraction, or NaN when unavailable.</summary>
    public double PowderPackingFraction { get; init; } = double.NaN;

    /// <summary>Powder bed density, g·cm⁻³.</summary>
    public double PowderDensity { get; init; } = double.NaN;

    /// <summary>Linear attenuation of the loose powder, cm⁻¹.</summary>
    public double PowderLinearAttenuation { get; init; } = double.NaN;

    /// <summary>Powder attenuation length, mm.</summary>
    public double PowderAttenuationLengthMm { get; init; } = double.NaN;

    /// <summary>Penetration depths of the beam.</summary>
    public IReadOnlyList<CellPenetrationDepth> Depths { get; init; } = Array.Empty<CellPenetrationDepth>();
}
