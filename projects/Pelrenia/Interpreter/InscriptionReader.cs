using System.Globalization;
using System.Text.RegularExpressions;
using Pelrenia.Crystallography;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects;
using Pelrenia.Objects.Atoms;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Pelrenia.Interpreter;

/// <summary>
/// Reads a Pelrenia text into the interpreter's model. Objects stand one a line, the class word first;
/// the lines indented under an object are its children:
/// <code>
/// a = @5.43                              // a variable (@ or ! refined, # or plain fixed)
/// Experimental "data.xy" ["more.xy"]     // or Data "file": the pattern(s), one segment a file; Simulation: none
///     Radiation lambda ratio             // one line per wavelength (Lambda lambda: ratio 1)
///     MonochromatorTwoTheta deg          // Lorentz-polarisation (or Monochromator cos2θ)
///     Polarization fraction              // the polarized fraction of the beam (0: tube)
///     VariableSlit true                  // constant irradiated length: intensities × sin θ
///     BackgroundFile "bg.xy"             // a measured background
///     psVoigt U V W P eta0 eta1 eta2     // FWHM² = U tan²θ + V tanθ + W + P/cos²θ, η = eta0 + eta1·2θ + eta2·(2θ)²
///     psVoigt U V W P X Y                // Thompson-Cox-Hastings: Lorentzian FWHM = X tanθ + Y/cosθ
///     Chebyshev c0 c1 ...                // background
///     Polynomial c0 c1 ...               // background as a power series (child CenteredInMiddle true: of 2θ mapped onto [-1, 1])
///     CosineFourier c0 c1 ...            // background Σ c_k cos(k·2θ)
///     CagliotiFWHM U V W [P]             // the curve sqrt(U tan²θ + V tanθ + W + P/cos²θ), to fit FWHM data
///     Zero z                             // 2θ zero shift
///     Displacement s                     // sample displacement in fractions of the goniometer radius: 2θ shifts by -2 s cos θ
///     Temperature kelvin                 // the measurement temperature
///     Interval from to step ["out.xy"]   // the grid when there is no data file (the pattern written to out.xy)
///     EquatorialDivergence ... (the fundamental-parameters objects, here or under a Phase: see FpaProfile)
///     Phase "label"
///         Scale s
///         Radiation lambda ratio         // the phase's own source
///         psVoigt ...                    // the phase's own profile
///         ReflectionXI twoTheta area     // a single peak (child psVoigt fwhm eta)
///         MarchDollase [u v w] r [f]     // preferred orientation (see PreferredOrientation)
///         POSphericalHarmonic c1 ... cn  // preferred orientation by symmetrized spherical harmonics
///         VoigtianSize D eta             // crystallite size D (Å): FWHM λ/(D cos θ), eta its Lorentzian part (see Microstructure)
///         VoigtianStrain e eta           // microstrain e: FWHM 4 e tan θ, eta its Lorentzian part
///         Fault alpha beta               // fcc stacking faults: intrinsic (alpha) and twin (beta) probabilities
///         Cell "space group" a [b c angles as the lattice system takes them]
///             Z n
///             ReflectionHKL [h k l] intensity       // a reflection of the cell with its intensity (no atoms needed)
///             Element ["label"] x y z occupancy [Uiso]
///                 Uanis U11 U22 U33 U12 U13 U23
///             Site ["label"] x y z occupancy [Uiso]   // one position shared by the elements under it
///                 Element fraction                     // e.g. Fe (fFe = 0.6), then Mg (1 - fFe)
///             RigidBody "name"                         // labelled atoms of the Cell placed by a pose (see RigidBodyModel)
///                 Origin "label" | Rotation rx ry rz | Shift sx sy sz | Distortion s or e1..e6 | ReferenceCell a b c α β γ
///                 Members "label" ... | MemberImage "label" "n_klm"
///             d = DistanceFromCell("label" "label" ["n_klm"])           // a variable: the distance (Å) to the image the code names
///             t = AngleFromCell("label" "label" "label" ["n_klm" "n_klm"]) // the angle (°) at the middle atom
/// Calculation
///     Cycles n | Tolerance t | Restraint expression target sigma [label] | HighCorrelationLimit ρ | HighCorrelation true | (other settings)
/// </code>
/// Parameters are numbers, variable names or expressions; an esd written in braces after a number is skipped;
/// <c>(name = value)</c> declares a variable where it stands.
/// </summary>
internal sealed class InscriptionReader
{
    /// <summary>Objects of the language this engine reads but does not compute; each one found gives an alert.</summary>
    private static readonly HashSet<string> NotComputed = new(StringComparer.OrdinalIgnoreCase)
    {
        "Circle", "Split", "Filter", "SourceLength", "CenteredInMiddle", "StructureFactorThreshold",
        "SpecimenThickness", "LPSDContinuousScan", "LPSDDefocusing",
    };

    private static readonly Regex Marked = new(@"^([@!#])?([-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?)(\{[^}]*\})?$", RegexOptions.Compiled);

    private readonly Pools pools = new();
    private readonly Dictionary<string, Variable> implicitVariables = new(StringComparer.Ordinal);
    private static readonly Regex FromCell = new(@"^(DistanceFromCell|AngleFromCell)\s*\(((?:\s*""[^""]*"")*)\s*\)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>The DistanceFromCell and AngleFromCell declarations whose Cell is not read yet.</summary>
    private readonly List<(int Line, string Identifier, bool Angle, string[] Arguments, CellMeasure Node)> measures = [];
    private static readonly Regex Implicit = new(@"^\(\s*([A-Za-z_]\w*)\s*=\s*(.+?)\s*\)$", RegexOptions.Compiled);
    private readonly string[] lines;
    private readonly int[] cursor;
    private int anonymousKey = 100000;

    public List<Error> Errors { get; } = [];
    public List<Error> Alerts { get; } = [];
    public List<ExperimentalModel> Experimentals { get; } = [];
    public List<RestraintModel> Restraints { get; } = [];
    public List<NumberSlot> Slots { get; } = [];
    public List<RangeCheck> Checks { get; } = [];
    /// <summary>The offset in the text where each line starts.</summary>
    public int[] LineStarts { get; }
    public List<(Variable Variable, double? Min, double? Max)> Limits { get; } = [];
    /// <summary>The variables the results list: the named ones (on their own line or in place) and the refined numbers of the parameters.</summary>
    public List<(Variable Variable, string Name, int Line, string? Equation, bool Implicit)> Declared { get; } = [];
    public int Cycles { get; private set; } = 15;
    public double Tolerance { get; private set; } = 1e-9;
    public double RestraintWeight { get; private set; } = 1;
    public bool HighCorrelation { get; private set; }
    public double HighCorrelationLimit { get; private set; } = 1;
    public Pools Pools => pools;

    public InscriptionReader(string text)
    {
        lines = text.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);
        cursor = new int[lines.Length + 1];
        LineStarts = new int[lines.Length];
        for (int i = 0, offset = 0; i < lines.Length; i++)
        {
            LineStarts[i] = offset;
            offset += lines[i].Length;
            if (offset < text.Length) offset += text[offset] == '\r' && offset + 1 < text.Length && text[offset + 1] == '\n' ? 2 : 1;
        }
    }

    public void Read(string text)
    {
        var services = new PelreniaTextServices();
        int key = 1;
        foreach (VariableFields declared in services.ReadVariableExplicit(text))
        {
            Variable variable;
            if (declared.Value is not null)
            {
                int equals = declared.Line >= 1 && declared.Line <= lines.Length ? lines[declared.Line - 1].IndexOf('=') + 1 : 0;
                variable = NumberVariable(declared.Identifier, declared.Value, declared.Line, equals, out _);
                if (variable is null) continue;
            }
            else if (FromCell.Match(declared.Equation ?? string.Empty) is { Success: true } measure)
            {
                measures.Add((declared.Line, declared.Identifier, measure.Groups[1].Value.StartsWith("Angle", StringComparison.OrdinalIgnoreCase),
                    [.. Regex.Matches(measure.Groups[2].Value, "\"([^\"]*)\"").Select(m => m.Groups[1].Value)], new CellMeasure()));
                variable = new Variable(declared.Identifier, measures[^1].Node);
            }
            else
            {
                Node? expression = Expression(declared.Equation ?? string.Empty, declared.Line, 0, declared.Identifier);
                if (expression is null) continue;
                variable = new Variable(declared.Identifier, expression);
            }
            variable.SetIndexPool(key++);
            if (!pools.VariablesTryAdd(variable)) continue;
            Declared.Add((variable, declared.Identifier, declared.Line, declared.Equation, false));
            if (declared.RestType is { } types)
            {
                double? min = null, max = null;
                for (int i = 0; i < types.Count; i++)
                    if (double.TryParse(declared.RestValue[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double limit))
                    {
                        if (types[i].Equals("min", StringComparison.OrdinalIgnoreCase)) min = limit;
                        else if (types[i].Equals("max", StringComparison.OrdinalIgnoreCase)) max = limit;
                    }
                Limits.Add((variable, min, max));
            }
        }

        ReadImplicitVariables(ref key);
        foreach (ObjectFields o in services.GetObjects(ref text, pools).Where(o => o.ObjectClass is not null))
        {
            switch (o.ObjectClass.ToLowerInvariant())
            {
                case "experimental":
                case "data":
                case "simulation":
                    ReadExperimental(o);
                    break;
                case "calculation":
                    ReadCalculation(o);
                    break;
                default:
                    Unknown(o, "the root of the text");
                    break;
            }
        }
        if (Errors.Count == 0 && Experimentals.Count == 0)
            AddError(1008, 0, string.Empty, "The text has no Experimental paragraph.");
        if (Errors.Count == 0)
            foreach (var measure in measures)
                AddError(1011, measure.Line, measure.Identifier, "DistanceFromCell and AngleFromCell stand in a Cell paragraph, under the Cell line.");
        // The definitions again, now that the cells' distances and angles are found.
        pools.CalculeAllVariables();
    }

    /// <summary>
    /// The variables a parameter declares where it stands, <c>(name = value)</c>, in text order, so a later
    /// parameter may name them (<c>Fe (fFe = 0.6)</c> then <c>Mg (1 - fFe)</c>).
    /// </summary>
    private void ReadImplicitVariables(ref int key)
    {
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            int comment = line.IndexOf("//", StringComparison.Ordinal);
            string content = comment < 0 ? line : line[..comment];
            foreach (Match m in Regex.Matches(content, @"\(\s*([A-Za-z_]\w*)\s*=\s*([^()]+?)\s*\)"))
            {
                string identifier = m.Groups[1].Value, value = m.Groups[2].Value;
                if (implicitVariables.ContainsKey(identifier)) continue;
                Variable? variable;
                if (Marked.IsMatch(value))
                    variable = NumberVariable(identifier, value, i + 1, m.Groups[2].Index, out _);
                else
                    variable = Expression(value, i + 1, 0, identifier) is { } expression ? new Variable(identifier, expression) : null;
                if (variable is null) continue;
                variable.SetIndexPool(key++);
                if (!pools.VariablesTryAdd(variable)) continue;
                implicitVariables[identifier] = variable;
                Declared.Add((variable, identifier, i + 1, Marked.IsMatch(value) ? null : value, true));
            }
        }
    }

    private void ReadExperimental(ObjectFields o)
    {
        var e = new ExperimentalModel { Line = o.Line };
        foreach (var p in o.Parameters)
            if (p.Type == NodeType.Text) e.Files.Add(p.Value.Trim('"'));
        e.Label = e.Files.FirstOrDefault() ?? o.ObjectClass;
        foreach (ObjectFields c in Classed(o))
        {
            switch (c.ObjectClass.ToLowerInvariant())
            {
                case "radiation":
                    Radiation(c, e.Radiations, e.Emission);
                    break;
                case "lambda":
                    if (Count(c, 1, 1)) e.Radiations.Add((Param(c, 0)!, new Node(1)));
                    break;
                case "monochromatortwotheta":
                    if (Count(c, 1, 1)) e.MonochromatorTwoTheta = Param(c, 0);
                    break;
                case "monochromator":
                    if (Count(c, 1, 1)) e.MonochromatorCosine = Param(c, 0);
                    break;
                case "polarization":
                    if (Count(c, 1, 1)) e.Polarization = Checked(Param(c, 0), c, 0, 0, 1, "polarized fraction");
                    break;
                case "variableslit":
                    if (Count(c, 1, 1)) e.VariableSlit = c.Parameters[0].Value.Equals("true", StringComparison.OrdinalIgnoreCase);
                    break;
                case "backgroundfile":
                    if (Count(c, 1, 1)) e.BackgroundFileNames.Add((c.Parameters[0].Value.Trim('"'), c.Line));
                    break;
                case "psvoigt":
                    e.Profile = Profile(c);
                    break;
                case "chebyshev":
                    if (Count(c, 1, 40)) e.Chebyshev = Params(c);
                    break;
                case "polynomial":
                    if (!Count(c, 1, 40)) break;
                    e.Polynomial = Params(c);
                    foreach (ObjectFields k in Classed(c))
                        if (k.ObjectClass.Equals("CenteredInMiddle", StringComparison.OrdinalIgnoreCase) && Count(k, 1, 1))
                            e.PolynomialCentered = k.Parameters[0].Value.Equals("true", StringComparison.OrdinalIgnoreCase);
                        else Unknown(k, c.ObjectClass);
                    break;
                case "cosinefourier":
                    if (Count(c, 1, 40)) e.CosineFourier = Params(c);
                    break;
                case "cagliotifwhm":
                    if (Count(c, 3, 4)) e.Caglioti = Params(c);
                    break;
                case "temperature":
                    if (Count(c, 1, 1)) e.Temperature = Param(c, 0);
                    break;
                case "zero":
                    if (Count(c, 1, 1)) e.Zero = Param(c, 0);
                    break;
                case "displacement":
                    if (Count(c, 1, 1)) e.Displacement = Param(c, 0);
                    break;
                case "interval":
                    if (!Count(c, 3, 4)) break;
                    e.Interval = Enumerable.Range(0, 3).Select(i => Param(c, i) ?? new Node(double.NaN)).ToArray();
                    if (c.Parameters.Count == 4) e.IntervalFile = c.Parameters[3].Value.Trim('"');
                    break;
                case "phase":
                    e.Phases.Add(ReadPhase(c));
                    break;
                case var fpa when FpaProfile.Objects.Contains(fpa):
                    e.Fpa[c.ObjectClass] = Params(c);
                    break;
                case "capillary":
                    e.Capillary = Capillary(c);
                    break;
                case "incidentangle":
                    if (Count(c, 1, 1)) e.IncidentAngle = Checked(Param(c, 0), c, 0, 0, 90, "incident angle");
                    break;
                default:
                    Unknown(c, o.ObjectClass);
                    break;
            }
        }
        if (e.Profile is null && e.Fpa.Count == 0 && e.Phases.Any(p => p.Profile is null && p.Fpa.Count == 0 && (p.Cell is not null || p.Peaks.Any(k => k.Profile is null))))
            Alerts.Add(new Error { Code = 2002, Line = o.Line, ObjectClass = o.ObjectClass, MessageError = "No psVoigt is written: the peaks take psVoigt " + string.Join(" ", PatternCalculator.DefaultProfile.Select(v => v.ToString(CultureInfo.InvariantCulture))) + "." });
        if (e.Radiations.Count == 0 && e.Phases.Any(p => p.Cell is not null && p.Radiations.Count == 0))
            AddError(1010, o.Line, o.ObjectClass, "The paragraph has no Radiation: a Cell needs the wavelength.");
        Experimentals.Add(e);
    }

    private PhaseModel ReadPhase(ObjectFields o)
    {
        var phase = new PhaseModel { Line = o.Line, Label = o.Parameters.Count > 0 ? o.Parameters[0].Value.Trim('"') : "Phase" };
        int harmonicsLine = 0, faultLine = 0;
        foreach (ObjectFields c in Classed(o))
        {
            switch (c.ObjectClass.ToLowerInvariant())
            {
                case "scale":
                    if (Count(c, 1, 1)) phase.Scale = Checked(Param(c, 0), c, 0, 0, double.PositiveInfinity, "scale");
                    break;
                case "psvoigt":
                    phase.Profile = Profile(c);
                    break;
                case "radiation":
                    Radiation(c, phase.Radiations, phase.Emission);
                    break;
                case "reflectionxi":
                    if (Count(c, 2, 2))
                    {
                        ObjectFields? own = Classed(c).FirstOrDefault(k => k.ObjectClass.Equals("psVoigt", StringComparison.OrdinalIgnoreCase));
                        foreach (ObjectFields k in Classed(c).Where(k => k != own)) Unknown(k, c.ObjectClass);
                        phase.Peaks.Add((Param(c, 0)!, Param(c, 1)!, own is null ? null : Profile(own)));
                    }
                    break;
                case "cell":
                    phase.Cell = ReadCell(c);
                    break;
                case "marchdollase":
                    if (!Count(c, 2, 3)) break;
                    double[] axis = [.. c.Parameters[0].Value.Trim('[', ']').Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double u) ? u : double.NaN)];
                    if (axis.Length != 3 || axis.Any(double.IsNaN) || axis.All(u => u == 0))
                        AddError(1003, c.Line, c.ObjectClass, "MarchDollase takes its direction as [u v w], then the ratio and the oriented fraction.");
                    else if (Checked(Param(c, 1), c, 1, 1e-6, double.PositiveInfinity, "March ratio") is { } tau)
                        phase.MarchDollase = (axis, tau, c.Parameters.Count > 2 ? Checked(Param(c, 2), c, 2, 0, 1, "oriented fraction") ?? new Node(1) : new Node(1));
                    break;
                case "posphericalharmonic":
                    if (Count(c, 1, 200)) (phase.Harmonics, harmonicsLine) = (Params(c), c.Line);
                    break;
                case "voigtiansize":
                    if (Count(c, 2, 2) && Checked(Param(c, 0), c, 0, 1e-6, double.PositiveInfinity, "crystallite size") is { } size && Checked(Param(c, 1), c, 1, 0, 1, "Lorentzian fraction") is { } sizeEta)
                        phase.Size = [size, sizeEta];
                    break;
                case "voigtianstrain":
                    if (Count(c, 2, 2) && Checked(Param(c, 0), c, 0, 0, double.PositiveInfinity, "microstrain") is { } strain && Checked(Param(c, 1), c, 1, 0, 1, "Lorentzian fraction") is { } strainEta)
                        phase.Strain = [strain, strainEta];
                    break;
                case "fault":
                    if (Count(c, 2, 2) && Checked(Param(c, 0), c, 0, 0, 1, "stacking fault probability") is { } alpha && Checked(Param(c, 1), c, 1, 0, 1, "twin probability") is { } beta)
                        (phase.Fault, faultLine) = ([alpha, beta], c.Line);
                    break;
                case var fpa when FpaProfile.Objects.Contains(fpa):
                    phase.Fpa[c.ObjectClass] = Params(c);
                    break;
                case "capillary":
                    phase.Capillary = Capillary(c);
                    break;
                default:
                    Unknown(c, o.ObjectClass);
                    break;
            }
        }
        if (phase.Fault is not null && !Microstructure.IsFcc(phase.Cell))
            AddError(1003, faultLine, "Fault", "Stacking faults (alpha, beta) apply to fcc lattices only.");
        if (phase.Harmonics is { } harmonics && phase.Cell is { } cell)
        {
            var (indices, counts) = PreferredOrientation.Terms(cell);
            if (counts.Contains(harmonics.Length)) phase.HarmonicIndices = indices;
            else
            {
                int next = counts.FirstOrDefault(n => n >= harmonics.Length, counts.Count > 0 ? counts[^1] : 0);
                AddError(1132, harmonicsLine, "POSphericalHarmonic", $"POSphericalHarmonic takes a whole number of orders for this Laue group ({string.Join(", ", counts)} coefficients); the line has {harmonics.Length}.", next);
            }
        }
        phase.Scale ??= new Node(1);
        return phase;
    }

    private CellModel? ReadCell(ObjectFields o)
    {
        if (o.Parameters.Count == 0 || o.Parameters[0].Type != NodeType.Text)
        {
            AddError(1004, o.Line, o.ObjectClass, "The Cell needs its space group in quotes, then the lattice parameters.");
            return null;
        }
        string symbol = o.Parameters[0].Value.Trim('"');
        SpaceGroupInfo sg = SGMethods.GetSpaceGroup(symbol);
        if (sg.ITCNumber == 0)
        {
            AddError(1004, o.Line, o.ObjectClass, $"Unknown space group \"{symbol}\".");
            return null;
        }
        var cell = new CellModel { Line = o.Line, SpaceGroup = sg, Lattice = sg.Lattice, Operations = SpaceGroupOperations.FromSpaceGroup(sg) };
        int count = CellModel.ParameterCount(sg.Lattice);
        if (o.Parameters.Count - 1 != count)
        {
            AddError(1002, o.Line, o.ObjectClass, $"A {sg.Lattice} cell takes {count} lattice parameter(s); the line has {o.Parameters.Count - 1}.", count);
            return null;
        }
        cell.Parameters = Enumerable.Range(1, count).Select(i => Checked(Param(o, i), o, i, 1e-6,
            i <= System.Math.Min(count, 3) && !(sg.Lattice == Symbols.Lattice.Rhombohedral && i == 2) && !(sg.Lattice == Symbols.Lattice.Monoclinic && i == 4) ? double.PositiveInfinity : 180,
            "lattice parameter")!).ToArray();
        var labelled = new Dictionary<string, List<AtomModel>>(StringComparer.OrdinalIgnoreCase);
        foreach (ObjectFields c in Classed(o))
        {
            if (c.ObjectClass.Equals("Z", StringComparison.OrdinalIgnoreCase))
            {
                if (Count(c, 1, 1)) cell.Z = Param(c, 0);
                continue;
            }
            if (c.ObjectClass.Equals("Site", StringComparison.OrdinalIgnoreCase))
            {
                int before = cell.Atoms.Count;
                if (ReadSite(c, cell) is { } siteLabel) labelled.TryAdd(siteLabel, cell.Atoms.GetRange(before, cell.Atoms.Count - before));
                continue;
            }
            if (c.ObjectClass.Equals("RigidBody", StringComparison.OrdinalIgnoreCase))
            {
                cell.RigidBodies.Add(ReadRigidBody(c));
                continue;
            }
            if (c.ObjectClass.Equals("ReflectionHKL", StringComparison.OrdinalIgnoreCase))
            {
                if (!Count(c, 2, 2)) continue;
                int[] hkl = [.. c.Parameters[0].Value.Trim('[', ']').Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : int.MinValue)];
                if (hkl.Length != 3 || hkl.Contains(int.MinValue) || hkl.All(i => i == 0))
                    AddError(1003, c.Line, c.ObjectClass, "ReflectionHKL takes its indices as [h k l], then the intensity.");
                else if (Checked(Param(c, 1), c, 1, 0, double.PositiveInfinity, "intensity") is { } intensity)
                    cell.GivenReflections.Add((hkl[0], hkl[1], hkl[2], intensity));
                continue;
            }
            string element = Element(c);
            if (element.Length == 0) continue;
            if (Position(c) is not { } position) continue;
            var atom = new AtomModel
            {
                Element = element, Type = c.ObjectClass, Line = c.Line, Label = position.Label ?? c.ObjectClass, Labeled = position.Label is not null,
                X = position.X, Y = position.Y, Z = position.Z, Occupancy = position.Occupancy, Uiso = position.Uiso, PositionLine = c.Line,
            };
            if (position.Label is { } label) labelled.TryAdd(label, [atom]);
            foreach (ObjectFields k in Classed(c))
                if (k.ObjectClass.Equals("Uanis", StringComparison.OrdinalIgnoreCase)) (atom.Uanis, atom.UanisLine) = (Uanis(k), k.Line);
                else if (k.ObjectClass.Equals("Nox", StringComparison.OrdinalIgnoreCase)) { if (Count(k, 1, 1) && Param(k, 0) is { } nox) atom.Nox = nox.GetValue(); }
                else Unknown(k, c.ObjectClass);
            cell.Atoms.Add(atom);
        }
        foreach (RigidBodyModel body in cell.RigidBodies)
            if (RigidBodies.Resolve(cell, body, labelled) is { } problem)
                AddError(1011, body.Line, "RigidBody", problem);
        Measure(o.Line, cell, labelled);
        return cell;
    }

    /// <summary>
    /// The DistanceFromCell and AngleFromCell declarations of the Cell's paragraph (the lines under the Cell line, indented deeper):
    /// the atoms by their labels, each neighbour's image by its symmetry code n_klm as the bonds table writes it (operation n of the
    /// cell's operations on the declared coordinates, then the translation k-5 l-5 m-5; 1_555 when none is written).
    /// </summary>
    private void Measure(int cellLine, CellModel cell, Dictionary<string, List<AtomModel>> labelled)
    {
        static int Indent(string line) => line.Length - line.TrimStart().Length;
        int end = cellLine;
        while (end < lines.Length && (lines[end].Trim().Length == 0 || lines[end].TrimStart().StartsWith("//", StringComparison.Ordinal)
            || Indent(lines[end]) > Indent(lines[cellLine - 1]))) end++;
        foreach (var measure in measures.Where(m => m.Line > cellLine && m.Line <= end).ToList())
        {
            measures.Remove(measure);
            int atoms = measure.Angle ? 3 : 2;
            string[] a = measure.Arguments;
            if (a.Length != atoms && a.Length != 2 * atoms - 1)
            {
                AddError(1002, measure.Line, measure.Identifier, measure.Angle ? "AngleFromCell takes \"label\" \"label\" \"label\" [\"n_klm\" \"n_klm\"]."
                    : "DistanceFromCell takes \"label\" \"label\" [\"n_klm\"].");
                continue;
            }
            if (a.Take(atoms).FirstOrDefault(label => !labelled.ContainsKey(label)) is { } missing)
            {
                AddError(1011, measure.Line, measure.Identifier, $"The Cell has no atom labelled \"{missing}\".");
                continue;
            }
            // The central atom of an angle is the middle one; each other atom stands at the image of its code.
            int central = measure.Angle ? 1 : 0;
            AtomModel from = labelled[a[central]][0];
            var images = new List<Func<double[]>>();
            foreach (int k in Enumerable.Range(0, atoms).Where(k => k != central))
            {
                string code = a.Length > atoms ? a[atoms + images.Count] : "1_555";
                SymmetryOperation op = null!;
                int[] t = [0, 0, 0];
                if (!Pelrenia.Objects.Crystallography.RigidBodySymmetry.TryOperation(cell.Operations.Operations, code, ref op, ref t) || op is null)
                {
                    AddError(1011, measure.Line, measure.Identifier, $"The symmetry code \"{code}\" names no operation of the space group.");
                    break;
                }
                AtomModel site = labelled[a[k]][0];
                images.Add(() => Interpreter.BondVector(from, site, op, t));
            }
            if (images.Count != atoms - 1) continue;
            measure.Node.Of = measure.Angle ? () => Interpreter.Angle(cell, images[0](), images[1]()) : () => Interpreter.Length(cell, images[0]());
        }
    }

    /// <summary>RigidBody "name" with Origin "label", Rotation rx ry rz, Shift sx sy sz, [Distortion s | e1..e6], [ReferenceCell a b c α β γ], Members "label" ..., MemberImage "label" "n_klm".</summary>
    private RigidBodyModel ReadRigidBody(ObjectFields o)
    {
        var body = new RigidBodyModel { Line = o.Line, Name = o.Parameters.Count > 0 ? o.Parameters[0].Value.Trim('"') : "RigidBody" };
        foreach (ObjectFields c in Classed(o))
        {
            switch (c.ObjectClass.ToLowerInvariant())
            {
                case "origin":
                    if (Count(c, 1, 1)) body.Origin = c.Parameters[0].Value.Trim('"');
                    break;
                case "rotation":
                    if (Count(c, 3, 3)) body.Rotation = Params(c);
                    break;
                case "shift":
                    if (Count(c, 3, 3)) body.Shift = Params(c);
                    break;
                case "distortion":
                    if (c.Parameters.Count is 1 or 6) body.Distortion = Params(c);
                    else AddError(1002, c.Line, c.ObjectClass, $"Distortion takes a scale or six strains; the line has {c.Parameters.Count}.", 6);
                    break;
                case "referencecell":
                    if (Count(c, 6, 6)) body.ReferenceCell = Params(c);
                    break;
                case "members":
                    body.Members.AddRange(c.Parameters.Select(p => p.Value.Trim('"')));
                    break;
                case "memberimage":
                    if (Count(c, 2, 2)) body.Images[c.Parameters[0].Value.Trim('"')] = c.Parameters[1].Value.Trim('"');
                    break;
                default:
                    Unknown(c, o.ObjectClass);
                    break;
            }
        }
        return body;
    }

    /// <summary>The element of an atom line's class word; empty (with an error) when it names none the engine knows.</summary>
    private string Element(ObjectFields c)
    {
        string element = ElementOf(c.ObjectClass);
        if (element.Length == 0)
            Unknown(c, "Cell");
        else if (!ScatteringFactors.Has(element))
        {
            AddError(1006, c.Line, c.ObjectClass, $"No X-ray scattering factor for the element {element}.");
            return string.Empty;
        }
        return element;
    }

    /// <summary>["label"] x y z occupancy [Uiso] of an atom or Site line.</summary>
    private (string? Label, Node X, Node Y, Node Z, Node Occupancy, Node? Uiso)? Position(ObjectFields c)
    {
        int first = c.Parameters.Count > 0 && c.Parameters[0].Type == NodeType.Text ? 1 : 0;
        int n = c.Parameters.Count - first;
        if (n is < 4 or > 5)
        {
            AddError(1002, c.Line, c.ObjectClass, $"{c.ObjectClass} takes [\"label\"] x y z occupancy [Uiso]; the line has {n} parameter(s).", 5);
            return null;
        }
        Node?[] p = Enumerable.Range(first, n).Select(i => Param(c, i)).ToArray();
        if (p.Any(v => v is null)) return null;
        Checked(p[3], c, first + 3, 0, 1, "occupancy");
        if (n == 5) Checked(p[4], c, first + 4, 0, double.PositiveInfinity, "Uiso");
        return (first == 1 ? c.Parameters[0].Value.Trim('"') : null, p[0]!, p[1]!, p[2]!, p[3]!, n == 5 ? p[4] : null);
    }

    /// <summary>A Site: one position shared by the elements under it, each with its fraction of the Site's occupancy.</summary>
    private string? ReadSite(ObjectFields c, CellModel cell)
    {
        if (Position(c) is not { } site) return null;
        Node[]? uanis = null;
        int uanisLine = 0;
        var members = new List<(string Element, ObjectFields Line, Node Fraction)>();
        foreach (ObjectFields k in Classed(c))
        {
            if (k.ObjectClass.Equals("Uanis", StringComparison.OrdinalIgnoreCase)) { (uanis, uanisLine) = (Uanis(k), k.Line); continue; }
            string element = Element(k);
            if (element.Length == 0 || !Count(k, 1, 1) || Param(k, 0) is not { } fraction) continue;
            members.Add((element, k, fraction));
        }
        if (members.Count == 0)
            AddError(1002, c.Line, c.ObjectClass, "A Site needs its elements on the lines under it.");
        foreach (var (element, line, fraction) in members)
            cell.Atoms.Add(new AtomModel
            {
                Element = element, Type = line.ObjectClass, Line = line.Line, Label = site.Label ?? "Site", Labeled = site.Label is not null,
                X = site.X, Y = site.Y, Z = site.Z, Occupancy = new Node("*", site.Occupancy, fraction), Uiso = site.Uiso, Uanis = uanis, UanisLine = uanisLine,
                PositionLine = c.Line,
            });
        return site.Label;
    }

    private Node[]? Uanis(ObjectFields k) => Count(k, 6, 6) ? Params(k) : null;

    /// <summary>Capillary mur [displ dispv] (the FPA export) or relativeMu capRadius displL displV (the instrument lines of 018).</summary>
    private Node[]? Capillary(ObjectFields c)
    {
        if (c.Parameters.Count is 1 or 3 or 4)
        {
            Node[] values = Params(c);
            if (values[(c.Parameters.Count == 4 ? 2 : 1)..].Any(v => v.GetValue() != 0))
                Alerts.Add(new Error { Code = 2001, Line = c.Line, ObjectClass = c.ObjectClass, MessageError = "The Capillary's displacements are read but not computed by this engine (its absorption is)." });
            return values;
        }
        AddError(1002, c.Line, c.ObjectClass, $"Capillary takes mur [displ dispv] or relativeMu capRadius displL displV; the line has {c.Parameters.Count}.", 4);
        return null;
    }

    /// <summary>Notes the physical range of a parameter, for the parameter problems of a calculation.</summary>
    private Node? Checked(Node? node, ObjectFields o, int index, double min, double max, string what)
    {
        if (node is not null) Checks.Add(new RangeCheck(node, o.ObjectClass, o.Line, index, min, max, what));
        return node;
    }

    private void ReadCalculation(ObjectFields o)
    {
        foreach (ObjectFields c in Classed(o))
        {
            switch (c.ObjectClass.ToLowerInvariant())
            {
                case "cycles":
                    if (Count(c, 1, 1) && Param(c, 0) is { } cycles) Cycles = (int)cycles.GetValue();
                    break;
                case "tolerance":
                    if (Count(c, 1, 1) && Param(c, 0) is { } tolerance) Tolerance = tolerance.GetValue();
                    break;
                case "restraintweight":
                    if (Count(c, 1, 1) && Param(c, 0) is { } weight) RestraintWeight = weight.GetValue();
                    break;
                case "highcorrelation":
                    if (Count(c, 1, 1)) HighCorrelation = c.Parameters[0].Value.Equals("true", StringComparison.OrdinalIgnoreCase);
                    break;
                case "highcorrelationlimit":
                    if (Count(c, 1, 1) && Param(c, 0) is { } limit) HighCorrelationLimit = limit.GetValue();
                    break;
                case "restraint":
                    if (!Count(c, 3, 4)) break;
                    Node? expression = Expression(c.Parameters[0].Value.Trim('"'), c.Line, 0, c.ObjectClass);
                    Node? target = Param(c, 1), sigma = Param(c, 2);
                    if (expression is null || sigma is null || target is null) break;
                    if (!(sigma.GetValue() > 0))
                        AddError(1003, c.Line, c.ObjectClass, "The sigma of a restraint must be more than 0.");
                    else
                        Restraints.Add(new RestraintModel(expression, target, sigma,
                            c.Parameters.Count > 3 ? c.Parameters[3].Value.Trim('"') : "restraint_" + c.Line.ToString(CultureInfo.InvariantCulture), c.Line, Form(c.Parameters[0].Value.Trim('"'))));
                    break;
                default:
                    if (Pelrenia.Basic.ClassList.GetClassInfos(c.ObjectClass).Any(i => i.Parents.Contains("Calculation"))) break;
                    Unknown(c, o.ObjectClass);
                    break;
            }
        }
    }

    /// <summary>A restraint's expression as its results show it, in brackets of their own: a pair that encloses the whole written expression is dropped.</summary>
    private static string Form(string written)
    {
        int depth = 0;
        for (int i = 0; i < written.Length - 1; i++)
            if ((depth += written[i] == '(' ? 1 : written[i] == ')' ? -1 : 0) == 0) return written;
        return written.Length > 1 && written[^1] == ')' ? written[1..^1] : written;
    }

    /// <summary>A source line; LorentzWavelength λ Δλ or PsvoigtWavelength λ Δλ η under it give its emission width.</summary>
    private void Radiation(ObjectFields c, List<(Node Lambda, Node Ratio)> radiations, List<(Node Lambda, Node Width, Node? Eta)> emission)
    {
        if (!Count(c, 1, 2)) return;
        radiations.Add((Param(c, 0)!, c.Parameters.Count > 1 ? Param(c, 1)! : new Node(1)));
        foreach (ObjectFields k in Classed(c))
            if (k.ObjectClass.Equals("LorentzWavelength", StringComparison.OrdinalIgnoreCase))
            {
                if (Count(k, 2, 2)) emission.Add((Param(k, 0)!, Param(k, 1)!, null));
            }
            else if (k.ObjectClass.Equals("PsvoigtWavelength", StringComparison.OrdinalIgnoreCase))
            {
                if (Count(k, 3, 3)) emission.Add((Param(k, 0)!, Param(k, 1)!, Param(k, 2)));
            }
            else Unknown(k, c.ObjectClass);
    }

    private Node[]? Profile(ObjectFields c)
    {
        if (c.Parameters.Count is not (2 or 6 or 7))
        {
            AddError(1002, c.Line, c.ObjectClass, $"psVoigt takes U V W P eta0 eta1 eta2, U V W P X Y, or fwhm eta; the line has {c.Parameters.Count} parameter(s).", 7);
            return null;
        }
        foreach (ObjectFields k in Classed(c))
            if (NotComputed.Contains(k.ObjectClass)) Alert(k); else Unknown(k, c.ObjectClass);
        return Params(c);
    }

    /// <summary>The element of an atom's class word: "Fe", "Fe3+", "O2-" give Fe, Fe, O; empty when it is none.</summary>
    internal static string ElementOf(string word)
    {
        string symbol = new(word.TakeWhile(char.IsLetter).ToArray());
        if (symbol.Length is 0 or > 2 || !char.IsUpper(symbol[0])) return string.Empty;
        string rest = word[symbol.Length..];
        if (rest.Length > 0 && !Regex.IsMatch(rest, @"^\d*[+-]$")) return string.Empty;
        return AtomicWeight.AtomicInfos.Any(a => a.Symbol == symbol) ? symbol : string.Empty;
    }

    private static IEnumerable<ObjectFields> Classed(ObjectFields o) => o.Children.Where(c => c.ObjectClass is not null);

    private void Unknown(ObjectFields o, string where)
    {
        if (NotComputed.Contains(o.ObjectClass)) Alert(o);
        else AddError(1001, o.Line, o.ObjectClass, $"Unknown object {o.ObjectClass} in {where}.");
    }

    private void Alert(ObjectFields o) =>
        Alerts.Add(new Error { Code = 2001, Line = o.Line, ObjectClass = o.ObjectClass, MessageError = $"{o.ObjectClass} is read but not computed by this engine." });

    private bool Count(ObjectFields o, int min, int max)
    {
        if (o.Parameters.Count >= min && o.Parameters.Count <= max) return true;
        AddError(1002, o.Line, o.ObjectClass, min == max
            ? $"{o.ObjectClass} takes {min} parameter(s); the line has {o.Parameters.Count}."
            : $"{o.ObjectClass} takes {min} to {max} parameters; the line has {o.Parameters.Count}.", min);
        return false;
    }

    private void AddError(int code, int line, string objectClass, string message, int? hint = null) =>
        Errors.Add(new Error { Code = code, Line = line, ObjectClass = objectClass, MessageError = message, Hint = hint });

    private Node[] Params(ObjectFields o) => Enumerable.Range(0, o.Parameters.Count).Select(i => Param(o, i) ?? new Node(double.NaN)).ToArray();

    /// <summary>A parameter as a node: a marked number becomes a variable of its own, with its place in the text.</summary>
    private Node? Param(ObjectFields o, int index)
    {
        string token = o.Parameters[index].Value;
        if (Implicit.Match(token) is { Success: true } declared && implicitVariables.TryGetValue(declared.Groups[1].Value, out Variable? named))
            return named;
        if (Marked.IsMatch(token))
        {
            Variable number = NumberVariable(null, token, o.Line, -1, out _);
            if (number is { IsFit: true }) Declared.Add((number, $"{o.ObjectClass} parameter [{index.ToString(CultureInfo.InvariantCulture)}]", o.Line, null, false));
            return number;
        }
        return Expression(token, o.Line, index, o.ObjectClass);
    }

    private Node? Expression(string token, int line, int index, string objectClass)
    {
        try
        {
            return pools.ReadNode(token, line, index);
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException)
        {
            AddError(1003, line, objectClass, ex.Message);
            return null;
        }
    }

    private Variable NumberVariable(string? identifier, string token, int line, int after, out NumberSlot? slot)
    {
        slot = null;
        Match m = Marked.Match(token);
        if (!m.Success)
        {
            AddError(1003, line, identifier ?? string.Empty, $"'{token}' is no number.");
            return null!;
        }
        double value = double.Parse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
        char marker = m.Groups[1].Success ? m.Groups[1].Value[0] : ' ';
        double esd = m.Groups[5].Value.StartsWith("{±", StringComparison.Ordinal)
            && double.TryParse(m.Groups[5].Value[2..].Split('*', '}')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double e) ? e : double.NaN;
        var variable = new Variable(identifier ?? token, value, marker is '@' or '!');
        if (identifier is null)
        {
            variable.SetIndexPool(anonymousKey++);
            pools.VariablesTryAdd(variable);
        }
        if (marker != ' ' && line >= 1 && line <= lines.Length)
        {
            // A parameter is looked for after the one read before it on its line; a declaration at its own place.
            string text = lines[line - 1];
            int column = text.IndexOf(token, after >= 0 ? after : cursor[line], StringComparison.Ordinal);
            if (column >= 0)
            {
                if (after < 0) cursor[line] = column + token.Length;
                Slots.Add(slot = new NumberSlot(variable, line - 1, column, token.Length, marker, esd));
            }
        }
        return variable;
    }
}
