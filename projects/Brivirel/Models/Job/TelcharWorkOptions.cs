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

    /// <summary>Runs the final whole-pattern Marathon.</summary>
    public bool RunFinalMarathon { get; set; } = true;

    /// <summary>Keeps Uiso/Uanis within a physical range.</summary>
    public bool EnforcePhysicalDisplacement { get; set; } = true;

    /// <summary>Tries Uanis in place of Uiso as the last step.</summary>
    public bool ConvertUisoToUanis { get; set; } = true;

    /// <summary>Restarts from perturbed states after the final Marathon (0 to 20).</summary>
    public int RestartCount { get; set; }
}
