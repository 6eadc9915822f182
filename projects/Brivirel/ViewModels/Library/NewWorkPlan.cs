using Brivirel.Models.HubWorks;

// The result of the library's "New Work" dialog, resolved into a usable plan
// (existing-or-new project / experiment, work title).
namespace Brivirel.ViewModels.Library
{
    /// <summary>
    /// Project and Experiment are non-null even when a new title is given, so consumers read the
    /// title to tell whether to create.
    /// </summary>
    internal sealed record NewWorkPlan(ProjectInfo Project, string? NewProjectTitle, ExperimentInfo Experiment, string? NewExperimentTitle, string WorkTitle);
}
