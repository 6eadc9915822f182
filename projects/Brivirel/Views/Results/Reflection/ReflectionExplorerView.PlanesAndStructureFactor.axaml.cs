/*
 * Builds parts of the reflection explorer's visual tree in code rather than in markup. Each help
 * expander and its dimmed note, and the terms list, is registered in the supplied name scope so
 * that name lookups find it. The terms list binds to the Argand sub-object of the view's data
 * context, and each item gets a row made of a colored dot and a label.
 */
namespace Brivirel.Views.Results.Reflection;

using Brivirel.Business.Results.Diffraction.Xrd;
using Brivirel.ViewModels.Results.Reflection;
using Brivirel.ViewModels.Results.Structure;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using FluentAvalonia.Layout;
using Brivirel.Business.Results.Diffraction.Xrd.Structures;
using Brivirel.Converters;
using Viewer3D.Avalonia;
using System.Numerics;

/// <summary>
/// Interaction logic for ReflectionExplorerView.xaml
/// </summary>
public partial class ReflectionExplorerView : UserControl
{
    /// <summary>
    /// Loads the compiled markup into the given view, so the code-built parts can then be attached
    /// to what it creates.
    /// </summary>
    private static void InitializeComponent(ReflectionExplorerView view)
    {
        AvaloniaXamlLoader.Load(view);
    }

    /// <summary>
    /// Resource "RgbaBrushConverter" used by the term rows
    /// </summary>
    private static object CreateRgbaBrushConverter()
    {
        // Returns a new converter on every call, so no instance is shared between callers.
        return new RgbaBrushConverter();
    }

    private static Control CreateNameText()
    {
        var text = new TextBlock();
        // The binding path is relative to the data context, so the text stays empty until a
        // context with a Name is set.
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }

    private static Control CreatePlanesHelp(INameScope scope)
    {
        var help = new Expander
        {
            Name = "planesHelp",
            Header = "About this view",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Setting Name alone does not add a code-built control to a name scope, so registering is
        // needed for lookups by "planesHelp" to succeed.
        scope.Register("planesHelp", help);

        var note = new TextBlock { Name = "planesNote" };
        help.Content = note;
        scope.Register("planesNote", note);
        note.TextWrapping = TextWrapping.Wrap;
        note.Opacity = 0.7;
        note.Text = "The planes of the family cut the unit cells. Each atom is colored by its distance to the nearest plane, as a fraction of d: atoms on the planes scatter in phase. After Giacovazzo, Fundamentals of Crystallography, ch. 3.";

        return help;
    }

    private static Control CreateStructureFactorPanel(INameScope scope)
    {
        var panel = new StackPanel { Spacing = 8 };

        var help = new Expander { Name = "structureFactorHelp" };
        panel.Children.Add(help);
        scope.Register("structureFactorHelp", help);
        help.Header = "About this view";
        help.HorizontalAlignment = HorizontalAlignment.Stretch;

        var note = new TextBlock { Name = "structureFactorNote" };
        help.Content = note;
        scope.Register("structureFactorNote", note);
        note.TextWrapping = TextWrapping.Wrap;
        note.Opacity = 0.7;
        note.Text = "Each thin arrow is the scattering of one atom position, f exp(2πi h·x), put at the tip of the previous one; the thick arrow is their sum, F, and the intensity follows |F|². Real part across, imaginary part up. After Giacovazzo, Fundamentals of Crystallography, ch. 3.";

        var header = new TextBlock { Text = "Terms of F" };
        panel.Children.Add(header);
        header.Classes.Add("header");
        ToolTip.SetTip(header, "One term per atom of the cell, in the order of the arrows");

        var terms = new ListBox { Name = "terms" };
        panel.Children.Add(terms);
        scope.Register("terms", terms);
        // Both paths go through Argand, so the list stays empty while Argand or its Terms is null.
        terms.Bind(ItemsControl.ItemsSourceProperty, new Binding("Argand.Terms"));
        // SelectedIndex binds two-way by default, so picking a row writes its index back to
        // Argand.SelectedIndex, and a change there moves the selection.
        terms.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("Argand.SelectedIndex"));
        // Caps the list at 240 pixels, so a cell with many atoms scrolls inside the list instead
        // of growing the panel.
        terms.MaxHeight = 240;
        AutomationProperties.SetName(terms, "Terms of the structure factor");
        // The template ignores the item and scope arguments and builds a fresh row, whose bindings
        // resolve against that ArgandTerm.
        terms.ItemTemplate = new FuncDataTemplate<ArgandTerm>((_, _) => CreateTermRow());

        return panel;
    }

    private static Control CreateTermRow()
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        var swatch = new Ellipse
        {
            Width = 12,
            Height = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The term's Color goes through the converter to become the brush that fills the 12-by-12
        // dot.
        swatch.Bind(Shape.FillProperty, new Binding("Color") { Converter = new RgbaBrushConverter() });
        row.Children.Add(swatch);

        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(label);

        return row;
    }
}
