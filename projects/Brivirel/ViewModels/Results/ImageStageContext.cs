namespace Brivirel.ViewModels.Results;

/// <summary>
/// Where an image viewer stands: its stage, the phase it belongs to and the images beside it.
/// </summary>
public sealed record ImageStageContext(
    ResultsImageStageViewModel Stage,
    ResultsPhaseViewModel? Phase,
    string PhaseLabel,
    IReadOnlyList<Results3DImageViewModel> Siblings);
