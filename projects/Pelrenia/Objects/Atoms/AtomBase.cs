using Pelrenia.Crystallography;
using Pelrenia.Math.Nodes;

namespace Pelrenia.Objects.Atoms;

/// <summary>
/// An atom line of a Cell: <c>Type ["label"] x y z occupancy [Uiso]</c>. Its values are nodes of the
/// text; <see cref="Calculate"/> reads them and places the atom's equivalent positions.
/// </summary>
public class AtomBase
{
    public AtomBase(string type, string label, Node[] values, int line)
    {
        Type = type;
        Label = label;
        Values = values;
        Line = line;
        Element = AtomicWeight.AtomicInfos.FirstOrDefault(e => e.Symbol == ElementSymbol(type));
    }

    public string Type { get; }

    public string Label { get; }

    public int Line { get; }

    /// <summary>x, y, z, occupancy and Uiso (the last two may be missing).</summary>
    internal Node[] Values { get; }

    /// <summary>The element of the type; null for a type that names none.</summary>
    public AtomicWeightInfo Element { get; }

    public double X { get; private set; }
    public double Y { get; private set; }
    public double Z { get; private set; }
    public double Occ { get; private set; } = 1;
    public double Uiso { get; private set; }

    /// <summary>The equivalent positions in the cell, reduced into [0, 1).</summary>
    public List<double[]> Positions { get; private set; } = [];

    /// <summary>The operation that carries the atom onto each of <see cref="Positions"/>.</summary>
    internal List<SymmetryOperation> PositionOperations { get; private set; } = [];

    /// <summary>The Uanis line under the atom: U11 U22 U33 U12 U13 U23; null for an isotropic atom.</summary>
    internal Node[] UanisValues { get; set; }

    /// <summary>The Nox line under the atom: its oxidation state; null without one.</summary>
    internal Node NoxValue { get; set; }

    /// <summary>U11 U22 U33 U12 U13 U23 (Å², on the reciprocal axes); null for an isotropic atom.</summary>
    public double[] Uanis { get; private set; }

    public int Multiplicity => Positions.Count;

    public WyckoffInfo Wyckoff { get; private set; }

    /// <summary>A Site line: several elements sharing one position, each with its fraction.</summary>
    public bool IsSite => Elements.Count > 0;

    public List<SiteElement> Elements { get; } = [];

    /// <summary>The International Tables scattering factor of the type (<see cref="XrayScattering.Infos"/>); Item2 is the atomic number.</summary>
    public (string atom, int atomicNumber, int charge, double[] a, double[] b, double c) ScateringFactor =>
        XrayScattering.Infos.FirstOrDefault(i => string.Equals(i.atom, AtomMethods.TryCorrectAtomName(Type) ?? Type, StringComparison.OrdinalIgnoreCase));

    /// <summary>The element as a scatterer (weight, mass attenuation); null until <see cref="SetASF"/>.</summary>
    public AtomInfo ASF { get; private set; }

    public void SetASF(AtomInfo info) => ASF = info;

    /// <summary>Reads the node values and places the positions under the group's operations.</summary>
    internal void Calculate(SpaceGroupOperations operations, SpaceGroupInfo group)
    {
        double Value(int i, double missing) => i < Values.Length && Values[i] is not null ? Values[i].GetValue() : missing;
        X = Value(0, double.NaN);
        Y = Value(1, double.NaN);
        Z = Value(2, double.NaN);
        Occ = Value(3, 1);
        Uiso = Value(4, 0);
        foreach (SiteElement element in Elements) element.Fraction = element.Value.GetValue();
        Uanis = UanisValues is { Length: 6 } u ? [.. u.Select(n => n.GetValue())] : null;
        Positions = [];
        PositionOperations = [];
        foreach (SymmetryOperation op in operations.Operations)
        {
            var (px, py, pz) = op.ApplyToPoint(X, Y, Z);
            if (Positions.Any(p => Near(p[0], px) && Near(p[1], py) && Near(p[2], pz))) continue;
            Positions.Add([px, py, pz]);
            PositionOperations.Add(op);
        }
        Wyckoff = new WyckoffServices().GetWyckoffInfo(group.WyckoffInfos, X, Y, Z);
    }

    private static bool Near(double a, double b)
    {
        double d = System.Math.Abs(a - b);
        return System.Math.Min(d, 1 - d) < 1e-4;
    }

    /// <summary>The element symbol of a type: <c>Fe3+</c> gives <c>Fe</c>.</summary>
    internal static string ElementSymbol(string type)
    {
        string letters = new([.. (type ?? string.Empty).TakeWhile(char.IsLetter)]);
        return letters.Length switch
        {
            0 => letters,
            1 => letters.ToUpperInvariant(),
            _ => char.ToUpperInvariant(letters[0]) + letters[1..2].ToLowerInvariant()
        };
    }
}

/// <summary>An element of a Site and its fraction of the site's occupancy.</summary>
public class SiteElement(string type, Node value)
{
    public string Type { get; } = type;

    internal Node Value { get; } = value;

    public double Fraction { get; internal set; }

    public AtomicWeightInfo Element { get; } = AtomicWeight.AtomicInfos.FirstOrDefault(e => e.Symbol == AtomBase.ElementSymbol(type));

    public int AtomicNumber => Element?.AtomicNumber ?? 0;

    /// <summary>The element as a scatterer (weight, mass attenuation); null until <see cref="SetASF"/>.</summary>
    public AtomInfo ASF { get; private set; }

    public void SetASF(AtomInfo info) => ASF = info;
}
