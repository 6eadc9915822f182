namespace Pelrenia.Crystallography;

/// <summary>What identifies a space-group setting: its symbols, systems, point and Laue groups, centring and polarity.</summary>
public sealed record SpaceGroupIdentification(
    int Number,
    string ShortSymbol,
    string FullSymbol,
    string HallSymbol,
    string SettingDescription,
    string CrystalSystem,
    string CrystalFamily,
    string LatticeSystem,
    string BravaisType,
    string PointGroup,
    string LaueClass,
    bool IsCentrosymmetric,
    bool IsSohncke,
    bool IsPolar,
    IReadOnlyList<int[]> PolarDirections,
    int GeneralMultiplicity,
    char CenteringLetter,
    IReadOnlyList<double[]> CenteringVectors)
{
    /// <summary>
    /// The catalogue index of the first setting of the enantiomorphic partner (the group of the mirror-image
    /// screw axes, e.g. P4₁ and P4₃); null for a group that forms no such pair.
    /// </summary>
    public int? EnantiomorphIndex
    {
        get
        {
            int partner = Array.IndexOf(EnantiomorphPairs, Number) is int at and >= 0 ? EnantiomorphPairs[at ^ 1] : 0;
            int index = partner == 0 ? -1 : Array.FindIndex(Symbols.SpaceGroups, g => g.ITCNumber == partner);
            return index >= 0 ? index : null;
        }
    }

    /// <summary>The eleven enantiomorphic pairs of space-group types, each pair side by side.</summary>
    private static readonly int[] EnantiomorphPairs = [76, 78, 91, 95, 92, 96, 144, 145, 151, 153, 152, 154, 169, 170, 171, 172, 178, 179, 180, 181, 212, 213];

    /// <summary>The identification of the catalogue setting at <paramref name="index"/>.</summary>
    public static SpaceGroupIdentification For(int index)
    {
        SpaceGroupInfo info = Symbols.SpaceGroups[index];
        SpaceGroupOperations group = SpaceGroupOperations.FromSpaceGroup(info);
        int n = info.ITCNumber;
        string pointGroup = SiteSymmetry.PointGroupName(group.Operations);
        bool centric = group.Operations.Any(o => o.Determinant == -1 && o.Trace == -3);
        // A Sohncke group holds proper rotations only.
        bool sohncke = group.Operations.All(o => o.Determinant == 1);
        char centring = info.Hall.TrimStart('-')[0];

        string system = n switch
        {
            <= 2 => "Triclinic", <= 15 => "Monoclinic", <= 74 => "Orthorhombic", <= 142 => "Tetragonal",
            <= 167 => "Trigonal", <= 194 => "Hexagonal", _ => "Cubic"
        };
        string family = system == "Trigonal" ? "Hexagonal" : system;
        string latticeSystem = system == "Trigonal" ? (centring == 'R' ? "Rhombohedral" : "Hexagonal") : system;
        char familyLetter = family switch
        {
            "Triclinic" => 'a', "Monoclinic" => 'm', "Orthorhombic" => 'o', "Tetragonal" => 't', "Hexagonal" => 'h', _ => 'c'
        };
        // Every centred monoclinic cell and every A, B or C orthorhombic one is one Bravais type, written C.
        char bravaisLetter = centring switch
        {
            'A' or 'B' or 'C' or 'I' when familyLetter == 'm' => 'C',
            'A' or 'B' when familyLetter == 'o' => 'C',
            'P' when info.Lattice == Symbols.Lattice.Rhombohedral => 'R',
            _ => centring
        };

        List<int[]> polar = PolarAxes(group.Operations);
        string setting = string.Join(", ", new[]
        {
            string.IsNullOrEmpty(info.Qualifier) ? null : Qualifier(info.Qualifier),
            info.Extension switch { "1" => "origin choice 1", "2" => "origin choice 2", "H" => "hexagonal axes", "R" => "rhombohedral axes", _ => null }
        }.Where(s => s != null));

        return new SpaceGroupIdentification(n, info.ShortHM, info.HermannMauguin, info.Hall, setting, system, family,
            latticeSystem, $"{familyLetter}{bravaisLetter}", pointGroup, LaueOf(pointGroup), centric, sohncke, polar.Count > 0,
            polar, group.Operations.Count, centring, group.CenteringVectors);
    }

    private static string Qualifier(string q)
    {
        string axes = q.TrimStart('-');
        if (axes.Length >= 1 && axes[0] is 'a' or 'b' or 'c' && (axes.Length == 1 || char.IsDigit(axes[1])))
            return $"unique axis {axes[0]}" + (axes.Length > 1 ? $", cell choice {axes[1]}" : string.Empty) + (q.StartsWith('-') ? ", negative axis" : string.Empty);
        return $"axes {q}";
    }

    /// <summary>The Laue class of a point group: the point group with the inversion added.</summary>
    private static string LaueOf(string pointGroup) => pointGroup switch
    {
        "1" or "-1" => "-1",
        "2" or "m" or "2/m" => "2/m",
        "222" or "mm2" or "mmm" => "mmm",
        "4" or "-4" or "4/m" => "4/m",
        "422" or "4mm" or "-42m" or "4/mmm" => "4/mmm",
        "3" or "-3" => "-3",
        "32" or "3m" or "-3m" => "-3m",
        "6" or "-6" or "6/m" => "6/m",
        "622" or "6mm" or "-6m2" or "6/mmm" => "6/mmm",
        "23" or "m-3" => "m-3",
        _ => "m-3m"
    };

    /// <summary>
    /// The lattice directions left unchanged by every rotation part: a group is polar along them.
    /// Candidates are the rows of small index; every invariant direction is a combination of them.
    /// </summary>
    private static List<int[]> PolarAxes(IReadOnlyList<SymmetryOperation> operations)
    {
        // The mean of the rotations projects onto the invariant subspace.
        var p = new double[3, 3];
        foreach (SymmetryOperation op in operations)
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    p[i, j] += (double)op.R(i, j) / operations.Count;
        var found = new List<int[]>();
        IReadOnlyList<int> columns = SiteSymmetry.IndependentColumns(p, 3);
        foreach (int c in columns)
        {
            double[] v = [p[0, c], p[1, c], p[2, c]];
            double scale = v.Where(x => System.Math.Abs(x) > 1e-9).Min(x => System.Math.Abs(x));
            found.Add(v.Select(x => (int)System.Math.Round(x / scale)).ToArray());
        }
        return found;
    }
}

/// <summary>One symmetry operation with its geometric description (for example <c>2(0,1/2,0) 0,y,1/4</c>) and element name.</summary>
public sealed record SymmetryOperationDescription(SymmetryOperation Operation, string GeometricDescription, string Name);
