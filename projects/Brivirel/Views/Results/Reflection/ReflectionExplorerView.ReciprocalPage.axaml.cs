/*
 * Builds the reciprocal-space page of the reflection explorer in code and registers it as the
 * template that pageHost uses whenever its content is a ReflectionReciprocalSpacePage. The page is
 * a grid with a 3D viewer on the left and a scrolling side panel on the right. The panel holds a
 * help note, a summary, a rotation player and a 2θ control pair. Each live value comes from a
 * binding whose path starts with "Explorer.Reciprocal.", resolved against the data context the
 * built control receives. The panel's controls are named in their own name scope.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Brivirel.ViewModels.Results.Reflection;
using Viewer3D.Avalonia;

namespace Brivirel.Views.Results.Reflection;

public partial class ReflectionExplorerView : UserControl
{
    /// <summary>
    /// ReciprocalBinding joins this prefix to a property name, so "Scene" becomes the path
    /// "Explorer.Reciprocal.Scene".
    /// </summary>
    private const string ReciprocalPath = "Explorer.Reciprocal.";

    public ReflectionExplorerView()
    {
        // This must run before the next line, because pageHost only exists once the markup is
        // loaded.
        InitializeComponent();
        // The template ignores both of its arguments, the item and the name scope, and builds a
        // fresh page each time it is applied.
        pageHost.DataTemplates.Add(new FuncDataTemplate<ReflectionReciprocalSpacePage>((_, _) => BuildReciprocalPage()));
    }

    /// <summary>
    /// The reciprocal-space page: the reciprocal lattice with the Ewald sphere on the left, the
    /// panel of <see cref="BuildReciprocalPanel"/> on the right.
    /// </summary>
    private static Control BuildReciprocalPage()
    {
        // The star column takes the viewer, the 16-pixel column is a gap and the 320-pixel column
        // holds the panel. The Auto row sizes to the header and the star row takes the rest.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,16,320"), RowDefinitions = new RowDefinitions("Auto,*") };
        var header = new TextBlock { Text = "Reciprocal space" };
        header.Classes.Add("header");
        grid.Children.Add(header);

        var viewer = new Viewer3DControl { Name = "reciprocalViewer", MinHeight = 240, Margin = new Thickness(0, 4, 0, 0) };
        Grid.SetRow(viewer, 1);
        viewer.Bind(Viewer3DControl.SceneProperty, ReciprocalBinding("Scene"));
        viewer.Bind(Viewer3DControl.CameraProperty, ReciprocalBinding("Camera"));
        viewer.Bind(Viewer3DControl.SequenceProperty, ReciprocalBinding("Sequence"));
        // The frame slider in the side panel binds the same FrameIndex path, so the viewer and the
        // slider follow one model value.
        viewer.Bind(Viewer3DControl.FrameIndexProperty, ReciprocalBinding("FrameIndex"));
        viewer.Bind(Viewer3DControl.IsPlayingProperty, ReciprocalBinding("IsPlaying"));
        viewer.Bind(Viewer3DControl.PlaybackRateProperty, ReciprocalBinding("PlaybackRate"));
        AutomationProperties.SetName(viewer, "Reciprocal lattice with the Ewald sphere");
        ToolTip.SetTip(viewer, "Drag to rotate, wheel to zoom, right drag to pan");
        grid.Children.Add(viewer);

        var panel = new ScrollViewer { Content = BuildReciprocalPanel(), Margin = new Thickness(0, 4, 0, 0) };
        Grid.SetRow(panel, 1);
        Grid.SetColumn(panel, 2);
        grid.Children.Add(panel);
        return grid;
    }

    /// <summary>
    /// Each call returns a new Binding, so setting a converter on one, as the rotation note's
    /// visibility binding does, leaves every other binding unchanged.
    /// </summary>
    private static Binding ReciprocalBinding(string property) => new(ReciprocalPath + property);

    /// <summary>
    /// Sets the name and registers the control in the given scope, then returns the same control so
    /// it can be configured on the next lines. Each name is passed only once within a panel.
    /// </summary>
    private static T Named<T>(INameScope scope, T control, string name) where T : Control
    {
        control.Name = name;
        scope.Register(name, control);
        return control;
    }

    private static Control BuildReciprocalPanel()
    {
        // A fresh scope is created on each build and attached to the root StackPanel, so the names
        // registered below belong to this panel instance.
        var scope = new NameScope();
        var panel = new StackPanel { Spacing = 8d };
        NameScope.SetNameScope(panel, scope);

        // Explanation of the reciprocal lattice and the Ewald construction.
        var help = Named(scope, new Expander(), "reciprocalHelp");
        help.Header = "About this view";
        help.HorizontalAlignment = HorizontalAlignment.Stretch;
        var note = Named(scope, new TextBlock(), "reciprocalNote");
        note.TextWrapping = TextWrapping.Wrap;
        note.Opacity = 0.7;
        note.Text = "Each point is a reciprocal lattice vector r* = h a* + k b* + l c* (Å⁻¹, without 2π), sized and colored by |F|²; dashed points are systematically absent. A reflection diffracts when its point lies on the Ewald sphere, of radius 1/λ, centered at C = −k0. In a powder every orientation occurs, so the points at d* = 2 sinθ/λ lie on the powder sphere, which cuts the Ewald sphere in the Debye-Scherrer ring. After Giacovazzo, Fundamentals of Crystallography, ch. 3.";
        help.Content = note;
        panel.Children.Add(help);

        var summary = Named(scope, new TextBlock(), "reciprocalSummary");
        summary.TextWrapping = TextWrapping.Wrap;
        summary.Bind(TextBlock.TextProperty, ReciprocalBinding("SummaryText"));
        panel.Children.Add(summary);

        // Rotation player.
        var player = Named(scope, new WrapPanel(), "reciprocalPlayer");
        // The whole player row, with its button, slider and caption, is hidden while HasSequence
        // is false.
        player.Bind(Visual.IsVisibleProperty, ReciprocalBinding("HasSequence"));

        var play = Named(scope, new Button(), "reciprocalPlay");
        play.Bind(ContentControl.ContentProperty, ReciprocalBinding("PlayText"));
        play.Bind(Button.CommandProperty, ReciprocalBinding("PlayCommand"));
        play.Margin = new Thickness(0d, 0d, 8d, 4d);
        play.MinWidth = 64d;
        play.Classes.Add("secondary");
        ToolTip.SetTip(play, "Play or pause the rotation of the crystal about the axis normal to the beam and to the reflection, as in a rotating-crystal experiment: a point lights up while it crosses the Ewald sphere");
        player.Children.Add(play);

        var frameSlider = Named(scope, new Slider(), "reciprocalFrameSlider");
        frameSlider.Width = 200d;
        frameSlider.Minimum = 0d;
        // The range runs from 0 to LastFrameIndex. With snapping and a tick frequency of 1, the
        // value stays on whole frames, so a LastFrameIndex of 35 gives 36 positions.
        frameSlider.Bind(RangeBase.MaximumProperty, ReciprocalBinding("LastFrameIndex"));
        frameSlider.Bind(RangeBase.ValueProperty, ReciprocalBinding("FrameIndex"));
        frameSlider.IsSnapToTickEnabled = true;
        frameSlider.TickFrequency = 1d;
        frameSlider.SmallChange = 1d;
        // A large change of 1, like the small change, makes keyboard paging step one frame at a
        // time instead of jumping.
        frameSlider.LargeChange = 1d;
        frameSlider.Margin = new Thickness(0d, 0d, 8d, 4d);
        frameSlider.VerticalAlignment = VerticalAlignment.Center;
        AutomationProperties.SetName(frameSlider, "Rotation angle");
        ToolTip.SetTip(frameSlider, "Drag to go to a rotation angle");
        player.Children.Add(frameSlider);

        var frameCaption = Named(scope, new TextBlock(), "reciprocalFrameCaption");
        frameCaption.VerticalAlignment = VerticalAlignment.Center;
        frameCaption.Margin = new Thickness(0d, 0d, 0d, 4d);
        frameCaption.Bind(TextBlock.TextProperty, ReciprocalBinding("FrameCaption"));
        player.Children.Add(frameCaption);

        panel.Children.Add(player);

        var rotationNote = Named(scope, new TextBlock(), "reciprocalRotationNote");
        rotationNote.TextWrapping = TextWrapping.Wrap;
        rotationNote.Opacity = 0.7;
        rotationNote.Bind(TextBlock.TextProperty, ReciprocalBinding("RotationText"));
        // A second binding on the same path drives visibility, so the note line collapses whenever
        // RotationText is null or empty instead of leaving a blank gap.
        var rotationNoteVisible = ReciprocalBinding("RotationText");
        rotationNoteVisible.Converter = StringConverters.IsNotNullOrEmpty;
        rotationNote.Bind(Visual.IsVisibleProperty, rotationNoteVisible);
        panel.Children.Add(rotationNote);

        // 2θ of the powder sphere.
        var twoThetaField = new HeaderedContentControl();
        twoThetaField.Classes.Add("field");
        twoThetaField.Header = "2θ (°)";
        // The number box and the slider below both bind TwoTheta and TwoThetaMax, so either one
        // moves the other; the lower bound of 0 is fixed here, the upper comes from the model.
        var twoTheta = Named(scope, new NumericUpDown(), "reciprocalTwoTheta");
        // NumericUpDown works in decimal while the Slider below works in double. Both bind the
        // same TwoTheta path, so the binding converts between the two types.
        twoTheta.Minimum = 0m;
        twoTheta.Bind(NumericUpDown.MaximumProperty, ReciprocalBinding("TwoThetaMax"));
        // Each step changes the value by 0.1, while the format string shows two decimals, so
        // values typed or dragged in between remain visible.
        twoTheta.Increment = 0.1m;
        twoTheta.FormatString = "0.00";
        twoTheta.Bind(NumericUpDown.ValueProperty, ReciprocalBinding("TwoTheta"));
        ToolTip.SetTip(twoTheta, "The angle of the powder sphere and of the Debye-Scherrer ring. Default: the 2θ of the reflection");
        twoThetaField.Content = twoTheta;
        panel.Children.Add(twoThetaField);

        var twoThetaSlider = Named(scope, new Slider(), "reciprocalTwoThetaSlider");
        twoThetaSlider.Minimum = 0d;
        twoThetaSlider.Bind(RangeBase.MaximumProperty, ReciprocalBinding("TwoThetaMax"));
        twoThetaSlider.Bind(RangeBase.ValueProperty, ReciprocalBinding("TwoTheta"));
        AutomationProperties.SetName(twoThetaSlider, "2θ of the powder sphere");
        ToolTip.SetTip(twoThetaSlider, "Move to sweep the powder sphere through the reciprocal lattice");
        panel.Children.Add(twoThetaSlider);

        // This text is bound to ShellText and sits under the 2θ controls, so it appears after the
        // value it depends on.
        var shell = Named(scope, new TextBlock(), "reciprocalShell");
        shell.TextWrapping = TextWrapping.Wrap;
        shell.Bind(TextBlock.TextProperty, ReciprocalBinding("ShellText"));
        panel.Children.Add(shell);

        // The StackPanel is returned unwrapped, and BuildReciprocalPage places it inside a
        // ScrollViewer.
        return panel;
    }
}
