using Pelrenia.Crystallography;
using Pelrenia.Math.Nodes;

namespace Pelrenia.Interpreter;

/// <summary>One measured (or simulated) pattern of the inscription and the objects computed against it.</summary>
internal sealed class ExperimentalModel
{
    public string Label = string.Empty;
    public int Line;
    public List<string> Files = [];
    /// <summary>Wavelength (Å) and relative intensity of each line of the source.</summary>
    public List<(Node Lambda, Node Ratio)> Radiations = [];
    public Node? MonochromatorTwoTheta;
    /// <summary>cos 2θ of the monochromator (the Monochromator object), instead of its angle.</summary>
    public Node? MonochromatorCosine;
    /// <summary>The polarized fraction of the beam (Polarization; 0 for a tube).</summary>
    public Node? Polarization;
    /// <summary>A variable divergence slit (constant irradiated length): intensities go as sin θ.</summary>
    public bool VariableSlit;
    /// <summary>Measured backgrounds (BackgroundFile), sorted by 2θ, added as they are.</summary>
    public List<(double[] X, double[] Y)> BackgroundFiles = [];
    public List<(string File, int Line)> BackgroundFileNames = [];
    public Node[]? Profile;
    /// <summary>The fundamental-parameters objects (see <see cref="FpaProfile"/>) by class, and the emission widths of the Radiation lines.</summary>
    public Dictionary<string, Node[]> Fpa = new(StringComparer.OrdinalIgnoreCase);
    public List<(Node Lambda, Node Width, Node? Eta)> Emission = [];
    /// <summary>The absorption of the sample: Capillary (see <see cref="PatternCalculator.Absorption"/>) and a fixed IncidentAngle.</summary>
    public Node[]? Capillary;
    public Node? IncidentAngle;
    public Node[] Chebyshev = [];
    /// <summary>A power series in 2θ (about the middle of the range when CenteredInMiddle is true).</summary>
    public Node[] Polynomial = [];
    public bool PolynomialCentered;
    /// <summary>Σ c_k cos(k·x) on 2θ as written.</summary>
    public Node[] CosineFourier = [];
    /// <summary>A curve sqrt(U tan²θ + V tanθ + W + P/cos²θ) over 2θ, as a Data paragraph fits FWHMs with.</summary>
    public Node[]? Caglioti;
    public Node? Zero;
    /// <summary>The sample displacement in fractions of the goniometer radius.</summary>
    public Node? Displacement;

    /// <summary>The shift of a peak at <paramref name="twoTheta"/> (degrees): the zero plus the displacement's -2 s cos θ.</summary>
    public double Shift(double twoTheta) =>
        (Zero?.GetValue() ?? 0) - 2 * (Displacement?.GetValue() ?? 0) * System.Math.Cos(twoTheta * System.Math.PI / 360) * 180 / System.Math.PI;
    /// <summary>The measurement temperature (K) the Temperature object declares.</summary>
    public Node? Temperature;
    public Node[]? Interval;
    /// <summary>The file an Interval writes the calculated pattern to (its fourth parameter), or null.</summary>
    public string? IntervalFile;
    public List<PhaseModel> Phases = [];
    /// <summary>The points, one segment per data file (or one for an Interval).</summary>
    public double[][] X = [], Y = [], Sigma = [];
    public bool HasData;
}

internal sealed class PhaseModel
{
    public string Label = string.Empty;
    public int Line;
    public Node? Scale;
    public CellModel? Cell;
    public Node[]? Profile;
    /// <summary>The phase's own source lines; empty: the experimental's.</summary>
    public List<(Node Lambda, Node Ratio)> Radiations = [];
    public Dictionary<string, Node[]> Fpa = new(StringComparer.OrdinalIgnoreCase);
    public List<(Node Lambda, Node Width, Node? Eta)> Emission = [];
    public Node[]? Capillary;
    public List<(Node TwoTheta, Node Intensity, Node[]? Profile)> Peaks = [];
    /// <summary>MarchDollase [u v w] r f: the direction of the preferred orientation, its ratio and the oriented fraction.</summary>
    public (double[] Axis, Node Tau, Node Fraction)? MarchDollase;
    /// <summary>VoigtianSize D eta, VoigtianStrain e eta and Fault alpha beta (see <see cref="Microstructure"/>).</summary>
    public Node[]? Size, Strain, Fault;
    /// <summary>The coefficients of POSphericalHarmonic and the harmonics they weigh (see <see cref="PreferredOrientation"/>).</summary>
    public Node[]? Harmonics;
    public List<int> HarmonicIndices = [];
    /// <summary>The averaged harmonics of each reflection, for the lattice they were taken at.</summary>
    public Dictionary<(int, int, int), double[]> HarmonicValues = [];
    public double[] HarmonicLattice = [];
    /// <summary>The reflections of the last calculation, one list per wavelength (the first is the main line's).</summary>
    public List<ReflectionState> Reflections = [];
}

internal sealed class CellModel
{
    public int Line;
    public SpaceGroupInfo SpaceGroup;
    public SpaceGroupOperations Operations = null!;
    public Symbols.Lattice Lattice;
    public Node[] Parameters = [];
    public Node? Z;
    public List<AtomModel> Atoms = [];
    public List<RigidBodyModel> RigidBodies = [];
    /// <summary>The ReflectionHKL lines: h k l and the intensity the text gives; when there are any, the cell places these reflections only.</summary>
    public List<(int H, int K, int L, Node Intensity)> GivenReflections = [];
    /// <summary>h k l of the unique reflections and their multiplicity, from the space group (made once per read).</summary>
    public List<(int H, int K, int L, int Multiplicity)> Hkl = [];
    public double HklDMin = double.NaN;

    /// <summary>a, b, c, α, β, γ from the free parameters the lattice system takes.</summary>
    public double[] GetLattice()
    {
        double[] p = Parameters.Select(n => n.GetValue()).ToArray();
        return Lattice switch
        {
            Symbols.Lattice.Cubic => [p[0], p[0], p[0], 90, 90, 90],
            Symbols.Lattice.Tetragonal => [p[0], p[0], p[1], 90, 90, 90],
            Symbols.Lattice.Hexagonal => [p[0], p[0], p[1], 90, 90, 120],
            Symbols.Lattice.Rhombohedral => [p[0], p[0], p[0], p[1], p[1], p[1]],
            Symbols.Lattice.Orthorhombic => [p[0], p[1], p[2], 90, 90, 90],
            Symbols.Lattice.Monoclinic => SGMethods.AxisChoice(SpaceGroup) switch
            {
                1 => [p[0], p[1], p[2], 90, 90, p[3]],
                2 => [p[0], p[1], p[2], p[3], 90, 90],
                _ => [p[0], p[1], p[2], 90, p[3], 90],
            },
            _ => [p[0], p[1], p[2], p[3], p[4], p[5]],
        };
    }

    /// <summary>The number of free lattice parameters the Cell line takes for a lattice system.</summary>
    public static int ParameterCount(Symbols.Lattice lattice) => lattice switch
    {
        Symbols.Lattice.Cubic => 1,
        Symbols.Lattice.Tetragonal or Symbols.Lattice.Hexagonal or Symbols.Lattice.Rhombohedral => 2,
        Symbols.Lattice.Orthorhombic => 3,
        Symbols.Lattice.Monoclinic => 4,
        _ => 6,
    };
}

internal sealed class AtomModel
{
    public string Element = string.Empty;
    /// <summary>The type as written, with its charge ("Mg2+").</summary>
    public string Type = string.Empty;
    /// <summary>The oxidation state of the atom's Nox line; NaN without one.</summary>
    public double Nox = double.NaN;
    public string Label = string.Empty;
    /// <summary>Whether the text gives the label; without one the label is the type (or "Site") and names no atom.</summary>
    public bool Labeled;
    public int Line;
    public Node X = null!, Y = null!, Z = null!, Occupancy = null!;
    public Node? Uiso;
    /// <summary>U11 U22 U33 U12 U13 U23 (Å²); null for an isotropic atom.</summary>
    public Node[]? Uanis;
    public int UanisLine;
    /// <summary>The line that writes the atom's x y z (a Site's own line for its elements).</summary>
    public int PositionLine;
    /// <summary>Where a rigid body places the atom (fractional), from its current pose; null: x y z as written.</summary>
    public Func<double[]>? Placement;

    public double[] Position() => Placement?.Invoke() ?? [X.GetValue(), Y.GetValue(), Z.GetValue()];
}

/// <summary>
/// A RigidBody of a Cell: its atoms are written in their reference shape (the origin without the shift, the members
/// in the ReferenceCell's axes or the Cell's), and placed by the pose: origin + M⁻¹·(Shift + Rotation·Distortion·v),
/// v the Cartesian reference vector of a member from the origin and M the Cartesian basis of the current cell.
/// </summary>
internal sealed class RigidBodyModel
{
    public string Name = string.Empty;
    public int Line;
    public CellModel Cell = null!;
    public string Origin = string.Empty;
    public Node[] Rotation = [], Shift = [];
    public Node[]? Distortion;
    public Node[]? ReferenceCell;
    public List<string> Members = [];
    /// <summary>The symmetry code (n_klm) of a member's image, by its label; the nearest image when it has none.</summary>
    public Dictionary<string, string> Images = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>The origin's written position and the members as read: atoms, the operation and translation of their image, the reference vector.</summary>
    public double[] OriginWritten = [];
    public List<AtomModel> OriginAtoms = [];
    public List<(string Label, List<AtomModel> Atoms, SymmetryOperation? Operation, int[] Translation, double[] Vector)> Placements = [];
}

/// <summary>A reflection as the last calculation placed it.</summary>
internal sealed record ReflectionState(int H, int K, int L, int Multiplicity, double D, double TwoTheta, double F2, double Intensity, double Lambda);

/// <summary>A distance or angle of a cell (DistanceFromCell, AngleFromCell) at the current values; NaN until its atoms are found.</summary>
internal sealed class CellMeasure : Node
{
    public Func<double> Of = () => double.NaN;
    public override double GetValue() => Of();
}

/// <summary>A restraint of the Calculation paragraph: ((expression - target) / sigma)².</summary>
internal sealed record RestraintModel(Node Expression, Node Target, Node Sigma, string Label, int Line, string Form);

/// <summary>A parameter with a physical range: where it stands (line 1-based, its order among the line's parameters).</summary>
internal sealed record RangeCheck(Node Node, string ObjectClass, int Line, int Index, double Min, double Max, string What);

/// <summary>A marked number of the text that the refinement may change: where it stands, to write it back, and the esd written with it (NaN for none).</summary>
internal sealed record NumberSlot(Variable Variable, int Line, int Column, int Length, char Marker, double Esd);
