/*
 * Lets the user pick where a library entry should move. The projects list is filtered by
 * SearchText. When a work is being moved, a project also stays visible if any of its experiments
 * matches. For a work, picking a project lists its experiments: all of them if the project
 * matches, otherwise only the matching ones. IsOK is true only when the chosen target differs from
 * the entry's current parent.
 */
namespace Brivirel.ViewModels.Works {
  using System.Collections.ObjectModel;

  using BaseLibrary.Collections;

  using Brivirel.Models.HubWorks;
  using System.Diagnostics.CodeAnalysis;
  using Brivirel.ViewModels.Base;
  using System.Reactive.Linq;
  using DynamicData;

  public partial class FlyoutToMoveViewModel: ViewModelBase {
    [Reactive] public partial object? ProjectSelected { get; [MemberNotNull("field")] set; }

    [Reactive] public partial object? ExperimentSelected { get; [MemberNotNull("field")] set; }

    [Reactive] public partial bool IsOK { get; set; }

    public string Phrase { get; set; }

    public IEnumerable<WorkInfoBase> Projects { get; set; }

    public ObservableCollection<WorkInfoBase> ProjectsShown { get; } = new();

    public ObservableCollection<WorkInfoBase> Experiments { get; set; } = new();

    public bool IsExperimentVisible { get; set; }

    public string Title { get; }

    public string MoveButtonText => "Move";

    [Reactive]
    public partial string SearchText {
      get;
      [MemberNotNull("field")]
      set;
    } = string.Empty;

    public FlyoutToMoveViewModel(IEnumerable<WorkInfoBase> projects, WorkInfoBase infoToMove) {
      Projects = projects;

      String type = LibraryEntryText.Kind(infoToMove).ToLowerInvariant();
      // A work moves into an experiment; any other entry moves into a project.
      String entry = infoToMove is WorkInfo ? "experiment" : "project";
      Title = "Move " + type + " to...";
      Phrase = $"Choose the {entry} to move the {type} \"{infoToMove.Title}\" to.";
      // Only a work needs the second level of experiments.
      IsExperimentVisible = infoToMove is WorkInfo;

      ShowMatches();

      // Skip the initial value; the lists were already filtered above.
      this.WhenAnyValue(x => x.SearchText)
        .Skip(1)
        .Subscribe(_ => ShowMatches());

      this.WhenAnyValue(x => x.ProjectSelected)
        .Subscribe(x => {
          if(x == null) {
            IsOK = false;

            Experiments.Clear();

            return;
          }

          if(infoToMove is ExperimentInfo) {
            // An experiment can move only when its parent is a project and the picked project is a
            // different one.
            if(infoToMove.GetParent() is ProjectInfo && x != infoToMove.GetParent()) {
              IsOK = true;

              return;
            }

            IsOK = false;
          }
          else if(infoToMove is WorkInfo) {
            // Picking a project is not enough for a work; IsOK waits for an experiment to be
            // picked.
            IsOK = false;

            (x as ProjectInfo)!.Children!.OrderObservableToString();

            ShowExperiments(x as ProjectInfo);
          }
        });

      this.WhenAnyValue(x => x.ExperimentSelected)
        .Subscribe(x => {
          if(x is not ExperimentInfo) return;

          // A work can move only when its parent is an experiment and the picked experiment is a
          // different one.
          if(infoToMove.GetParent() is ExperimentInfo && x != infoToMove.GetParent()) IsOK = true;
          else IsOK = false;
        });
    }

    private bool Matches(WorkInfoBase entry) {
      // A blank search matches everything; otherwise the trimmed text is compared
      // case-insensitively, so "  alp " matches "Alpha".
      if(!string.IsNullOrWhiteSpace(SearchText))
        return (
          entry.Title ?? string.Empty
        ).Contains(SearchText.Trim(), StringComparison.OrdinalIgnoreCase);

      return true;
    }

    private void ShowMatches() {
      ProjectsShown.Clear();

      foreach(WorkInfoBase entry in Projects) {
        if(!Matches(entry)) {
          if(!IsExperimentVisible) continue;

          // A project with null Children is skipped.
          if(!entry.Children?.Any(Matches) ?? true) continue;
        }

        ProjectsShown.Add(entry);
      }

      // Clearing a selection that was filtered out fires the ProjectSelected subscription, which
      // empties Experiments, so no refresh is needed here.
      if(ProjectSelected is WorkInfoBase selected && !ProjectsShown.Contains(selected)) {
        ProjectSelected = null;

        return;
      }

      ShowExperiments(ProjectSelected as ProjectInfo);
    }

    private void ShowExperiments(ProjectInfo? project) {
      Experiments.Clear();

      if(project?.Children == null) return;

      // When the project itself matches, all of its children are listed.
      bool all = Matches(project);

      Experiments.AddRange(project.Children.Where(x => all || Matches(x)));
    }
  }
}
