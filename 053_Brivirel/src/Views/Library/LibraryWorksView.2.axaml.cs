using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Brivirel.Business.Library;
using Brivirel.Business.Main;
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
    /// Open a compact chooser that lists the given projects,
    /// so the user can pick the destination.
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

        string workInfoTypeLabel = workInfo is FolderInfo
            ? GlobalLanguage.Translate(LibraryWorksPanelText.MoveFolderType)
            : GlobalLanguage.Translate(LibraryWorksPanelText.MoveFileType);
        // The translated format string carries a <TYPE> placeholder that takes the folder or file
        // label.
        string title = GlobalLanguage.Translate(LibraryWorksPanelText.MoveToFormat).Replace("<TYPE>", workInfoTypeLabel);

        ListBox listBox = new ListBox
        {
            VirtualizationMode = ItemVirtualizationMode.None,
            ItemTemplate = new MoveProjectItemTemplate(),
            Height = Math.Min(64d * count + 32d, 360d),
            Margin = new Avalonia.Thickness(0, 0, 0, 12),
        };
        listBox.ItemsSource =  Projects;

        DialogWindow window = new DialogWindow
        {
            WindowTitle = title,
            DataTemplate = new DialogTemplateDefault { DataText = title + ":" },
            Content = listBox,
        };

        window.SetButtons([GlobalLanguage.Translate(LibraryWorksPanelText.MoveToProject), GlobalLanguage.Translate(LibraryWorksPanelText.Cancel)]);
        DialogResultInfos result = await ViewModel!.StartDialog(window);
        // Index 0 is the first button set above, the move action; any other result, including
        // cancel, gives null. With no row selected, SelectedItem is null, so null comes back too.
        return 0 == result.IndexButtonClick? (WorkInfoBase)listBox.SelectedItem! : null;
    }
}
