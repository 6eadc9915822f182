namespace Pelrenia.Crystallography;

/// <summary>
/// One setting of a space group in the catalogue <see cref="Symbols.SpaceGroups"/>. A value made with
/// <c>new SpaceGroupInfo()</c> names no group: its <see cref="ITCNumber"/> is 0 and its index -1.
/// </summary>
public struct SpaceGroupInfo
{
    /// <summary>Position in <see cref="Symbols.SpaceGroups"/>.</summary>
    public int Index;

    /// <summary>Space-group number of International Tables, 1 to 230; 0 for no group.</summary>
    public byte ITCNumber;

    /// <summary>Hall symbol of the setting, for example <c>-P 2ybc</c>.</summary>
    public string Hall;

    /// <summary>Full Hermann-Mauguin symbol with the setting suffix, for example <c>P 1 21/c 1</c> or <c>R -3 m:H</c>.</summary>
    public string HermannMauguin;

    /// <summary>Short Hermann-Mauguin symbol with the setting suffix, for example <c>P 21/c</c> or <c>P 4/n m m:2</c>.</summary>
    public string ShortHM;

    /// <summary>Setting qualifier: monoclinic unique axis and cell choice (<c>b1</c>, <c>-c2</c>) or orthorhombic axes (<c>cab</c>); empty for the standard one.</summary>
    public string Qualifier;

    /// <summary>Origin choice or axes of the setting (<c>1</c>, <c>2</c>, <c>H</c>, <c>R</c>); empty when the group has one.</summary>
    public string Extension;

    public Symbols.Lattice Lattice;

    public SpaceGroupInfo()
    {
        Index = -1;
    }

    /// <summary>Monoclinic unique axis: 0 for b (beta free), 1 for c (gamma free), 2 for a (alpha free).</summary>
    /// <summary>The Wyckoff positions of the setting, letter a first; empty for no group.</summary>
    public readonly Objects.Atoms.WyckoffInfo[] WyckoffInfos => Objects.Atoms.WyckoffServices.GetWyckoffInfos(Hall);

    public readonly byte AxisChoice() => SGMethods.AxisChoice(this);

    public override readonly string ToString() => ITCNumber == 0 ? string.Empty : $"{ITCNumber} {HermannMauguin}";
}
