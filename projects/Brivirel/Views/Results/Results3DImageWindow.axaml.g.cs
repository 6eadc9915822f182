namespace Brivirel.Views.Results;

public partial class Results3DImageWindow : global::Avalonia.Controls.Window
{
    public Results3DImageWindow()
    {
        InitializeComponent();
        ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Templates.IDataTemplate>)DataTemplates).Add(new ViewLocator());
    }
}
