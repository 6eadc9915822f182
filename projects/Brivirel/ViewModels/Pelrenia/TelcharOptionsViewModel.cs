using Brivirel.Models.Job;
using Brivirel.ViewModels.Base;
using Pelrenia.Workspace;

namespace Brivirel.ViewModels.Pelrenia;

/// <summary>
/// The Telchar options form of a work. The standard-lattice and instrument choices start unset when
/// the work has no saved options, and the form is valid only once both are chosen.
/// </summary>
public partial class TelcharOptionsViewModel : ViewModelBase
{
    /// <summary>
    /// Saved options of the work, or null; then the other choices start from the application's settings.
    /// </summary>
    public TelcharOptionsViewModel(TelcharWorkOptions? saved, bool allowEditModel, bool processPreferredOrientation,
        bool runFinalMarathon, bool enforcePhysicalDisplacement, bool convertUisoToUanis)
    {
        AllowEdition = saved?.AllowEditInscription ?? allowEditModel;
        ProcessPreferredOrientation = saved?.ProcessPreferredOrientation ?? processPreferredOrientation;
        RunFinalMarathon = saved?.RunFinalMarathon ?? runFinalMarathon;
        EnforcePhysicalUiso = saved?.EnforcePhysicalDisplacement ?? enforcePhysicalDisplacement;
        ConvertUisoToUanis = saved?.ConvertUisoToUanis ?? convertUisoToUanis;
        PerturbationRounds = saved?.RestartCount ?? 0;
        CalibrationMode = saved?.IsLatticeStandard;
        RefineInstrumentParameters = saved?.RefineInstrumentParameters;
    }

    [Reactive] public partial bool AllowEdition { get; set; }

    [Reactive] public partial bool ProcessPreferredOrientation { get; set; }

    [Reactive] public partial bool RunFinalMarathon { get; set; }

    [Reactive] public partial bool EnforcePhysicalUiso { get; set; }

    [Reactive] public partial bool ConvertUisoToUanis { get; set; }

    /// <summary>Restarts from perturbed states after the final Marathon; 0 turns them off.</summary>
    [Reactive] public partial int PerturbationRounds { get; set; }

    /// <summary>Standard lattice: the cell is not refined. Null until chosen.</summary>
    [Reactive(nameof(IsInvalidForRun), nameof(IsValid))] public partial bool? CalibrationMode { get; set; }

    /// <summary>Null until chosen.</summary>
    [Reactive(nameof(IsInvalidForRun), nameof(IsValid))] public partial bool? RefineInstrumentParameters { get; set; }

    public bool IsValid => CalibrationMode is not null && RefineInstrumentParameters is not null;

    public bool IsInvalidForRun => !IsValid;

    public TelcharWorkOptions ToWorkOptions() => new()
    {
        AllowEditInscription = AllowEdition,
        ProcessPreferredOrientation = ProcessPreferredOrientation,
        IsLatticeStandard = CalibrationMode == true,
        RefineInstrumentParameters = RefineInstrumentParameters == true,
        RunFinalMarathon = RunFinalMarathon,
        EnforcePhysicalDisplacement = EnforcePhysicalUiso,
        ConvertUisoToUanis = ConvertUisoToUanis,
        RestartCount = TelcharWorkSettings.ClampRestartCount(PerturbationRounds),
    };
}
