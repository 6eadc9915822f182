/*
 * Builds one grid row in code that shows its data context's Label at the left and CellTranslation
 * at the right.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Data;

using Brivirel.ViewModels.Results.Structure;

using Brivirel.Models.Basic;
using Brivirel.Models.Job;


using Viewer3D.Crystal;
using Brivirel.CustomControls;

namespace Brivirel.Views.Results
{
    public partial class CrystalStructureView : UserControlViewModelInterface<CrystalStructureViewModel>
    {
        /// <summary>
        /// Each call returns a new grid, and its text stays empty until a data context with those
        /// properties is set.
        /// </summary>
        private static Control BuildAtomCopyRow()
        {
            // The star column takes leftover width, the middle column is a fixed 8-unit gap, and
            // the last column sizes to its text.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,8,Auto")
            };

            var labelText = new TextBlock();
            grid.Children.Add(labelText);
            Grid.SetColumn(labelText, 0);
            labelText.Bind(TextBlock.TextProperty, new Binding("Label"));

            var translationText = new TextBlock();
            grid.Children.Add(translationText);
            Grid.SetColumn(translationText, 2);
            translationText.Bind(TextBlock.TextProperty, new Binding("CellTranslation"));
            ToolTip.SetTip(translationText, "Cell translation of the drawn copy of the atom");

            return grid;
        }
    }
}
