/*
 * Code-behind that, once the view is loaded, focuses the TextBox named "entry" and selects all its
 * text.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;


namespace ElmeVex;



public partial class GetOneTextEntryView : UserControl {
    public GetOneTextEntryView() {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e) {
        base.OnLoaded(e);
        var entry = (this as Control).FindControl<TextBox>("entry");
        // Does nothing when no TextBox with that name is found.
        if (entry is not null) {
            entry.Focus();
            entry.SelectAll();
        }
    }
}
