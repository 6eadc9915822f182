/*
 * Builds in code the structure factor panel of the reflection explorer: a header row over two
 * side-by-side views, an Argand diagram on the left and a 3D unit-cell viewer on the right. Both
 * views get their data through bindings resolved against the DataContext that the returned grid
 * inherits.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Brivirel.CustomControls;
using Viewer3D.Avalonia;

namespace Brivirel.Views.Results.Reflection;

public partial class ReflectionExplorerView : UserControl
{
	private static Control BuildStructureFactorPanel()
	{
		// Two equal star columns share the width around a fixed 16-unit gap column; the Auto row
		// fits the headers and the star row gives the rest of the height to the views.
		var grid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("*,16,*"),
			RowDefinitions = new RowDefinitions("Auto,*")
		};

		// Controls built in code get no XAML name scope, so this one lets the names registered
		// below be found by lookups within the grid.
		var nameScope = new NameScope();
		NameScope.SetNameScope(grid, nameScope);

		// With no row or column set, this header sits at row 0, column 0, above the diagram.
		var structureFactorHeader = new TextBlock { Text = "Structure factor" };
		structureFactorHeader.Classes.Add("header");
		grid.Children.Add(structureFactorHeader);

		var argand = new ArgandDiagramControl
		{
			Name = "argand",
			MinHeight = 240,
			Margin = new Thickness(0, 4, 0, 0)
		};
		grid.Children.Add(argand);
		nameScope.Register("argand", argand);
		Grid.SetRow(argand, 1);
		argand.Bind(ArgandDiagramControl.DiagramProperty, new Binding("Explorer.ArgandDiagram"));
		argand.Bind(ArgandDiagramControl.SelectedIndexProperty, new Binding("Explorer.SelectedTermIndex"));
		// The brush follows the resource observable, so it is set again whenever the resource
		// resolves to a new value, as on a theme change.
		argand.Bind(ArgandDiagramControl.AxisBrushProperty, argand.GetResourceObservable("Brivirel.Brush.TextMuted"));
		argand.Bind(ArgandDiagramControl.ResultantBrushProperty, argand.GetResourceObservable("Brivirel.Brush.Accent"));
		AutomationProperties.SetName(argand, "Argand diagram of the structure factor");
		ToolTip.SetTip(argand, "Click an arrow to circle its atom in the unit cells. Each arrow has the color of the distance of its atom to the nearest plane.");

		var termAtomHeader = new TextBlock { Text = "Atom of the term" };
		grid.Children.Add(termAtomHeader);
		Grid.SetColumn(termAtomHeader, 2);
		termAtomHeader.Classes.Add("header");
		ToolTip.SetTip(termAtomHeader, "Pick an arrow or a term: every copy of its atom in the unit cells is circled, over the planes of the family.");

		var termAtomsViewer = new Viewer3DControl
		{
			Name = "termAtomsViewer",
			MinHeight = 240,
			Margin = new Thickness(0, 4, 0, 0)
		};
		grid.Children.Add(termAtomsViewer);
		nameScope.Register("termAtomsViewer", termAtomsViewer);
		Grid.SetRow(termAtomsViewer, 1);
		Grid.SetColumn(termAtomsViewer, 2);
		termAtomsViewer.Bind(Viewer3DControl.SceneProperty, new Binding("Explorer.TermAtoms.Scene"));
		termAtomsViewer.Bind(Viewer3DControl.LowDetailSceneProperty, new Binding("Explorer.TermAtoms.LowDetailScene"));
		termAtomsViewer.Bind(Viewer3DControl.CameraProperty, new Binding("Explorer.TermAtoms.Camera"));
		termAtomsViewer.Bind(Viewer3DControl.AxisDirectionsProperty, new Binding("Explorer.TermAtoms.AxisDirections"));
		AutomationProperties.SetName(termAtomsViewer, "Unit cells with the atom of the picked term circled");
		ToolTip.SetTip(termAtomsViewer, "Drag to rotate, wheel to zoom, right drag to pan");

		return grid;
	}
}
