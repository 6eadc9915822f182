using System.Collections.ObjectModel;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Brivirel.Models.HubWorks;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.Library
{
    /// <summary>
    /// Makes a new work: optional title, a project + experiment parent (combos — project
    /// “New project…” → an inline title field; experiment RE-FILLS from the CHOSEN project and
    /// “New experiment…” is its last entry), and optional starting files.
    /// </summary>
    public partial class NewWorkDialogViewModel : ViewModelBase
    {
        /// <summary>The synthetic entry that reveals the inline new-project title field.</summary>
        public const string NewProjectLabel = "New project…";

        /// <summary>The synthetic entry that reveals the inline new-experiment title field.</summary>
        public const string NewExperimentLabel = "New experiment…";

        private readonly IReadOnlyList<ProjectInfo> projects;
        private readonly Func<Task<string[]?>>? chooseFiles;

        /// <summary>Parameterless ctor for the design-time XAML previewer: an empty project list,
        /// no picker, no context.</summary>
        public NewWorkDialogViewModel() : this([], null, null) { }

        public NewWorkDialogViewModel(IEnumerable<ProjectInfo> projects,
                                      WorkInfoBase? context,
                                      Func<Task<string[]?>>? chooseFiles)
        {
            // Blank-titled projects are dropped and the rest sorted case-insensitively, so the
            // project combo matches the experiment combo's ordering.
            this.projects = projects.Where(x => !string.IsNullOrWhiteSpace(x.Title)).OrderBy(x => x.Title, StringComparer.OrdinalIgnoreCase).ToList();
            this.chooseFiles = chooseFiles;
            // Both lists end with their synthetic "New ….." entry.
            var projectChoices = new List<NewWorkChoice>();
            projectChoices.AddRange(this.projects.Select(x => new NewWorkChoice(x.Title, x)));
            projectChoices.Add(new NewWorkChoice(NewProjectLabel, null));
            Projects = projectChoices;
            ChooseFilesCommand = ReactiveCommand.CreateFromTask(ChooseFilesAsync);
            RemoveFileCommand = ReactiveCommand.Create<string>(file =>
                {
                    Files.Remove(file);
                    // HasFiles is not derived from Files; every mutation of Files has to refresh
                    // it.
                    HasFiles = Files.Count > 0;
                });

            // Pre-select from the CONTEXT: inside a project → that project; inside an experiment → that project + experiment;
            // inside a work → its parent's project/experiment. Default project / experiment otherwise.
            var (place_project, place_experiment) = PlaceOf(context);
            ProjectInfo? pinned = place_project
                                  ?? this.projects.FirstOrDefault(x => IsTitled(x, "Default project"));
            // ReferenceEquals needs the very instance from the filtered list; a context project
            // with a blank title is not in Projects, so this falls back to "New project…" as the
            // last entry.
            NewWorkChoice chosen_project = Projects.FirstOrDefault(x => ReferenceEquals(x.Entry, pinned) && pinned is not null) ?? Projects[^1];
            SelectedProject = chosen_project;
            // Set here as well because the subscription below skips the first value.
            IsNewProject = SelectedProject.IsNew;
            FillExperiments(place_experiment);
            // Skip(1) drops the initial replay of the already-set selection, which would otherwise
            // re-fill experiments with no preferred entry and lose the context's experiment.
            this.WhenAnyValue(x => x.SelectedProject).Skip(1).Subscribe(choice =>
                {
                    IsNewProject = choice?.IsNew ?? true;
                    // A user-picked project always starts from its default experiment, never the
                    // previous one.
                    FillExperiments(null);
                });
            // Null is treated as the new choice, so clearing the combo shows the inline title
            // field.
            this.WhenAnyValue(x => x.SelectedExperiment).Subscribe(choice => IsNewExperiment = choice?.IsNew ?? true);
        }

        /// <summary>Optional new work's title.</summary>
        [Reactive] public partial string WorkTitle { get; set; } = "New work";

        /// <summary>The project picker's entries, ending with “New project…”.</summary>
        public IReadOnlyList<NewWorkChoice> Projects { get; }

        /// <summary>The project picker's selection (the context's project, else the default project).</summary>
        [Reactive] public partial NewWorkChoice SelectedProject { get; set; }

        /// <summary>True while the “New project…” entry is selected — shows the inline title field.</summary>
        [Reactive] public partial bool IsNewProject { get; private set; }

        /// <summary>The new project's title (used only when <see cref="IsNewProject"/>).</summary>
        [Reactive] public partial string NewProjectTitle { get; set; } = "Default project";

        /// <summary>The experiment picker — re-filled from the CHOSEN project (its experiments + “New experiment…”).</summary>
        public ObservableCollection<NewWorkChoice> Experiments { get; } = new();

        /// <summary>The experiment picker's selection (a chosen project's default experiment, else the synthetic “New experiment…”).</summary>
        [Reactive] public partial NewWorkChoice SelectedExperiment { get; set; }

        /// <summary>True while the “New experiment…” entry is selected — shows its inline title field.</summary>
        [Reactive] public partial bool IsNewExperiment { get; private set; }

        /// <summary>The new experiment's title (used only when <see cref="IsNewExperiment"/>).</summary>
        [Reactive] public partial string NewExperimentTitle { get; set; } = "Default experiment";

        /// <summary>Optional starting files.</summary>
        public ObservableCollection<string> Files { get; } = new();

        /// <summary>Opens the picker supplied by the host and adds what it returns.</summary>
        public ReactiveCommand<Unit, Unit> ChooseFilesCommand { get; }

        /// <summary>Removes one entry from the chosen-files list.</summary>
        public ReactiveCommand<string, Unit> RemoveFileCommand { get; }

        /// <summary>True once at least one file is queued.</summary>
        [Reactive] public partial bool HasFiles { get; private set; }

        /// <summary>Called by the view with everything the picker + any DROP chose; skips blank entries
        /// and paths already listed (case-insensitively).</summary>
        public void AddFiles(IEnumerable<string> files)
        {
            foreach (string file in files)
                if (!string.IsNullOrWhiteSpace(file) && !Files.Contains(file, StringComparer.OrdinalIgnoreCase))
                    Files.Add(file);
            HasFiles = Files.Count > 0;
        }

        /// <summary>Intent → plan, via the shared <see cref="NewWorkPlanResolver"/>.</summary>
        internal NewWorkPlan BuildPlan() => NewWorkPlanResolver.Resolve(projects,
                                                                        SelectedProject?.Entry as ProjectInfo,
                                                                        NewProjectTitle,
                                                                        SelectedExperiment?.Entry as ExperimentInfo,
                                                                        NewExperimentTitle,
                                                                        WorkTitle);

        private async Task ChooseFilesAsync()
        {
            // Without a host picker (design-time ctor) the command completes doing nothing.
            if (chooseFiles is null) return;
            string[]? picked = await chooseFiles();
            if (picked is not null) AddFiles(picked);
        }

        /// <summary>Rebuilds <see cref="Experiments"/> for the CHOSEN project: its existing experiments
        /// plus the “New experiment…” entry last; selects <paramref name="preferred"/> or
        /// the default experiment.</summary>
        private void FillExperiments(ExperimentInfo? preferred)
        {
            Experiments.Clear();
            if (SelectedProject?.Entry is ProjectInfo chosen)
                foreach (ExperimentInfo existing in chosen.Children.OfType<ExperimentInfo>()
                                                          .Where(x => !string.IsNullOrWhiteSpace(x.Title))
                                                          .OrderBy(x => x.Title, StringComparer.OrdinalIgnoreCase))
                    Experiments.Add(new NewWorkChoice(existing.Title, existing));
            Experiments.Add(new NewWorkChoice(NewExperimentLabel, null));
            // A preferred experiment from a different project is not in the list and so falls
            // through to the last entry.
            ExperimentInfo? target = preferred ?? Experiments.Select(x => x.Entry).OfType<ExperimentInfo>().FirstOrDefault(x => IsTitled(x, "Default experiment"));
            // Falls back to the last entry, "New experiment…", when the preferred or default
            // experiment is absent, e.g. for a new project with no children.
            NewWorkChoice chosen_experiment = Experiments.FirstOrDefault(x => ReferenceEquals(x.Entry, target) && target is not null) ?? Experiments[^1];
            SelectedExperiment = chosen_experiment;
            IsNewExperiment = SelectedExperiment.IsNew;
        }

        private static (ProjectInfo? Project, ExperimentInfo? Experiment) PlaceOf(WorkInfoBase? context) => context switch
        {
            ProjectInfo project => (project, null),
            ExperimentInfo experiment => (experiment.GetParent() as ProjectInfo, experiment),
            WorkInfo work => (work.GetParent()?.GetParent() as ProjectInfo, work.GetParent() as ExperimentInfo),
            _ => (null, null),
        };

        /// <summary>Title match for the two default containers.</summary>
        private static bool IsTitled(WorkInfoBase entry, string title) => string.Equals(entry.Title?.Trim(), title, StringComparison.OrdinalIgnoreCase);
    }
}
