using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls.Templates;
using BaseLibrary.DependencyInjection;
using ElmeVex;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Library;
using Brivirel.Models.HubWorks;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;


namespace Brivirel.Views.Library;
public partial class LibraryWorksView : UserControlViewModelInterface<LibraryWorksViewModel>
{
    private static readonly DataFormat<string> EntryDragFormat = DataFormat.CreateStringApplicationFormat("brivirel-library-entry");

    /// <summary>
    /// Open a compact chooser that lists the given places (experiments for a work, projects for an
    /// experiment), so the user can pick the destination.
    /// </summary>
    private async Task<WorkInfoBase?> SelectProjectInfoToMove(WorkInfoBase workInfo, IEnumerable<WorkInfoBase> Projects)
    {
        // An empty list returns null before any dialog is built, so callers see the same result as
        // a cancel.
        int count = Projects.Count();
        if (count == 0)
        {
            return null;
        }

        string workInfoTypeLabel = workInfo is WorkInfo ? "file" : "folder";
        // The format string carries a <TYPE> placeholder that takes the folder or file label.
        string title = "Move <TYPE> to".Replace("<TYPE>", workInfoTypeLabel);

        ListBox listBox = new ListBox
        {
            // An experiment is named with its project, as experiments of several projects may share a title.
            ItemTemplate = new FuncDataTemplate<WorkInfoBase>((project, _) => new TextBlock { Text = project.GetAllTreeParent() }),
            Height = Math.Min(64d * count + 32d, 360d),
            Margin = new Avalonia.Thickness(0, 0, 0, 12),
        };
        listBox.ItemsSource =  Projects;

        // The dialog service the view models use shows the list as the dialog's content.
        bool? result = await Locator.ConstantContainer.Resolve<IDialogService>().FromViewModelDialog(listBox, title + ":", [workInfo is WorkInfo ? "Move to experiment" : "Move to project", "Cancel"]);
        // The first button, the move action, answers true; any other result, including
        // cancel, gives null. With no row selected, SelectedItem is null, so null comes back too.
        return result == true ? (WorkInfoBase)listBox.SelectedItem! : null;
    }
}
