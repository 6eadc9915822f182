/*
 * Builds the whole view in code: a header with search and toolbar, then the library tree, a
 * splitter, the works tiles with their empty states and loading ring, and a details panel, with an
 * import-confirmation overlay over everything. Most bindings are relative paths resolved against
 * the view model set as DataContext. Static helpers build the repeated buttons, icons and styles,
 * and read resources from the running application.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Automation;
using Avalonia.Input;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using AvaloniaProgressRing;
using ReactiveUI;
using ReactiveUI.Avalonia;

using Brivirel.ViewModels.Library;
using Brivirel.CustomControls;

using FACommandBarSeparator = FluentAvalonia.UI.Controls.FACommandBarSeparator;

namespace Brivirel.Views.Library
{
    public partial class LibraryWorksView : UserControlViewModelInterface<LibraryWorksViewModel>
    {
        /// <summary>
        /// Read as a dynamic resource, so the accent brush follows theme changes in the active-text
        /// style and both progress rings.
        /// </summary>
        private const string AccentBrushKey = "Brivirel.Brush.Accent";

        /// <summary>
        /// Each of these is given a Name while it is built and is then registered under that name
        /// in the view's name scope.
        /// </summary>
        private Viewbox search_icon;
        private TextBox Search;
        private ToggleSwitch toggleSearchInFile;
        private Viewbox SearchCancel;
        private Button btBack;
        private Button btUp;
        private Button btLibraryHome;
        private Button btReload;
        private TreeDataGrid LibraryTree;
        private ListBox lboxWorks;

        /// <summary>
        /// The name scope is created only after every named control exists, then completed, so name
        /// lookups see the finished tree.
        /// </summary>
        private void InitializeComponent()
        {
            Name = "control";
            ((ResourceDictionary)Resources).AddDeferred("LibraryTreeNodeCell", BuildLibraryTreeNodeCell);

            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("active"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension(AccentBrushKey))
                }
            });

            var rootPanel = new Panel();
            Content = rootPanel;

            var mainGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(480, GridUnitType.Pixel) { MinWidth = 240 });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            rootPanel.Children.Add(mainGrid);

            // Header: search box on the right, toolbar filling the rest
            var header = new DockPanel();
            Grid.SetColumnSpan(header, 4);
            mainGrid.Children.Add(header);

            var searchGrid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                ColumnDefinitions = new ColumnDefinitions("*,16")
            };
            DockPanel.SetDock(searchGrid, Dock.Right);
            header.Children.Add(searchGrid);

            var searchFocusButton = new Button { HotKey = KeyGesture.Parse("F4"), IsVisible = false };
            searchFocusButton.Bind(Button.CommandProperty, new Binding(nameof(SearchGetFocus)) { Source = this });
            searchFocusButton.Classes.Add("secondary");
            searchGrid.Children.Add(searchFocusButton);

            search_icon = new Viewbox
            {
                Name = "search_icon",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Child = CreateIcon("icon_search")
            };
            Grid.SetColumn(search_icon, 1);
            search_icon.Bind(Layoutable.HeightProperty, new Binding("Width") { Source = search_icon });
            search_icon.Bind(Visual.IsVisibleProperty, new Binding("!SearchText.Length"));
            searchGrid.Children.Add(search_icon);

            var searchStack = new StackPanel();
            Grid.SetColumn(searchStack, 0);
            searchGrid.Children.Add(searchStack);

            Search = new TextBox
            {
                Name = "Search",
                Width = 200,
                Margin = new Thickness(0, 0, 4, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                PlaceholderText = "Search (Press F4)"
            };
            AutomationProperties.SetName(Search, "Search the Library");
            Search.Bind(TextBox.TextProperty, new Binding("SearchText"));

            var searchOptions = new DockPanel { HorizontalAlignment = HorizontalAlignment.Left };
            searchOptions.Bind(Layoutable.WidthProperty, new Binding("Width") { Source = Search });
            searchOptions.Bind(Layoutable.MarginProperty, new Binding("Margin") { Source = Search });

            var searchInFileLabel = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Search in file:"
            };
            DockPanel.SetDock(searchInFileLabel, Dock.Left);
            searchOptions.Children.Add(searchInFileLabel);

            toggleSearchInFile = new ToggleSwitch
            {
                Name = "toggleSearchInFile",
                MinWidth = 0,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                OffContent = "",
                OnContent = ""
            };
            DockPanel.SetDock(toggleSearchInFile, Dock.Right);
            toggleSearchInFile.Bind(ToggleButton.IsCheckedProperty, new Binding("SearchInFile"));
            searchOptions.Children.Add(toggleSearchInFile);

            Search.ContextFlyout = new Flyout { Placement = PlacementMode.Bottom, Content = searchOptions };
            searchStack.Children.Add(Search);

            var searchProgress = new ProgressBar { IsIndeterminate = true };
            searchProgress.Bind(Layoutable.WidthProperty, new Binding("Width") { Source = Search });
            searchProgress.Bind(Layoutable.MarginProperty, new Binding("Margin") { Source = Search });
            searchProgress.Bind(Visual.IsVisibleProperty, new Binding("IsSearchBusy"));
            searchStack.Children.Add(searchProgress);

            var cancelSearchButton = new Button
            {
                Padding = new Thickness(4),
                HotKey = KeyGesture.Parse("Escape"),
                Content = CreateIcon("icon_close")
            };
            cancelSearchButton.Classes.Add("subtle");
            cancelSearchButton.Bind(Button.CommandProperty, new Binding("SearchCancelCommand"));
            ToolTip.SetTip(cancelSearchButton, "Press Esc");
            AutomationProperties.SetName(cancelSearchButton, "Press Esc");

            SearchCancel = new Viewbox
            {
                Name = "SearchCancel",
                Margin = new Thickness(4),
                VerticalAlignment = VerticalAlignment.Top,
                Child = cancelSearchButton
            };
            Grid.SetColumn(SearchCancel, 1);
            SearchCancel.Bind(Layoutable.HeightProperty, new Binding("Width") { Source = SearchCancel });
            SearchCancel.Bind(Visual.IsVisibleProperty, new Binding("!!SearchText.Length"));
            searchGrid.Children.Add(SearchCancel);

            // Toolbar
            var toolbar = new WrapPanel();
            toolbar.Styles.Add(CreateToolbarButtonStyle());
            header.Children.Add(toolbar);

            btBack = CreateSubtleButton("BackCommand", "icon_arrow_left");
            btBack.Name = "btBack";
            AutomationProperties.SetName(btBack, "Back");
            ToolTip.SetShowOnDisabled(btBack, true);
            btBack.Bind(ToolTip.TipProperty, new Binding("BackToolTip"));
            toolbar.Children.Add(btBack);

            btUp = CreateSubtleButton("UpCommand", "icon_arrow_up");
            btUp.Name = "btUp";
            AutomationProperties.SetName(btUp, "Up one level");
            ToolTip.SetShowOnDisabled(btUp, true);
            btUp.Bind(ToolTip.TipProperty, new Binding("UpToolTip"));
            toolbar.Children.Add(btUp);

            btLibraryHome = CreateSubtleButton("HomeCommand", "icon_home");
            btLibraryHome.Name = "btLibraryHome";
            AutomationProperties.SetName(btLibraryHome, "Library home");
            ToolTip.SetShowOnDisabled(btLibraryHome, true);
            btLibraryHome.Bind(ToolTip.TipProperty, new Binding("HomeToolTip"));
            toolbar.Children.Add(btLibraryHome);

            toolbar.Children.Add(new FACommandBarSeparator());

            var propertiesToggle = new ToggleButton { Content = CreateIcon("icon_infofolder_fill") };
            propertiesToggle.Classes.Add("subtle");
            propertiesToggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsPropertiesShow") { Mode = BindingMode.TwoWay });
            ToolTip.SetTip(propertiesToggle, "Show/Hide the properties of selected entry");
            AutomationProperties.SetName(propertiesToggle, "Show/Hide the properties of selected entry");
            toolbar.Children.Add(propertiesToggle);

            toolbar.Children.Add(new FACommandBarSeparator());

            var newButton = CreateSubtleButton("AddCommand", "icon_new");
            newButton.Bind(AutomationProperties.NameProperty, new Binding("AddToolTip"));
            newButton.Bind(ToolTip.TipProperty, new Binding("AddToolTip"));
            toolbar.Children.Add(newButton);

            toolbar.Children.Add(new FACommandBarSeparator());

            var importButton = CreateSubtleButton("ImportCommand", "icon_import");
            ToolTip.SetTip(importButton, "Import library entries from a file");
            AutomationProperties.SetName(importButton, "Import library entries from a file");
            toolbar.Children.Add(importButton);

            var openFolderButton = CreateSubtleButton("OpenFolderCommand", "icon_folder_open");
            AutomationProperties.SetName(openFolderButton, "Open folder");
            ToolTip.SetTip(openFolderButton, "Open the folder of the selected experiment or work");
            toolbar.Children.Add(openFolderButton);

            toolbar.Children.Add(new FACommandBarSeparator());

            var reloadPanel = new Panel();
            toolbar.Children.Add(reloadPanel);

            btReload = CreateSubtleButton("ReloadCommand", "icon_reload");
            btReload.Name = "btReload";
            btReload.Bind(Visual.IsVisibleProperty, new Binding("IsReady"));
            ToolTip.SetTip(btReload, "Reload the Library");
            AutomationProperties.SetName(btReload, "Reload the Library");
            reloadPanel.Children.Add(btReload);

            var reloadRing = new ProgressRing
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            reloadRing.Bind(Layoutable.WidthProperty, new Binding("Width") { Source = btReload });
            reloadRing.Bind(Layoutable.HeightProperty, new Binding("Height") { Source = btReload });
            reloadRing.Bind(Layoutable.MarginProperty, new Binding("Margin") { Source = btReload });
            reloadRing.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(AccentBrushKey));
            reloadRing.Bind(ProgressRing.IsActiveProperty, new Binding("!IsReady"));
            reloadPanel.Children.Add(reloadRing);

            toolbar.Children.Add(new FACommandBarSeparator());

            var closeWorkButton = CreateSubtleButton("CloseWorkCommand", "icon_closefolder");
            closeWorkButton.Bind(InputElement.IsEnabledProperty, new Binding("WorkActive") { Converter = ObjectConverters.IsNotNull });
            ToolTip.SetTip(closeWorkButton, "Close the current work");
            AutomationProperties.SetName(closeWorkButton, "Close the current work");
            toolbar.Children.Add(closeWorkButton);

            // Library tree
            LibraryTree = new TreeDataGrid { Name = "LibraryTree", Margin = new Thickness(0, 8, 0, 0) };
            Grid.SetRow(LibraryTree, 1);
            Grid.SetColumn(LibraryTree, 0);
            AutomationProperties.SetName(LibraryTree, "Library tree");
            LibraryTree.AddHandler(InputElement.KeyDownEvent, OnOpenKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            LibraryTree.KeyBindings.Add(CreateKeyBinding("BeginRenameCommand", "F2", "tree"));

            var treeMenu = new MenuFlyout();

            var renameItem = new MenuItem { Header = "Rename", CommandParameter = "tree", InputGesture = KeyGesture.Parse("F2") };
            renameItem.Bind(MenuItem.CommandProperty, new Binding("BeginRenameCommand"));
            treeMenu.Items.Add(renameItem);

            var moveItem = new MenuItem { Header = "Move to..." };
            moveItem.Bind(MenuItem.CommandProperty, new Binding("MoveCommand"));
            treeMenu.Items.Add(moveItem);

            var openFolderItem = new MenuItem { Header = "Open folder" };
            openFolderItem.Bind(MenuItem.CommandProperty, new Binding("OpenFolderCommand"));
            treeMenu.Items.Add(openFolderItem);

            treeMenu.Items.Add(new Separator());

            var deleteItem = new MenuItem { Header = "Delete" };
            deleteItem.Bind(MenuItem.CommandProperty, new Binding("DeleteCommand"));
            treeMenu.Items.Add(deleteItem);

            LibraryTree.ContextFlyout = treeMenu;
            mainGrid.Children.Add(LibraryTree);

            var splitter = new GridSplitter
            {
                Width = 4,
                Margin = new Thickness(4, 8, 4, 0),
                ResizeDirection = GridResizeDirection.Columns
            };
            Grid.SetRow(splitter, 1);
            Grid.SetColumn(splitter, 1);
            mainGrid.Children.Add(splitter);

            // Works of the selected entry
            lboxWorks = new ListBox
            {
                Name = "lboxWorks",
                Margin = new Thickness(0, 8, 4, 0),
                SelectionMode = SelectionMode.Single,
                ItemsPanel = new FuncTemplate<Panel>(BuildWorksItemsPanel)
            };
            Grid.SetRow(lboxWorks, 1);
            Grid.SetColumn(lboxWorks, 2);
            lboxWorks.Bind(Visual.IsVisibleProperty, new Binding("IsSelectedReady"));
            lboxWorks.Bind(ItemsControl.ItemsSourceProperty, new Binding("TilesToShow") { Mode = BindingMode.OneWay });
            ScrollViewer.SetHorizontalScrollBarVisibility(lboxWorks, ScrollBarVisibility.Disabled);
            lboxWorks.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("TileSelected") { Mode = BindingMode.TwoWay });
            lboxWorks.AddHandler(InputElement.KeyDownEvent, OnOpenKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            lboxWorks.KeyBindings.Add(CreateKeyBinding("BeginRenameCommand", "F2", "card"));
            lboxWorks.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
            {
                Setters = { new Setter(Motion.SmoothOffsetProperty, true) }
            });
            mainGrid.Children.Add(lboxWorks);

            var noWorksState = new EmptyState
            {
                ButtonText = "New work",
                Text = "No works yet. Create your first work."
            };
            Grid.SetRow(noWorksState, 1);
            Grid.SetColumn(noWorksState, 2);
            noWorksState.Bind(EmptyState.CommandProperty, new Binding("NewWorkCommand"));
            noWorksState.SetValue(EmptyState.IconProperty, FindStaticResource("icon_bookstack"));
            noWorksState.Bind(Visual.IsVisibleProperty, new Binding("IsLibraryEmpty"));
            mainGrid.Children.Add(noWorksState);

            var noExperimentWorksState = new EmptyState
            {
                ButtonText = "New work",
                Text = "This experiment has no work yet."
            };
            Grid.SetRow(noExperimentWorksState, 1);
            Grid.SetColumn(noExperimentWorksState, 2);
            noExperimentWorksState.Bind(EmptyState.CommandProperty, new Binding("NewWorkCommand"));
            noExperimentWorksState.SetValue(EmptyState.IconProperty, FindStaticResource("icon_sin"));
            noExperimentWorksState.Bind(Visual.IsVisibleProperty, new Binding("IsExperimentEmpty"));
            mainGrid.Children.Add(noExperimentWorksState);

            var worksRing = new ProgressRing
            {
                Width = 150,
                Height = 150,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(worksRing, 1);
            Grid.SetColumn(worksRing, 2);
            worksRing.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(AccentBrushKey));
            worksRing.Bind(ProgressRing.IsActiveProperty, new Binding("!IsSelectedReady"));
            mainGrid.Children.Add(worksRing);

            // Details of the selected entry
            var detailsGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
            Grid.SetRow(detailsGrid, 1);
            Grid.SetColumn(detailsGrid, 3);
            detailsGrid.Bind(Visual.IsVisibleProperty, new Binding("EntrySelected") { Converter = ObjectConverters.IsNotNull });
            mainGrid.Children.Add(detailsGrid);

            var detailsToolbar = new WrapPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 16, 0, 8)
            };
            detailsToolbar.Styles.Add(CreateToolbarButtonStyle());
            detailsGrid.Children.Add(detailsToolbar);

            var openButton = new Button { Content = "Open" };
            AutomationProperties.SetName(openButton, "Open");
            openButton.Classes.Add("primary");
            openButton.Bind(Button.CommandProperty, new Binding("OpenCommand"));
            openButton.Bind(Visual.IsVisibleProperty, new Binding("IsWorkSelected"));
            ToolTip.SetShowOnDisabled(openButton, true);
            ToolTip.SetTip(openButton, "Open the selected work (Enter or double click). Unavailable when this work is already open.");
            detailsToolbar.Children.Add(openButton);

            var copyButton = CreateSubtleButton("CopyCommand", "icon_copy_fill");
            ToolTip.SetTip(copyButton, "Copy the selected entry");
            AutomationProperties.SetName(copyButton, "Copy the selected entry");
            detailsToolbar.Children.Add(copyButton);

            var moveButton = CreateSubtleButton("MoveCommand", "icon_move");
            ToolTip.SetTip(moveButton, "Move the selected entry to other parent");
            AutomationProperties.SetName(moveButton, "Move the selected entry to other parent");
            detailsToolbar.Children.Add(moveButton);

            var deleteButton = CreateSubtleButton("DeleteCommand", "icon_trash");
            ToolTip.SetTip(deleteButton, "Delete the selected entry");
            AutomationProperties.SetName(deleteButton, "Delete the selected entry");
            detailsToolbar.Children.Add(deleteButton);

            var exportButton = CreateSubtleButton("ExportCommand", "icon_export");
            ToolTip.SetTip(exportButton, "Export the selected entry");
            AutomationProperties.SetName(exportButton, "Export the selected entry");
            detailsToolbar.Children.Add(exportButton);

            var detailsContent = new TransitioningContentControl { PageTransition = new MotionPageTransition() };
            Grid.SetRow(detailsContent, 1);
            detailsContent.Bind(ContentControl.ContentProperty, new Binding("PropertiesToShow"));
            detailsGrid.Children.Add(detailsContent);

            // Overlay above the whole view
            var overlay = new ContentControl
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            overlay.Bind(ContentControl.ContentProperty, new Binding("ConfirmImport"));
            rootPanel.Children.Add(overlay);

            var nameScope = new NameScope();
            foreach (var named in new StyledElement[]
            {
                this, search_icon, Search, toggleSearchInFile, SearchCancel,
                btBack, btUp, btLibraryHome, btReload, LibraryTree, lboxWorks
            })
            {
                nameScope.Register(named.Name!, named);
            }
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// The binding goes through this control's DataContext, so the key binding follows whatever
        /// view model is assigned later rather than one captured now.
        /// </summary>
        /// <summary>
        /// The tree's name cell: the entry's title, or its inline rename box while the rename is open
        /// (the same pair the tiles show).
        /// </summary>
        private static object BuildLibraryTreeNodeCell(IServiceProvider? serviceProvider) =>
            new FuncDataTemplate<LibraryTreeNode>((node, nameScope) =>
            {
                // The title and the edit box share one Panel and are bound to opposite values of
                // TitleEdit.IsEditing, so only one of them shows at a time.
                var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
                title.Bind(TextBlock.TextProperty, new Binding("Model.Title"));
                title.Bind(Visual.IsVisibleProperty, new Binding("!TitleEdit.IsEditing"));
                var edit = new TextBox();
                edit.Bind(InlineEditBox.EditProperty, new Binding("TitleEdit"));
                edit.Bind(Visual.IsVisibleProperty, new Binding("TitleEdit.IsEditing"));
                edit.Bind(TextBox.TextProperty, new Binding("TitleEdit.Text"));
                return new Panel { Children = { title, edit } };
            });

        /// <summary>The works' tiles flow in rows that wrap at the list's width.</summary>
        private static Panel BuildWorksItemsPanel() => new WrapPanel();

        private KeyBinding CreateKeyBinding(string commandPath, string gesture, object? parameter = null)
        {
            var keyBinding = new KeyBinding { Gesture = KeyGesture.Parse(gesture) };
            // Distinguishes the tree's F2 ("tree") from the list's F2 ("card"), which both go to
            // BeginRenameCommand. When it is null, CommandParameter is left unset.
            if (parameter != null)
            {
                keyBinding.CommandParameter = parameter;
            }
            keyBinding.Bind(KeyBinding.CommandProperty, new Binding("DataContext." + commandPath) { Source = this });
            return keyBinding;
        }

        private static Button CreateSubtleButton(string commandPath, string iconKey)
        {
            var button = new Button { Content = CreateIcon(iconKey) };
            button.Classes.Add("subtle");
            // The path is relative, so the command resolves from whatever DataContext the button
            // inherits once it is placed in the tree.
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            return button;
        }

        private static Style CreateToolbarButtonStyle()
        {
            // Added to each toolbar's own Styles, so only buttons inside those two wrap panels get
            // the 4-pixel margin and centred content.
            return new Style(x => x.Is<Button>())
            {
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(4)),
                    new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                }
            };
        }

        private static PathIcon CreateIcon(string key)
        {
            var icon = new PathIcon();
            // An unknown key yields null, leaving the icon with no geometry.
            icon.SetValue(PathIcon.DataProperty, FindStaticResource(key));
            return icon;
        }

        private static object? FindStaticResource(string key)
        {
            var application = Application.Current;
            // The value is fetched once for the current theme variant and copied into the caller,
            // so a later theme switch does not update it.
            if (application != null && application.TryGetResource(key, application.ActualThemeVariant, out var value))
            {
                return value;
            }
            return null;
        }
    }
}
