/*
 * Avalonia user control whose constructor builds its markup-defined content through
 * InitializeComponent.
 */
namespace Brivirel.Views.Tools.Diffractometer;
using global::Avalonia.Controls;

public partial class IncidentOpticsOptionsView : global::Avalonia.Controls.UserControl
{
    public IncidentOpticsOptionsView()
    {
        InitializeComponent();
    }
}
