using System.Globalization;

namespace Pelrenia.Objects.Atoms;

/// <summary>
/// The element data of the Pelrenia folder: the mass attenuation coefficients μ/ρ (cm²/g) of the elements
/// against photon energy, read from <c>mass-attenuation.txt</c> (one point a line: atomic number, energy in eV,
/// μ/ρ; energies rising per element, an absorption edge written as two points at one energy). Between two points
/// μ/ρ is interpolated log-log. Without the file, or for an element or an energy it lacks,
/// <see cref="AtomInfo.Abs"/> stays unset.
/// </summary>
public class AtomServices : IAtomServices
{
    private Dictionary<int, List<(double Energy, double Mu)>> table = [];

    public void SetPelreniaFolder(string folder)
    {
        table = [];
        string path = Path.Combine(folder ?? string.Empty, "mass-attenuation.txt");
        if (!File.Exists(path)) return;
        foreach (string line in File.ReadLines(path))
        {
            string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 3 || f[0].StartsWith('#') || !int.TryParse(f[0], out int z)
                || !double.TryParse(f[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double energy)
                || !double.TryParse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double mu)) continue;
            if (!table.TryGetValue(z, out var points)) table[z] = points = [];
            points.Add((energy, mu));
        }
    }

    public void SetAbsorption(AtomInfo info, double energy)
    {
        if (!table.TryGetValue(info.AtomicNumber, out var points)) return;
        // The last point at or below the energy, so that above an edge the upper branch is taken.
        int i = points.FindLastIndex(p => p.Energy <= energy);
        if (i < 0 || i >= points.Count - 1) return;
        (double e0, double m0) = points[i];
        (double e1, double m1) = points[i + 1];
        info.Abs = System.Math.Exp(System.Math.Log(m0) + System.Math.Log(m1 / m0) * System.Math.Log(energy / e0) / System.Math.Log(e1 / e0));
    }
}
