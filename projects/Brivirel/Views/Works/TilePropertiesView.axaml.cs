/*
 * Code-behind that notifies the bound tile properties view model whenever the title text box loses
 * focus.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Brivirel.ViewModels.Works;

namespace Brivirel.Views.Works;

public partial class TilePropertiesView : UserControl {
    public TilePropertiesView() {
        InitializeComponent();

        // The view model is read at event time, so a DataContext that is null or of another type
        // is skipped.
        textBoxTitle.LostFocus += (_, _) => {
            TilePropertiesViewModel? viewModels = DataContext as TilePropertiesViewModel;
            viewModels?.TitleChanged();
        };
    }
}
