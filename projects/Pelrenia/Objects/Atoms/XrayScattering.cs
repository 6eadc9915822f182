using System.Globalization;
using System.Reflection;

namespace Pelrenia.Objects.Atoms;

/// <summary>
/// The X-ray scattering factors of International Tables Vol. C (1992), Table 6.1.1.4: for each atom
/// or ion type, f0(s) = Σ aᵢ exp(-bᵢ s²) + c with s = sin θ / λ (Å⁻¹). The table
/// <c>xray-scattering-it1992.txt</c> was taken from cctbx's eltbx it1992 tables.
/// </summary>
public static class XrayScattering
{
    /// <summary>Type, atomic number, charge, a₁..a₄, b₁..b₄ and c of each type, in table order.</summary>
    public static (string atom, int atomicNumber, int charge, double[] a, double[] b, double c)[] Infos { get; } = Load();

    /// <summary>f0 of a type at s² = (sin θ / λ)²; NaN for a type the table lacks.</summary>
    public static double F0(string type, double s2)
    {
        foreach (var info in Infos)
        {
            if (!string.Equals(info.atom, type, StringComparison.OrdinalIgnoreCase)) continue;
            double f = info.c;
            for (int i = 0; i < 4; i++) f += info.a[i] * global::System.Math.Exp(-info.b[i] * s2);
            return f;
        }
        return double.NaN;
    }

    private static (string, int, int, double[], double[], double)[] Load()
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pelrenia.Objects.Atoms.xray-scattering-it1992.txt")!;
        using var reader = new StreamReader(stream);
        var infos = new List<(string, int, int, double[], double[], double)>();
        while (reader.ReadLine() is { Length: > 0 } line)
        {
            string[] f = line.Split(' ');
            double[] v = [.. f.Skip(1).Select(x => double.Parse(x, CultureInfo.InvariantCulture))];
            string symbol = AtomMethods.GetNeutralElement(f[0]);
            int z = Array.FindIndex(AtomicWeight.AtomicInfos, e => e.Symbol == symbol) + 1;
            int charge = f[0].EndsWith('+') || f[0].EndsWith('-')
                ? (f[0][^1] == '-' ? -1 : 1) * int.Parse(f[0][symbol.Length..^1], CultureInfo.InvariantCulture) : 0;
            infos.Add((f[0], z, charge, v[..4], v[4..8], v[8]));
        }
        return [.. infos];
    }
}
