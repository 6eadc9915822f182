namespace Pelrenia.Objects.Atoms;

/// <summary>An element as a scatterer: its atomic number, symbol, weight and mass attenuation.</summary>
public class AtomInfo(int atomicNumber, string symbol)
{
    public int AtomicNumber { get; } = atomicNumber;

    public string Symbol { get; } = symbol;

    /// <summary>Atomic weight, g/mol.</summary>
    public double Weight { get; private set; } = double.NaN;

    /// <summary>Mass attenuation coefficient, cm²/g, at the energy set by <see cref="IAtomServices.SetAbsorption"/>.</summary>
    public double Abs { get; set; } = double.NaN;

    public void SetWeight(double weight) => Weight = weight;
}

/// <summary>The element data read from the Pelrenia folder.</summary>
public interface IAtomServices
{
    void SetPelreniaFolder(string folder);

    /// <summary>Sets <see cref="AtomInfo.Abs"/> of the element at a photon energy (eV).</summary>
    void SetAbsorption(AtomInfo info, double energy);
}
