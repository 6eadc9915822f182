namespace Pelrenia.Results;

/// <summary>How the thermal motion of a bond or group was modelled.</summary>
public enum ThermalBondModel
{
    /// <summary>The two atoms move independently.</summary>
    Independent,
    /// <summary>The neighbour rides on the central atom.</summary>
    Riding,
    /// <summary>The group moves as a rigid body (TLS).</summary>
    Rigid_Body,
    /// <summary>The anions move within the polyhedron of the cation.</summary>
    Within_An_Polyhedron
}
