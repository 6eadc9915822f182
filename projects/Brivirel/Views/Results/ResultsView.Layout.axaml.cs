/*
 * Builds the whole results page in code: a root Panel with a three-column page (results tree,
 * splitter, content area) and an image stage laid over it. Nearly every control takes its state
 * from bindings to paths on the view's data context, such as Nodes, Indicators, FitChart,
 * SelectedDetail and ImageStage. BuildLayout does all of the building and uses CreateMenuItem,
 * CreateIndicator and FindIcon to make the repeated pieces. Named controls go into one NameScope,
 * which is attached to the view and completed only after every control is registered. The page
 * grid and the image stage bind their visibility to opposite values of ImageStage.IsOpen, so only
 * one of them is visible at a time.
 */
#pragma warning disable 1591

namespace Brivirel.Views.Results {
    using global::Avalonia;
    using global::Avalonia.Automation;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Metadata;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Controls.Shapes;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Data;
    using global::Avalonia.Data.Converters;
    using global::Avalonia.Input;
    using global::Avalonia.Interactivity;
    using global::Avalonia.Layout;
    using global::Avalonia.Markup.Xaml;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;
    using global::Avalonia.Markup.Xaml.Templates;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Imaging;
    using global::Avalonia.Styling;
    using global::Avalonia.VisualTree;
    using global::Avalonia.Automation.Peers;
    using global::Avalonia.Controls.Primitives.PopupPositioning;
    using global::Brivirel.CustomControls;
    using global::Brivirel.Local;
    using global::Brivirel.ViewModels.Diffractogram;
    using global::Brivirel.ViewModels.DiffractogramProcessing;
    using global::Brivirel.ViewModels.Files;
    using global::Brivirel.ViewModels.Library;
    using global::Brivirel.ViewModels.Results;
    using global::Brivirel.ViewModels.Tools;
    using global::Brivirel.ViewModels.Works;
    
    
    /// <summary>
    /// A user control with a corresponding view model instance
    /// </summary>
    public partial class ResultsView : UserControlViewModelInterface<ResultsViewModel> {
        /// <summary>
        /// Takes a fully constructed view and fills in its resources, styles and content, so it is
        /// meant to run once per view. The service provider is passed only to XamlClosure_69, which
        /// builds the converter resource and the tree item template.
        /// </summary>
        private static void BuildLayout(global::System.IServiceProvider? serviceProvider, global::Brivirel.Views.Results.ResultsView view) {
            // Names are collected here and become resolvable from the view only once SetNameScope
            // runs at the end of this method.
            var nameScope = new NameScope();

            // Leaves 8 on the left and top and nothing on the right and bottom, so the content
            // runs to the right and bottom edges.
            view.Margin = new Thickness(8, 8, 0, 0);
            // Registered on the view itself so that any control below it can resolve the key
            // through normal resource lookup.
            view.Resources.Add("HexBrushConverter", XamlClosure_69.Build_1(serviceProvider));

            // Matches only TextBlocks that are direct children of a TabItem. Because the font size
            // is a dynamic resource, it changes when the resource changes.
            view.Styles.Add(new Style(x => x.OfType<TabItem>().Child().OfType<TextBlock>()) {
                Setters = {
                    new Setter(TextBlock.FontSizeProperty, new DynamicResourceExtension("Brivirel.Font.Subtitle")),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });
            // Binds every tree item's IsExpanded both ways to IsExpanded on that item's node.
            // Expanding or collapsing an item in the UI writes back to the node, and setting the
            // node's value opens or closes the item. The Name("resultsTree") part limits this to
            // the tree registered below.
            view.Styles.Add(new Style(x => x.OfType<TreeView>().Name("resultsTree").Descendant().OfType<TreeViewItem>()) {
                Setters = {
                    new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay }),
                }
            });

            // A Panel draws its children on top of each other, which is how imageStage can cover
            // pageGrid later.
            var root = new Panel();
            view.Content = root;

            // Page with the results tree on the left and the result content on the right
            var pageGrid = new Grid {
                Name = "pageGrid",
                ColumnDefinitions = new ColumnDefinitions("240,Auto,*"),
            };
            nameScope.Register("pageGrid", pageGrid);
            pageGrid.Bind(Visual.IsVisibleProperty, new Binding("!ImageStage.IsOpen"));
            // The columns "240,Auto,*" give the tree a starting width of 240, size the middle
            // column to the 4-wide splitter, and give the content whatever width remains.
            root.Children.Add(pageGrid);

            // Rows "*,Auto": the tree takes all the height that the export button, sized to its
            // content, does not use.
            var treeColumn = new Grid {
                Name = "treeColumn",
                RowDefinitions = new RowDefinitions("*,Auto"),
            };
            nameScope.Register("treeColumn", treeColumn);
            Grid.SetColumn(treeColumn, 0);
            pageGrid.Children.Add(treeColumn);

            // Opens upward from the button's top edge, which suits a button that sits in the
            // bottom row of its column.
            var exportMenu = new global::FluentAvalonia.UI.Controls.FAMenuFlyout {
                Placement = PlacementMode.TopEdgeAlignedLeft,
            };
            exportMenu.Items.Add(CreateMenuItem("Write results to text file", "WriteTextCommand", "icon_writetext"));
            exportMenu.Items.Add(CreateMenuItem("Write crystallographic phases to CIF files", "WriteCifCommand", "icon_pen"));
            // The tip text is bound, so the view model can change what it says. ShowOnDisabled
            // keeps the tip visible while the item is disabled, for example when its command
            // cannot execute.
            var spreadsheetItem = CreateMenuItem("Export spreadsheet (.xlsx)", "ExportSpreadsheetCommand", "icon_layout");
            spreadsheetItem.Bind(ToolTip.TipProperty, new Binding("ExportSpreadsheetTip"));
            ToolTip.SetShowOnDisabled(spreadsheetItem, true);
            exportMenu.Items.Add(spreadsheetItem);
            var reportItem = CreateMenuItem("Export report (.pdf)", "ExportReportCommand", "icon_document_other");
            reportItem.Bind(ToolTip.TipProperty, new Binding("ExportReportTip"));
            ToolTip.SetShowOnDisabled(reportItem, true);
            exportMenu.Items.Add(reportItem);
            // Separates the folder action from the file-writing actions above it.
            exportMenu.Items.Add(new global::FluentAvalonia.UI.Controls.FAMenuFlyoutSeparator());
            exportMenu.Items.Add(CreateMenuItem("Open folder", "OpenFolderCommand", "icon_folder_open"));

            // The button face is an icon and a label spaced 8 apart in a row.
            var exportContent = new StackPanel {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            exportContent.Children.Add(new PathIcon {
                Data = FindIcon("icon_export"),
                Width = 16,
                Height = 16,
            });
            exportContent.Children.Add(new TextBlock {
                Text = "Export",
                VerticalAlignment = VerticalAlignment.Center,
            });

            // A DropDownButton opens its Flyout when clicked, so this button has no command of its
            // own. Stretch makes it as wide as the tree column.
            var exportButton = new DropDownButton {
                Name = "exportButton",
                Margin = new Thickness(0, 4, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Flyout = exportMenu,
                Content = exportContent,
            };
            nameScope.Register("exportButton", exportButton);
            Grid.SetRow(exportButton, 1);
            // A fixed tooltip, unlike the bound tips on the menu items.
            ToolTip.SetTip(exportButton, "Write the results to files in the work folder.");
            treeColumn.Children.Add(exportButton);

            // The template applies to ResultsTreeNode items and builds every item's control from
            // Build_2 without using the node or scope arguments, so the item's content comes from
            // bindings inside that control. node.Children supplies each level, so the tree is as
            // deep as the Children chain.
            var resultsTree = new TreeView {
                Name = "resultsTree",
                ItemTemplate = new FuncTreeDataTemplate<ResultsTreeNode>(
                    (node, scope) => (Control)XamlClosure_69.Build_2(serviceProvider)!,
                    node => node.Children),
            };
            nameScope.Register("resultsTree", resultsTree);
            Grid.SetRow(resultsTree, 0);
            resultsTree.Bind(ItemsControl.ItemsSourceProperty, new Binding("Nodes"));
            // Two-way, so a click in the tree sets SelectedNode, and setting SelectedNode in code
            // moves the tree's selection.
            resultsTree.Bind(TreeView.SelectedItemProperty, new Binding("SelectedNode") { Mode = BindingMode.TwoWay });
            treeColumn.Children.Add(resultsTree);

            // Placed in the Auto column between the tree and the content, so dragging it resizes
            // those two columns.
            var treeSplitter = new GridSplitter {
                ResizeDirection = GridResizeDirection.Columns,
                Width = 4,
            };
            Grid.SetColumn(treeSplitter, 1);
            pageGrid.Children.Add(treeSplitter);

            // Rows 0 to 3 size to their content (indicators, progress band, fit chart, chart
            // splitter), and row 4 takes the remaining height for the result content.
            var contentGrid = new Grid {
                Name = "contentGrid",
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*,Auto"),
            };
            nameScope.Register("contentGrid", contentGrid);
            Grid.SetColumn(contentGrid, 2);
            pageGrid.Children.Add(contentGrid);

            // Fit quality figures
            var indicatorsStrip = new WrapPanel {
                Name = "indicatorsStrip",
                Margin = new Thickness(0, 0, 0, 4),
            };
            nameScope.Register("indicatorsStrip", indicatorsStrip);
            Grid.SetRow(indicatorsStrip, 0);
            // Hides the whole strip while Indicators is null, so the bindings inside it, all of
            // which read through Indicators, have nothing to show.
            indicatorsStrip.Bind(Visual.IsVisibleProperty, new Binding("Indicators") { Converter = ObjectConverters.IsNotNull });
            // These styles are scoped to the strip and target the StackPanels made by
            // CreateIndicator, which carry the "indicator" class. Each panel is a horizontal row
            // with a 12 gap to the next one.
            indicatorsStrip.Styles.Add(new Style(x => x.OfType<StackPanel>().Class("indicator")) {
                Setters = {
                    new Setter(StackPanel.OrientationProperty, Orientation.Horizontal),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 12, 0)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });
            indicatorsStrip.Styles.Add(new Style(x => x.OfType<StackPanel>().Class("indicator").Child().OfType<TextBlock>()) {
                Setters = {
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });
            // Dims the label to 0.7 opacity and leaves 4 between the label and its number.
            indicatorsStrip.Styles.Add(new Style(x => x.OfType<StackPanel>().Class("indicator").Child().OfType<TextBlock>().Class("name")) {
                Setters = {
                    new Setter(Visual.OpacityProperty, 0.7),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 4, 0)),
                }
            });
            // Makes the number stand out from the dimmed label.
            indicatorsStrip.Styles.Add(new Style(x => x.OfType<StackPanel>().Class("indicator").Child().OfType<TextBlock>().Class("number")) {
                Setters = {
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                }
            });
            // Each call passes the label, the property whose Description becomes the tooltip, and
            // the property that holds the display text. For example, "Rwp" binds its tip to
            // Indicators.Rwp.Description and its number to Indicators.RwpText. An indicator whose
            // text is null or empty is hidden, so it takes no space in the wrap panel.
            indicatorsStrip.Children.Add(CreateIndicator("χ²", "ChiSquare", "ChiSquareText"));
            indicatorsStrip.Children.Add(CreateIndicator("Rwp", "Rwp", "RwpText"));
            indicatorsStrip.Children.Add(CreateIndicator("Rexp", "Rexp", "RexpText"));
            indicatorsStrip.Children.Add(CreateIndicator("Rp", "Rp", "RpText"));
            indicatorsStrip.Children.Add(CreateIndicator("GoF", "GoodnessOfFit", "GoodnessOfFitText"));
            // The labels note the expected value for these two statistics.
            indicatorsStrip.Children.Add(CreateIndicator("Durbin-Watson (exp. 2)", "DurbinWatson", "DurbinWatsonText"));
            indicatorsStrip.Children.Add(CreateIndicator("AR(1) factor (exp. 1)", "ArFactor", "ArFactorText"));

            // Built by hand rather than through CreateIndicator, so it does not have the indicator
            // class. Its 12 right margin and SemiBold weight repeat the indicator spacing and the
            // number weight directly.
            var correctedEsdText = new TextBlock {
                Text = "corrected esd",
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold,
            };
            correctedEsdText.Bind(ToolTip.TipProperty, new Binding("Indicators.EsdCorrectionTip"));
            // Shown only when the indicators report that the esd was corrected. The tooltip
            // explains the correction.
            correctedEsdText.Bind(Visual.IsVisibleProperty, new Binding("Indicators.IsEsdCorrected"));
            indicatorsStrip.Children.Add(correctedEsdText);

            // The button's text, its visibility and the command it runs all come from the view
            // model, so it appears only when HasFindings is true.
            var findingsButton = new Button {
                Name = "findingsButton",
                VerticalAlignment = VerticalAlignment.Center,
            };
            nameScope.Register("findingsButton", findingsButton);
            findingsButton.Bind(ContentControl.ContentProperty, new Binding("Indicators.FindingsText"));
            findingsButton.Bind(Button.CommandProperty, new Binding("ShowFindingsCommand"));
            ToolTip.SetTip(findingsButton, "Open the plausibility findings.");
            findingsButton.Bind(Visual.IsVisibleProperty, new Binding("Indicators.HasFindings"));
            findingsButton.Classes.Add("secondary");
            indicatorsStrip.Children.Add(findingsButton);
            contentGrid.Children.Add(indicatorsStrip);

            // Progress band while results are generated
            var generatingResultsBand = new StackPanel {
                Name = "generatingResultsBand",
                Margin = new Thickness(0, 4, 0, 4),
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            nameScope.Register("generatingResultsBand", generatingResultsBand);
            Grid.SetRow(generatingResultsBand, 1);
            generatingResultsBand.Bind(Visual.IsVisibleProperty, new Binding("IsGeneratingResults"));

            var generatingResultsRing = new global::AvaloniaProgressRing.ProgressRing {
                Name = "generatingResultsRing",
                Width = 16,
                Height = 16,
                VerticalAlignment = VerticalAlignment.Center,
            };
            nameScope.Register("generatingResultsRing", generatingResultsRing);
            // A dynamic resource, so the ring's color follows the accent brush if the resource is
            // replaced.
            generatingResultsRing.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Brivirel.Brush.Accent"));
            // Uses the same source as the band's visibility, so the ring spins only while it is
            // shown.
            generatingResultsRing.Bind(global::AvaloniaProgressRing.ProgressRing.IsActiveProperty, new Binding("IsGeneratingResults"));
            generatingResultsBand.Children.Add(generatingResultsRing);

            var generatingResultsText = new TextBlock {
                Name = "generatingResultsText",
                Text = "Generating results",
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.8,
            };
            nameScope.Register("generatingResultsText", generatingResultsText);
            generatingResultsBand.Children.Add(generatingResultsText);
            contentGrid.Children.Add(generatingResultsBand);

            // Observed, calculated and difference curves
            var fitChartPanel = new Panel {
                Name = "fitChartPanel",
            };
            nameScope.Register("fitChartPanel", fitChartPanel);
            Grid.SetRow(fitChartPanel, 2);
            fitChartPanel.Bind(Visual.IsVisibleProperty, new Binding("FitChart.IsAvailable"));

            // A zero animation speed redraws changes immediately. The zoom mode allows panning on
            // both axes and nothing else, and the built-in tooltip is turned off.
            var fitChart = new SyncedCartesianChart {
                Name = "fitChart",
                AnimationsSpeed = global::System.TimeSpan.Zero,
                ZoomMode = global::LiveChartsCore.Measure.ZoomAndPanMode.PanX | global::LiveChartsCore.Measure.ZoomAndPanMode.PanY,
                LegendPosition = global::LiveChartsCore.Measure.LegendPosition.Top,
                TooltipPosition = global::LiveChartsCore.Measure.TooltipPosition.Hidden,
            };
            nameScope.Register("fitChart", fitChart);
            fitChart.Bind(SyncedCartesianChart.SeriesProperty, new Binding("FitChart.Series"));
            // OneTime reads the axis collections only when the binding first resolves. If FitChart
            // later puts new axis objects in these properties, the chart does not pick them up,
            // although changes made to the objects it already holds still apply.
            fitChart.Bind(SyncedCartesianChart.XAxesProperty, new Binding("FitChart.XAxes") { Mode = BindingMode.OneTime });
            fitChart.Bind(SyncedCartesianChart.YAxesProperty, new Binding("FitChart.YAxes") { Mode = BindingMode.OneTime });
            fitChart.Bind(SyncedCartesianChart.SyncContextProperty, new Binding("FitChart.SyncContext"));
            fitChart.Bind(SyncedCartesianChart.LegendTextPaintProperty, new Binding("FitChart.LegendTextPaint"));
            fitChart.Bind(Visual.IsVisibleProperty, new Binding("FitChart.IsChartVisible"));
            fitChartPanel.Children.Add(fitChart);

            // Sits in the same Panel as the chart and is aligned top-left, so it is drawn over the
            // chart's top-left corner.
            var fitChartButtonBar = new StackPanel {
                Name = "fitChartButtonBar",
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            nameScope.Register("fitChartButtonBar", fitChartButtonBar);

            var fitChartToggle = new ToggleButton {
                Name = "fitChartToggle",
                Content = "Fit chart",
            };
            nameScope.Register("fitChartToggle", fitChartToggle);
            // IsChecked binds two-way by default, so clicking the toggle writes
            // FitChart.ShowChart.
            fitChartToggle.Bind(ToggleButton.IsCheckedProperty, new Binding("FitChart.ShowChart"));
            ToolTip.SetTip(fitChartToggle, "Show or hide the observed, calculated and difference curves.");
            fitChartToggle.Classes.Add("secondary");
            fitChartButtonBar.Children.Add(fitChartToggle);

            var fitChartStatusText = new TextBlock {
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.7,
            };
            fitChartStatusText.Bind(TextBlock.TextProperty, new Binding("FitChart.StatusText"));
            fitChartButtonBar.Children.Add(fitChartStatusText);
            fitChartPanel.Children.Add(fitChartButtonBar);
            contentGrid.Children.Add(fitChartPanel);

            // Row 3, between the chart and the content. It is hidden together with the chart so
            // there is no drag handle when there is no chart to resize.
            var fitChartSplitter = new GridSplitter {
                Name = "fitChartSplitter",
                ResizeDirection = GridResizeDirection.Rows,
                Height = 4,
            };
            nameScope.Register("fitChartSplitter", fitChartSplitter);
            Grid.SetRow(fitChartSplitter, 3);
            fitChartSplitter.Bind(Visual.IsVisibleProperty, new Binding("FitChart.IsChartVisible"));
            contentGrid.Children.Add(fitChartSplitter);

            // Status messages in place of the result content
            var statusPanel = new Panel();
            Grid.SetRow(statusPanel, 4);

            // The message text is fixed, and the view model only controls when it appears.
            var resultsPassFailedText = new TextBlock {
                Name = "resultsPassFailedText",
                Margin = new Thickness(0, 12, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.8,
                Text = "No results: the results pass failed for the last run. The calculation and its chart are still valid.",
            };
            nameScope.Register("resultsPassFailedText", resultsPassFailedText);
            resultsPassFailedText.Bind(Visual.IsVisibleProperty, new Binding("ResultsPassFailed"));
            statusPanel.Children.Add(resultsPassFailedText);

            // Shows an empty-state message with a Run button bound to RunCommand while
            // ShowEmptyState is true.
            var resultsEmptyState = new EmptyState {
                Name = "resultsEmptyState",
                ButtonText = "Run",
            };
            nameScope.Register("resultsEmptyState", resultsEmptyState);
            resultsEmptyState.Bind(EmptyState.CommandProperty, new Binding("RunCommand"));
            // Set with SetValue because the icon comes from a resource lookup, and it may be null
            // if the key is not found.
            resultsEmptyState.SetValue(EmptyState.IconProperty, FindIcon("icon_play"));
            resultsEmptyState.Bind(Visual.IsVisibleProperty, new Binding("ShowEmptyState"));
            resultsEmptyState.Text = "No results yet. Run the model to see them here.";
            statusPanel.Children.Add(resultsEmptyState);

            // A large ring centered in the content area, separate from the small ring in the
            // progress band and driven by IsLoadingResults instead of IsGeneratingResults.
            var resultsLoadingRing = new global::AvaloniaProgressRing.ProgressRing {
                Name = "resultsLoadingRing",
                Width = 50,
                Height = 50,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            nameScope.Register("resultsLoadingRing", resultsLoadingRing);
            resultsLoadingRing.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Brivirel.Brush.Accent"));
            // The ring shows no text, so the automation name and the tooltip give it a readable
            // label.
            AutomationProperties.SetName(resultsLoadingRing, "Generating results");
            ToolTip.SetTip(resultsLoadingRing, "Generating results");
            resultsLoadingRing.Bind(global::AvaloniaProgressRing.ProgressRing.IsActiveProperty, new Binding("IsLoadingResults"));
            resultsLoadingRing.Bind(Visual.IsVisibleProperty, new Binding("IsLoadingResults"));
            statusPanel.Children.Add(resultsLoadingRing);
            contentGrid.Children.Add(statusPanel);

            var detailContent = new ContentControl();
            Grid.SetRow(detailContent, 4);
            // OneWay, so the content only shows the selected detail and never writes back to it.
            detailContent.Bind(ContentControl.ContentProperty, new Binding("SelectedDetail") { Mode = BindingMode.OneWay });
            // Hidden while SelectedDetail is null, so the status panel underneath can be seen.
            detailContent.Bind(Visual.IsVisibleProperty, new Binding("SelectedDetail") { Converter = ObjectConverters.IsNotNull });
            contentGrid.Children.Add(detailContent);

            // Full-size image view over the page
            var imageStage = new ContentControl {
                Name = "imageStage",
            };
            nameScope.Register("imageStage", imageStage);
            imageStage.Bind(ContentControl.ContentProperty, new Binding("ImageStage"));
            imageStage.Bind(Visual.IsVisibleProperty, new Binding("ImageStage.IsOpen"));
            root.Children.Add(imageStage);

            // Attaches the scope only after every Register call so that named lookups through the
            // view see the full set. Complete then marks the scope as finished.
            NameScope.SetNameScope(view, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Creates one export menu entry with its label, a path icon found under iconKey, and a
        /// command bound by name. For example, ("Open folder", "OpenFolderCommand",
        /// "icon_folder_open") binds the item to OpenFolderCommand on its data context.
        /// </summary>
        private static global::FluentAvalonia.UI.Controls.FAMenuFlyoutItem CreateMenuItem(string text, string commandPath, string iconKey) {
            var item = new global::FluentAvalonia.UI.Controls.FAMenuFlyoutItem {
                Text = text,
                IconSource = new global::FluentAvalonia.UI.Controls.FAPathIconSource {
                    Data = FindIcon(iconKey),
                },
            };
            // The command is bound by path instead of being passed in, so it is resolved against
            // the data context whenever that changes.
            item.Bind(global::FluentAvalonia.UI.Controls.FAMenuFlyoutItem.CommandProperty, new Binding(commandPath));
            return item;
        }

        /// <summary>
        /// Creates one fit-quality entry: a horizontal label and number pair that the strip styles
        /// find through the "indicator", "name" and "number" classes.
        /// </summary>
        private static StackPanel CreateIndicator(string name, string tipProperty, string valueProperty) {
            var indicator = new StackPanel();
            indicator.Classes.Add("indicator");
            // The tooltip reads a Description from the object at Indicators.<tipProperty>, which
            // is a different property from the text shown in the number.
            indicator.Bind(ToolTip.TipProperty, new Binding("Indicators." + tipProperty + ".Description"));
            // Hides the whole entry, label included, when its text is null or empty, so statistics
            // without a value do not appear at all.
            indicator.Bind(Visual.IsVisibleProperty, new Binding("Indicators." + valueProperty) { Converter = StringConverters.IsNotNullOrEmpty });

            var nameText = new TextBlock {
                Text = name,
            };
            nameText.Classes.Add("name");
            indicator.Children.Add(nameText);

            var numberText = new TextBlock();
            numberText.Classes.Add("number");
            numberText.Bind(TextBlock.TextProperty, new Binding("Indicators." + valueProperty));
            indicator.Children.Add(numberText);
            return indicator;
        }

        /// <summary>
        /// Looks up the key in the current application's resources. It returns null when there is
        /// no current application or when the value found is not a Geometry, and a null Data makes
        /// the icon draw nothing.
        /// </summary>
        private static Geometry? FindIcon(string key) {
            return Application.Current?.FindResource(key) as Geometry;
        }
    }
}
#pragma warning restore 1591
