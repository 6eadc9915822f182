using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Input;
using Avalonia.Interactivity;
using Brivirel.Models.Files;
using Brivirel.Services;
using Brivirel.ViewModels.Files;
using System;
using System.Threading.Tasks;

namespace Brivirel.Views.Files
{
    /// <summary>
    /// List of files in the Work. The files could be shown by type (e.g. text and model pelrenia files).
    /// </summary>
    public partial class FilesListView : CustomControls.UserControlViewModelInterface<FilesListViewModel>
    {
        public FilesListView()
        {
            InitializeComponent();
        }

        FlatTreeDataGridSource<FileWorkInfo> sourceFile;

        /// <summary>
        /// Set the viewModel of this view.
        /// </summary>
        protected override void AssociatedVM()
        {
            InitialOperations();
            this.fileList.Source = sourceFile;
        }

        /// <summary>
        /// Some initial operations.
        /// </summary>
        void InitialOperations()
        {
            // Builds the source only once, so AssociatedVM can run again without re-subscribing to
            // SelectionChanged. While vm is null, sourceFile stays null and the grid gets no
            // source.
            if (sourceFile != null) { return; }
            if (vm == null) { return; }
            sourceFile = new FlatTreeDataGridSource<FileWorkInfo>(vm.FilesToShow)
            {
                Columns =
                {
                    new TextColumn<FileWorkInfo, string>(TreeDataGridColumnHeaders.Files.Icon, x => x.Icon),
                    new TextColumn<FileWorkInfo, string>(TreeDataGridColumnHeaders.Files.Name, x => x.Name),
                    new TextColumn<FileWorkInfo, string>(TreeDataGridColumnHeaders.Files.Extension, x=>x.Extension, (r,v)=>r.Extension=v),
                    new TextColumn<FileWorkInfo, double>(TreeDataGridColumnHeaders.Files.Size, x=>Math.Round(x.Size,1)),
                    new TextColumn<FileWorkInfo, DateTime>(TreeDataGridColumnHeaders.Files.Date, x => x.Date),
                }
            };

            //Set sin the source
            sourceFile.RowSelection.SingleSelect = false;
            sourceFile.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
            sourceFile.RowSelection.AnchorIndex = 0;
            sourceFile.SortBy(sourceFile.Columns[0], System.ComponentModel.ListSortDirection.Ascending);

            // Fills FilesToShow after the source has been built over it.
            vm.UpdateFileToShow();
        }
        /// <summary>
        /// Async interaction.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override async Task<object> InteractionInvoke(char type, object parameters)
        {
            object rtn = null;
            try
            {
                rtn = await base.InteractionInvoke(type, parameters); //The interactions here.
            }
            catch (Exception)
            {
                throw;
            }
            // A non-null result means the base class handled the interaction, so 'S' is processed
            // only when it returns null.
            if (rtn != null) { return rtn; }//Return data from an upper level.
            if (type == 'S') //Select
            {
                // Parameters that are not an int are ignored.
                if (parameters is int)
                {
                    int id = (int)parameters;
                    SelectFromIndex(id);
                }
            }
            return null;
        }
        /// <summary>
        /// Selection of the itesm in the DataGrid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RowSelection_SelectionChanged(object sender, Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs<FileWorkInfo> e)
        {
            if (vm == null) { return; }
            // Sends the whole current selection, not only the change carried by e.
            vm.SetSelectedFiles(sourceFile.RowSelection.SelectedItems);
        }
        /// <summary>
        /// Select the file from index
        /// </summary>
        /// <param name="ind"></param>
        void SelectFromIndex(int ind)
        {
            if (sourceFile == null) { return; }
            sourceFile.RowSelection.SelectedIndex = ind;
        }
        /// <summary>
        /// Clear the selection with the Escape key.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void KeyUp_eventmethod(object sender, KeyEventArgs e)
        {
            // Acts only on the bubble route, so one key release is processed once.
            if (e.Route != RoutingStrategies.Bubble || e.Key != Key.Escape) { return; }
            // Handled is set only when something was cleared, so Escape still reaches parent
            // controls when the selection is empty.
            if (sourceFile?.RowSelection.SelectedItems.Count > 0)
            {
                // Index -1 clears the selection, which raises SelectionChanged and passes the
                // now-empty selection to the view model.
                sourceFile.RowSelection.SelectedIndex = -1;
                e.Handled = true;
            }
        }
    }
}
