namespace Pelrenia.Objects.AllCarriers;

/// <summary>What an experiment hands to the phases it calculates: the calculation settings.</summary>
public class CarrierExperimental
{
    public CarrierToCalcule carrierCalc = new();

    /// <summary>Whether the atomic scattering factors are to be set from the experiment's radiation.</summary>
    public bool IsASF;
}

/// <summary>The d range (Å) of the reflections a cell generates.</summary>
public class CarrierToCalcule
{
    public double dMin;
    public double dMax;
}

/// <summary>What a phase hands to its cell when results are taken.</summary>
public class CarrierPhase
{
}
