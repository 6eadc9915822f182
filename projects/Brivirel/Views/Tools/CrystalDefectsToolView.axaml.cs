/*
 * Keeps a text editor in this view in step with the CellText of whichever
 * CrystalDefectsToolViewModel is the data context. A data context change moves the PropertyChanged
 * subscription from the old view model to the new one and refreshes the editor. After that, each
 * CellText change pushes the text again.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AvaloniaEdit;
using Brivirel.ViewModels.Tools.CrystalDefects;

namespace Brivirel.Views.Tools
{
    public partial class CrystalDefectsToolView : UserControl
    {
        private CrystalDefectsToolViewModel? tool;

        /// <summary>
        /// Loads the paired XAML, so named parts such as CellTextEditor exist only after this
        /// constructor runs.
        /// </summary>
        public CrystalDefectsToolView() => InitializeComponent();

        private void InitializeComponent() => AvaloniaXamlLoader.Load(this);

        protected override void OnDataContextChanged(System.EventArgs e)
        {
            base.OnDataContextChanged(e);
            // Unsubscribing from the replaced view model stops its changes from reaching this
            // view.
            if (this.tool != null)
            {
                this.tool.PropertyChanged -= this.OnToolPropertyChanged;
            }

            // Any other data context type leaves tool null, so the editor is cleared to empty
            // text.
            this.tool = this.DataContext as CrystalDefectsToolViewModel;
            if (this.tool != null)
            {
                this.tool.PropertyChanged += this.OnToolPropertyChanged;
            }

            this.PushTextToEditor();
        }

        private void OnToolPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CrystalDefectsToolViewModel.CellText))
            {
                this.PushTextToEditor();
            }
        }

        /// <summary>Shows the tool's cell text in the read-only editor.</summary>
        private void PushTextToEditor()
        {
            var editor = this.FindControl<TextEditor>("CellTextEditor");
            string text = this.tool?.CellText ?? string.Empty;
            // Equal text is not reassigned to the editor, and a missing named editor is skipped.
            if (editor != null && editor.Text != text)
            {
                editor.Text = text;
            }
        }
    }
}
