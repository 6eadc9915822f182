namespace Pelrenia.Results;

/// <summary>The thermal-motion correction applied to a bond, or the model fitted to a rigid group.</summary>
public enum ThermalBondModel
{
    /// <summary>A site has no displacement parameter: no correction.</summary>
    None,
    /// <summary>The lighter atom rides on the other.</summary>
    Riding,
    /// <summary>The group librates isotropically (t, l): isotropic parameters, or a failed Hirshfeld test.</summary>
    IsotropicLibration,
    /// <summary>A TLS fit of the group of anions around the cation (T, L, S).</summary>
    Within_An_Polyhedron
}
