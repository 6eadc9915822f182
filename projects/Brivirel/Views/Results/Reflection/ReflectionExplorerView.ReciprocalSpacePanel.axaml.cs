/*
 * Builds the reciprocal-space panel in code as a header row above a 3D viewer whose scene, camera
 * and playback properties are bound to the inherited data context. InitializeComponent loads the
 * view's XAML, then keeps the control named reciprocalViewer.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Viewer3D.Avalonia;

namespace Brivirel.Views.Results.Reflection;

/// <summary>
/// A view of reflection results in reciprocal space, shown as the
/// reciprocal lattice with the Ewald sphere.
/// </summary>
public partial class ReflectionExplorerView : UserControl
{
    /// <summary>
    /// Set by InitializeComponent, and null until it runs or if no control by that name is found.
    /// </summary>
    public Viewer3DControl? Viewer;
    private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
            Viewer = this.FindControl<Viewer3DControl>("reciprocalViewer");
        }

    private static Control BuildReciprocalSpacePanel()
    {
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*")
        };
        // The grid gets its own name scope, so the viewer's name is registered there.
        var nameScope = new NameScope();
        NameScope.SetNameScope(grid, nameScope);

        var header = new TextBlock();
        grid.Children.Add(header);
        header.Text = "Reciprocal space";
        header.Classes.Add("header");

        var viewer = new Viewer3DControl();
        grid.Children.Add(viewer);
        viewer.Name = "reciprocalViewer";
        nameScope.Register("reciprocalViewer", viewer);
        // Row 1 is the star row, so the viewer fills the space left below the auto-sized header.
        Grid.SetRow(viewer, 1);
        viewer.MinHeight = 240;
        viewer.Margin = new Thickness(0, 4, 0, 0);
        // These are relative paths, resolved against whatever data context the grid inherits once
        // it is placed in the tree.
        viewer.Bind(Viewer3DControl.SceneProperty, new Binding("Explorer.Viewer.Scene"));
        viewer.Bind(Viewer3DControl.CameraProperty, new Binding("Explorer.Viewer.Camera"));
        viewer.Bind(Viewer3DControl.SequenceProperty, new Binding("Explorer.Viewer.Sequence"));
        viewer.Bind(Viewer3DControl.FrameIndexProperty, new Binding("Explorer.Viewer.FrameIndex"));
        viewer.Bind(Viewer3DControl.IsPlayingProperty, new Binding("Explorer.Viewer.IsPlaying"));
        viewer.Bind(Viewer3DControl.PlaybackRateProperty, new Binding("Explorer.Viewer.PlaybackRate"));
        AutomationProperties.SetName(viewer, "Reciprocal lattice with the Ewald sphere");
        ToolTip.SetTip(viewer, "Drag to rotate, wheel to zoom, right drag to pan");

        return grid;
    }
}
