/*
 * Lets the user confirm a list of works to import: each entry loads its display information and
 * gets a callback, so a choice changed on one entry can clear the shared choice. Picking an entry
 * derives two file paths from it, one in its library folder and one in its import folder. Setting
 * the shared choice copies it to every entry. A caller awaits WaitResult, which returns once
 * AnswerCommand has cleared the wait flag.
 */
namespace Brivirel.ViewModels.Works {
  using Models.HubWorks;

  using BaseLibrary.Collections;

  using Brivirel.Models.Basic;
  using System.Diagnostics.CodeAnalysis;
  using Brivirel.ViewModels.Base;
  using System.Reactive.Linq;
  using ReactiveUI;
  using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid

  public partial class ConfirmWorkToImportViewModel: ViewModelBase {
    private volatile bool waitButtons;
    public IEnumerable<SelectWorkToImportModel> List { get; }

    [Reactive]
    public partial object? Selected {
      get;
      [MemberNotNull("field")]
      set;
    }= null;

    public Choice[] AllChoices => SelectWorkToImportModel.Choices;

    [Reactive]
    public partial Choice? Choice {
      get;
      set;
    }= null;

    [Reactive]
    public partial string? WorkfileLibrary {
      get;
      [MemberNotNull("field")]
      set;
    } = null;

    [Reactive]
    public partial string? WorkfileToImport {
      get;
      [MemberNotNull("field")]
      set;
    } = null;

    public bool Theme { get; }

    public bool Result { get; private set; }

    public bool ShowChoices { get; private set; }

    public ReactiveCommand<bool, Unit> AnswerCommand { get; }

    public ConfirmWorkToImportViewModel(IEnumerable<SelectWorkToImportModel> list, bool theme) {
      List = list;
      // Choices are shown only when there is more than one entry.
      ShowChoices = List.Count() > 1;

      List.Foreach(x => {
        x.GetInformationToShow();

        x.SetChoiceNotifierAction(ChangeChoiceInEntry);
      });

      // A selection that is not an import model becomes null, which clears both paths.
      this.WhenAnyValue(x => x.Selected)
        .Select(x => x as SelectWorkToImportModel)
        .Subscribe(x => ChangeWorkfiles(x));

      // WhereNotNull keeps the null written by ChangeChoiceInEntry from being pushed to the
      // entries.
      this.WhenAnyValue(x => x.Choice)
        .WhereNotNull()
        .Subscribe(x => List.Foreach(y => y.Choice = x.Value));

      Theme = theme;

      AnswerCommand = ReactiveCommand.Create<bool>(result => ButtonsCommand(result));
    }

    private void ChangeWorkfiles(SelectWorkToImportModel toShow) {
      if(toShow == null) {
        WorkfileLibrary = null;

        WorkfileToImport = null;

        return;
      }

      WorkfileLibrary = Path.Combine(toShow.WorkLibrary.GetFolder(), SelectWorkToImportModel.WorkSinFile);

      WorkfileToImport = Path.Combine(toShow.WorkToImportPath, SelectWorkToImportModel.WorkSinFile);
    }

    private void ChangeChoiceInEntry(Choice choice) {
      // Example: the shared choice is A and one entry switches to B, so the shared choice becomes
      // null and each entry keeps its own value.
      if(choice != Choice) Choice = null;
    }

    public void ButtonsCommand(object? result) {
      // A null argument keeps the previous Result but still releases the wait.
      if(result != null) Result = (bool)result;

      waitButtons = false;
    }

    /// <summary>
    /// Polls every 100 ms on a pool thread until ButtonsCommand clears the flag; the flag is set
    /// before the task starts, so a button press after this call releases the wait.
    /// </summary>
    public async Task<bool> WaitResult() {
      waitButtons = true;

      Task task = Task.Run(() => {
        while(waitButtons) Thread.Sleep(100);
      });
      
      try {
        await task;
      }
      catch (Exception) {
        throw;
      }
      
      return Result;
    }
  }
}
