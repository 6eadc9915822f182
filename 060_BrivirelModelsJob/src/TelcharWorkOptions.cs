namespace Brivirel.Models.Job;

/// <summary>Telchar settings carried from the GUI into a run.</summary>
public class TelcharWorkOptions
{
    /// <summary>Allows the run to edit the structural inscription.</summary>
    public bool AllowEditInscription { get; set; } = true;

    /// <summary>Processes the preferred orientation during the run.</summary>
    public bool ProcessPreferredOrientation { get; set; } = true;

    /// <summary>Applies lattice-standard strictness.</summary>
    public bool IsLatticeStandard { get; set; }

    /// <summary>Refines the instrument parameters.</summary>
    public bool RefineInstrumentParameters { get; set; }
}
