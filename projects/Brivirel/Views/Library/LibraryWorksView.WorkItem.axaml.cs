/*
 * Builds the visual for one work in the library list and the panel that lays those items out. Each
 * row is a DockPanel whose relative bindings resolve against the work item in its inherited
 * DataContext. Kind icons and an open-state icon dock left, and the name area fills the rest. In
 * the name area, a title and an edit box swap visibility on the rename state.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Library;

namespace Brivirel.Views.Library;

public partial class LibraryWorksView : UserControlViewModelInterface<LibraryWorksViewModel>
{
	/// <summary>
	/// The title is registered in the caller's name scope under "nodeTitle" so it can be found by
	/// name within that scope.
	/// </summary>
	private Control BuildWorkItem(INameScope nameScope)
	{
		var root = new DockPanel();
		root.Bind(ToolTip.TipProperty, new Binding("Name"));

		var kindPanel = new Panel();
		root.Children.Add(kindPanel);
		kindPanel.Margin = new Thickness(0, 0, 8, 0);
		kindPanel.VerticalAlignment = VerticalAlignment.Center;
		// Left-docked children stack in the order added, so the kind icons come before the open
		// icon, and the last child, namePanel, takes the remaining width.
		DockPanel.SetDock(kindPanel, Dock.Left);
		kindPanel.Bind(ToolTip.TipProperty, new Binding("KindDescription"));
		// The three icons share one Panel cell, and their bound flags decide which of them show.
		kindPanel.Children.Add(CreateKindIcon("icon_bookstack", "IsBook"));
		kindPanel.Children.Add(CreateKindIcon("icon_pattern", "IsPattern"));
		kindPanel.Children.Add(CreateKindIcon("icon_sin", "IsPelrenia"));

		var openIcon = new PathIcon();
		root.Children.Add(openIcon);
		openIcon.Classes.Add("row");
		openIcon.Margin = new Thickness(0, 0, 8, 0);
		openIcon.VerticalAlignment = VerticalAlignment.Center;
		DockPanel.SetDock(openIcon, Dock.Left);
		AutomationProperties.SetName(openIcon, "Open work");
		openIcon.Data = this.FindResource("icon_folder_open") as Geometry;
		// A resource observable, unlike a one-time lookup, updates the brush when the resource
		// changes.
		openIcon.Bind(TemplatedControl.ForegroundProperty, openIcon.GetResourceObservable("Brivirel.Brush.Accent"));
		openIcon.Bind(Visual.IsVisibleProperty, new Binding("IsOpen"));
		ToolTip.SetTip(openIcon, "This work is open");

		var namePanel = new Panel();
		root.Children.Add(namePanel);

		var title = new TextBlock();
		namePanel.Children.Add(title);
		title.Name = "nodeTitle";
		nameScope.Register("nodeTitle", title);
		title.VerticalAlignment = VerticalAlignment.Center;
		title.BindClass("active", new Binding("IsOpen"), null);
		// The "!" negates the flag, so exactly one of title and nameBox is visible.
		title.Bind(Visual.IsVisibleProperty, new Binding("!Rename.IsEditing"));
		title.Bind(TextBlock.TextProperty, new Binding("Name"));
		title.TextTrimming = TextTrimming.CharacterEllipsis;

		var nameBox = new TextBox();
		namePanel.Children.Add(nameBox);
		nameBox.Bind(InlineEditBox.EditProperty, new Binding("Rename"));
		AutomationProperties.SetName(nameBox, "Name");
		nameBox.Bind(Visual.IsVisibleProperty, new Binding("Rename.IsEditing"));
		nameBox.Bind(TextBox.TextProperty, new Binding("Rename.Text"));
		ToolTip.SetTip(nameBox, "Enter keeps the name, Escape undoes it");

		return root;
	}

	private PathIcon CreateKindIcon(string iconKey, string visibilityPath)
	{
		var icon = new PathIcon();
		icon.Classes.Add("row");
		// Yields null if the key is missing or the resource isn't a Geometry.
		icon.Data = this.FindResource(iconKey) as Geometry;
		icon.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
		return icon;
	}

	private static Panel BuildItemsPanel()
	{
		return new WrapPanel();
	}
}
