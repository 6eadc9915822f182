/*
 * Builds the gain map results page in code: a toolbar with calculate, stop and a two-theta window,
 * a message and summary, and two tabs with chart panes, plus a gain-by-region table. Every binding
 * except the gain map rows' compiled paths goes by name through the DataContext. When the view
 * model changes, the view moves its focus-change handlers to the new model, attaches export
 * flyouts and chart image sources, rebinds the detach windows and redoes the layout. In focus mode
 * a pane leaves its tab for the focus host, which shares the root grid cell with the page and
 * replaces it on screen; Escape leaves focus mode.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Avalonia;

using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results
{
    public partial class ResultsGainMapView : UserControl
    {
        /// <summary>
        /// The focus host shares the root grid cell with pageGrid and starts hidden.
        /// </summary>
        private Decorator focusHost;
        private Grid pageGrid;
        private Button calculate;
        private Button stop;
        private NumericUpDown windowMin;
        private NumericUpDown windowMax;
        private TextBlock message;
        private TextBlock summary;
        private TabControl tabs;

        /// <summary>
        /// patternPageHost is the pane's home inside its tab, while patternHost holds
        /// patternContent, the part that the detach window in ResultsGainMapView.Windows.cs takes
        /// away and returns.
        /// </summary>
        private Decorator patternPageHost;
        private Grid patternPane;
        private Button focusPatterns;
        private Button exportPatternsFocused;
        private Button exportDifferenceFocused;
        private Button exitPatternsFocus;
        private Button detachPatterns;
        private StackPanel patternDetachedNotice;
        private Button bringBackPatterns;
        private Decorator patternHost;
        private Grid patternContent;
        private Button exportPatternsWindow;
        private Button exportDifferenceWindow;
        private CartesianChart patternChart;
        private CartesianChart differenceChart;

        private Decorator foldedPageHost;
        private Grid foldedPane;
        private Button focusFolded;
        private Button exportFoldedFocused;
        private Button exitFoldedFocus;
        private Button detachFolded;
        private StackPanel foldedDetachedNotice;
        private Button bringBackFolded;
        private Decorator foldedHost;
        private Grid foldedContent;
        private ComboBox phase;
        private Button exportFoldedWindow;
        private TextBlock foldedCaption;
        private CartesianChart foldedChart;

        private StackPanel regionTable;
        private Button copyTable;
        private ItemsControl regionRows;

        /// The phase list's minimum width.
        private const double FocusReservedHeight = 160;

        /// <summary>
        /// Kept apart from DataContext so the handlers on the previous view model can be removed
        /// when the DataContext changes.
        /// </summary>
        private ResultsGainMapViewModel vm;

        public ResultsGainMapView()
        {
            // Must come before the DataContextChanged hookup, since OnViewModelChanged reads the
            // named fields this call fills.
            InitializeComponent();
            // Tunnel routing lets Escape leave focus mode wherever the keyboard is.
            AddHandler(KeyDownEvent, OnPreviewKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            DataContextChanged += (_, _) => OnViewModelChanged();
        }

        private void OnViewModelChanged()
        {
            // Unsubscribing first keeps an old view model's focus objects from driving this view's
            // layout after it is replaced.
            if (vm is not null)
            {
                vm.PatternFocus.PropertyChanged -= OnFocusPropertyChanged;
                vm.FoldedFocus.PropertyChanged -= OnFocusPropertyChanged;
            }
            // Any DataContext that is not a ResultsGainMapViewModel leaves vm null, which puts
            // both panes back in their tabs and hides the focus host.
            vm = DataContext as ResultsGainMapViewModel;
            if (vm is not null)
            {
                vm.PatternFocus.PropertyChanged += OnFocusPropertyChanged;
                vm.FoldedFocus.PropertyChanged += OnFocusPropertyChanged;
                // Each button gets its own flyout, though the focused and window buttons for one
                // chart share the same export object.
                exportPatternsFocused.Flyout = Brivirel.CustomControls.ChartExportMenuItems.CreateFlyout(vm.PatternExport);
                exportPatternsWindow.Flyout = Brivirel.CustomControls.ChartExportMenuItems.CreateFlyout(vm.PatternExport);
                exportDifferenceFocused.Flyout = Brivirel.CustomControls.ChartExportMenuItems.CreateFlyout(vm.DifferenceExport);
                exportDifferenceWindow.Flyout = Brivirel.CustomControls.ChartExportMenuItems.CreateFlyout(vm.DifferenceExport);
                exportFoldedFocused.Flyout = Brivirel.CustomControls.ChartExportMenuItems.CreateFlyout(vm.FoldedExport);
                exportFoldedWindow.Flyout = Brivirel.CustomControls.ChartExportMenuItems.CreateFlyout(vm.FoldedExport);
                // Each export draws its own chart for PNG, SVG and the clipboard.
                vm.PatternExport.ImageSource = new Brivirel.CustomControls.CartesianChartImageSource(patternChart);
                vm.DifferenceExport.ImageSource = new Brivirel.CustomControls.CartesianChartImageSource(differenceChart);
                vm.FoldedExport.ImageSource = new Brivirel.CustomControls.CartesianChartImageSource(foldedChart);
            }
            // These run even when vm is null, so the windows get null states and the layout falls
            // back to the unfocused page.
            BindWindows();
            UpdateFocusLayout();
        }

        /// Hands the charts' detach states to their windows (ResultsGainMapView.Windows.cs).
        partial void BindWindows();

        private void OnFocusPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other focus properties, such as the window state, are handled through bindings and
            // need no relayout.
            if (e.PropertyName == "Focused") UpdateFocusLayout();
        }

        private void OnPreviewKeyDown(object sender, Avalonia.Input.KeyEventArgs e)
        {
            if (e.Key != Avalonia.Input.Key.Escape || vm is null) return;
            // When both are focused, the pattern focus is the one left, in line with
            // UpdateFocusLayout, which shows only the pattern pane then.
            var focus = vm.PatternFocus.Focused ? vm.PatternFocus : vm.FoldedFocus.Focused ? vm.FoldedFocus : null;
            if (focus is null) return;
            // Execute returns an observable that does nothing until subscribed, so Subscribe is
            // what runs the command.
            focus.ExitFocusCommand.Execute().Subscribe();
            // Marking the key handled keeps the focused child from also acting on Escape.
            e.Handled = true;
        }

        /// A focused pane leaves its tab for the focus host, which then covers the page.
        private void UpdateFocusLayout()
        {
            var patternFocused = vm?.PatternFocus.Focused == true;
            // Pattern focus wins: with both Focused flags true, patternFocused is true and
            // foldedFocused false, so the focus host holds at most one pane.
            var foldedFocused = !patternFocused && vm?.FoldedFocus.Focused == true;
            Place(patternPane, patternFocused ? focusHost : patternPageHost);
            Place(foldedPane, foldedFocused ? focusHost : foldedPageHost);
            // The focus host and pageGrid share a root cell, so exactly one of them is visible at
            // a time.
            focusHost.IsVisible = patternFocused || foldedFocused;
            pageGrid.IsVisible = !focusHost.IsVisible;
        }

        private static void Place(Control pane, Decorator target)
        {
            // Returning here avoids clearing and resetting the same child, which would detach and
            // reattach the pane for nothing.
            if (ReferenceEquals(target.Child, pane)) return;
            // A control can have only one parent, so the pane leaves its old decorator first.
            if (pane.Parent is Decorator oldParent) oldParent.Child = null;
            // The target's previous child, if any, is replaced; in UpdateFocusLayout a pane leaves
            // the focus host before the other can arrive.
            target.Child = pane;
        }

        /// <summary>
        /// Builds the view in code. Every named element goes into one NameScope, which is attached
        /// to the control and completed only after the whole tree exists, so lookups by name see
        /// every element.
        /// </summary>
        private void InitializeComponent()
        {
            var names = new NameScope();

            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("muted"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Brivirel.Brush.TextMuted")),
                },
            });
            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("cell"))
            {
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(8, 4, 8, 4)),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right),
                },
            });
            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("head"))
            {
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(8, 4, 8, 4)),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right),
                },
            });

            var root = new Grid();
            Content = root;

            focusHost = Named(names, new Decorator { Margin = new Thickness(8), IsVisible = false }, "focusHost");
            root.Children.Add(focusHost);

            pageGrid = Named(names, new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*") }, "pageGrid");
            root.Children.Add(pageGrid);

            // Toolbar: calculation and the two-theta window.
            var toolbar = new WrapPanel { Margin = new Thickness(0, 4, 0, 4), Orientation = Orientation.Horizontal };
            Grid.SetRow(toolbar, 0);
            pageGrid.Children.Add(toolbar);

            calculate = Named(names, SecondaryButton("Calculate"), "calculate");
            calculate.Margin = new Thickness(0, 0, 8, 0);
            calculate.Bind(Button.CommandProperty, new Binding("CalculateCommand"));
            calculate.Bind(IsVisibleProperty, new Binding("!IsBusy"));
            calculate.Bind(ToolTip.TipProperty, new Binding("CalculateDisabledReason")
            {
                TargetNullValue = "Rebuild both runs from the History and show where the complex model fits better.",
            });
            toolbar.Children.Add(calculate);

            stop = Named(names, SecondaryButton("Stop"), "stop");
            stop.Margin = new Thickness(0, 0, 8, 0);
            stop.Bind(Button.CommandProperty, new Binding("StopCommand"));
            stop.Bind(IsVisibleProperty, new Binding("IsBusy"));
            ToolTip.SetTip(stop, "Stop rebuilding the runs.");
            toolbar.Children.Add(stop);

            var progress = new ProgressBar
            {
                Width = 96,
                Margin = new Thickness(0, 0, 16, 0),
                VerticalAlignment = VerticalAlignment.Center,
                IsIndeterminate = true,
            };
            progress.Bind(IsVisibleProperty, new Binding("IsBusy"));
            toolbar.Children.Add(progress);

            toolbar.Children.Add(new TextBlock
            {
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Text = "2θ from (°)",
            });

            windowMin = Named(names, new NumericUpDown
            {
                Width = 120,
                Margin = new Thickness(0, 0, 16, 0),
                FormatString = "0.###",
                Increment = 0.5m,
                Maximum = 180m,
                Minimum = 0m,
            }, "windowMin");
            AutomationProperties.SetName(windowMin, "2θ from (°)");
            ToolTip.SetTip(windowMin, "Left end of the patterns shown. Empty: the whole range. Default: empty.");
            windowMin.Bind(NumericUpDown.ValueProperty, new Binding("WindowMin"));
            toolbar.Children.Add(windowMin);

            toolbar.Children.Add(new TextBlock
            {
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Text = "to (°)",
            });

            windowMax = Named(names, new NumericUpDown
            {
                Width = 120,
                FormatString = "0.###",
                Increment = 0.5m,
                Maximum = 180m,
                Minimum = 0m,
            }, "windowMax");
            AutomationProperties.SetName(windowMax, "2θ to (°)");
            ToolTip.SetTip(windowMax, "Right end of the patterns shown. Empty: the whole range. Default: empty.");
            windowMax.Bind(NumericUpDown.ValueProperty, new Binding("WindowMax"));
            toolbar.Children.Add(windowMax);

            message = Named(names, new TextBlock
            {
                Margin = new Thickness(0, 4, 0, 4),
                TextWrapping = TextWrapping.Wrap,
            }, "message");
            Grid.SetRow(message, 1);
            message.Classes.Add("muted");
            message.Bind(IsVisibleProperty, new Binding("Message") { Converter = StringConverters.IsNotNullOrEmpty });
            message.Bind(TextBlock.TextProperty, new Binding("Message"));
            pageGrid.Children.Add(message);

            summary = Named(names, new TextBlock
            {
                Margin = new Thickness(0, 4, 0, 4),
                TextWrapping = TextWrapping.Wrap,
            }, "summary");
            Grid.SetRow(summary, 2);
            summary.Bind(IsVisibleProperty, new Binding("HasResult"));
            summary.Bind(TextBlock.TextProperty, new Binding("Summary"));
            summary.Bind(ToolTip.TipProperty, new Binding("SummaryTip"));
            pageGrid.Children.Add(summary);

            tabs = Named(names, new TabControl(), "tabs");
            Grid.SetRow(tabs, 3);
            tabs.Bind(IsVisibleProperty, new Binding("HasResult"));
            pageGrid.Children.Add(tabs);

            // Patterns tab: measured and calculated patterns, and their difference.
            var patternsTab = new TabItem { Header = "Patterns" };
            tabs.Items.Add(patternsTab);

            patternPageHost = Named(names, new Decorator(), "patternPageHost");
            patternsTab.Content = patternPageHost;

            patternPane = Named(names, new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") }, "patternPane");
            patternPageHost.Child = patternPane;

            var patternBar = new StackPanel
            {
                Margin = new Thickness(0, 4, 0, 4),
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            Grid.SetRow(patternBar, 0);
            patternBar.Bind(IsVisibleProperty, new Binding("!PatternFocus.Window.IsDetached"));
            patternPane.Children.Add(patternBar);

            focusPatterns = Named(names, SecondaryButton("Focus"), "focusPatterns");
            focusPatterns.Bind(Button.CommandProperty, new Binding("PatternFocus.FocusCommand"));
            focusPatterns.Bind(IsVisibleProperty, new Binding("!PatternFocus.Focused"));
            ToolTip.SetTip(focusPatterns, "Show only these charts, large, to inspect or export them");
            patternBar.Children.Add(focusPatterns);

            exportPatternsFocused = Named(names, SecondaryButton("Export pattern"), "exportPatternsFocused");
            exportPatternsFocused.Bind(IsVisibleProperty, new Binding("PatternFocus.Focused"));
            ToolTip.SetTip(exportPatternsFocused, "Copy or save the measured and calculated patterns as an image or as text.");
            patternBar.Children.Add(exportPatternsFocused);

            exportDifferenceFocused = Named(names, SecondaryButton("Export difference"), "exportDifferenceFocused");
            exportDifferenceFocused.Bind(IsVisibleProperty, new Binding("PatternFocus.Focused"));
            ToolTip.SetTip(exportDifferenceFocused, "Copy or save the difference between the two models as an image or as text.");
            patternBar.Children.Add(exportDifferenceFocused);

            exitPatternsFocus = Named(names, SecondaryButton("Back to the page"), "exitPatternsFocus");
            exitPatternsFocus.Bind(Button.CommandProperty, new Binding("PatternFocus.ExitFocusCommand"));
            exitPatternsFocus.Bind(IsVisibleProperty, new Binding("PatternFocus.Focused"));
            ToolTip.SetTip(exitPatternsFocus, "Show the comparison again (Esc).");
            patternBar.Children.Add(exitPatternsFocus);

            detachPatterns = Named(names, SecondaryButton("Open in a window"), "detachPatterns");
            detachPatterns.Bind(Button.CommandProperty, new Binding("PatternFocus.Window.DetachCommand"));
            detachPatterns.Bind(IsVisibleProperty, new Binding("!PatternFocus.Window.IsDetached"));
            ToolTip.SetTip(detachPatterns, "Move the charts to a separate window, for a second monitor. Closing the window brings them back here.");
            patternBar.Children.Add(detachPatterns);

            patternDetachedNotice = Named(names, new StackPanel
            {
                Margin = new Thickness(0, 4, 0, 4),
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            }, "patternDetachedNotice");
            Grid.SetRow(patternDetachedNotice, 1);
            patternDetachedNotice.Bind(IsVisibleProperty, new Binding("PatternFocus.Window.IsDetached"));
            patternPane.Children.Add(patternDetachedNotice);

            patternDetachedNotice.Children.Add(MutedNotice("Shown in a separate window"));

            bringBackPatterns = Named(names, new Button { Content = "Bring back" }, "bringBackPatterns");
            bringBackPatterns.Classes.Add("secondary");
            bringBackPatterns.Bind(Button.CommandProperty, new Binding("PatternFocus.Window.BringBackCommand"));
            patternDetachedNotice.Children.Add(bringBackPatterns);

            patternHost = Named(names, new Decorator(), "patternHost");
            Grid.SetRow(patternHost, 2);
            patternPane.Children.Add(patternHost);

            patternContent = Named(names, new Grid { RowDefinitions = new RowDefinitions("Auto,2*,*") }, "patternContent");
            patternHost.Child = patternContent;

            var patternWindowBar = new StackPanel
            {
                Margin = new Thickness(0, 4, 0, 4),
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            Grid.SetRow(patternWindowBar, 0);
            patternWindowBar.Bind(IsVisibleProperty, new Binding("PatternFocus.Window.IsDetached"));
            patternContent.Children.Add(patternWindowBar);

            exportPatternsWindow = Named(names, SecondaryButton("Export pattern"), "exportPatternsWindow");
            ToolTip.SetTip(exportPatternsWindow, "Copy or save the measured and calculated patterns as an image or as text.");
            patternWindowBar.Children.Add(exportPatternsWindow);

            exportDifferenceWindow = Named(names, SecondaryButton("Export difference"), "exportDifferenceWindow");
            ToolTip.SetTip(exportDifferenceWindow, "Copy or save the difference between the two models as an image or as text.");
            patternWindowBar.Children.Add(exportDifferenceWindow);

            patternChart = Named(names, CreateChart(
                "Measured pattern and the two calculated patterns",
                LegendPosition.Top,
                "PatternSeries",
                "PatternXAxes",
                "PatternYAxes"), "patternChart");
            Grid.SetRow(patternChart, 1);
            patternContent.Children.Add(patternChart);

            differenceChart = Named(names, CreateChart(
                "Difference between the two calculated patterns",
                LegendPosition.Hidden,
                "DifferenceSeries",
                "DifferenceXAxes",
                "DifferenceYAxes"), "differenceChart");
            Grid.SetRow(differenceChart, 2);
            patternContent.Children.Add(differenceChart);

            // Folded residual tab: the residual of one phase, and the gain by region.
            var foldedTab = new TabItem { Header = "Folded residual" };
            tabs.Items.Add(foldedTab);

            var foldedGrid = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
            foldedTab.Content = foldedGrid;

            foldedPageHost = Named(names, new Decorator(), "foldedPageHost");
            Grid.SetRow(foldedPageHost, 0);
            foldedGrid.Children.Add(foldedPageHost);

            foldedPane = Named(names, new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") }, "foldedPane");
            foldedPageHost.Child = foldedPane;

            var foldedBar = new StackPanel
            {
                Margin = new Thickness(0, 4, 0, 4),
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            Grid.SetRow(foldedBar, 0);
            foldedBar.Bind(IsVisibleProperty, new Binding("!FoldedFocus.Window.IsDetached"));
            foldedPane.Children.Add(foldedBar);

            focusFolded = Named(names, SecondaryButton("Focus"), "focusFolded");
            focusFolded.Bind(Button.CommandProperty, new Binding("FoldedFocus.FocusCommand"));
            focusFolded.Bind(IsVisibleProperty, new Binding("!FoldedFocus.Focused"));
            ToolTip.SetTip(focusFolded, "Show only this chart, large, to inspect or export it");
            foldedBar.Children.Add(focusFolded);

            exportFoldedFocused = Named(names, SecondaryButton("Export"), "exportFoldedFocused");
            exportFoldedFocused.Bind(IsVisibleProperty, new Binding("FoldedFocus.Focused"));
            ToolTip.SetTip(exportFoldedFocused, "Copy or save the chart as an image or as text.");
            foldedBar.Children.Add(exportFoldedFocused);

            exitFoldedFocus = Named(names, SecondaryButton("Back to the page"), "exitFoldedFocus");
            exitFoldedFocus.Bind(Button.CommandProperty, new Binding("FoldedFocus.ExitFocusCommand"));
            exitFoldedFocus.Bind(IsVisibleProperty, new Binding("FoldedFocus.Focused"));
            ToolTip.SetTip(exitFoldedFocus, "Show the comparison again (Esc).");
            foldedBar.Children.Add(exitFoldedFocus);

            detachFolded = Named(names, SecondaryButton("Open in a window"), "detachFolded");
            detachFolded.Bind(Button.CommandProperty, new Binding("FoldedFocus.Window.DetachCommand"));
            detachFolded.Bind(IsVisibleProperty, new Binding("!FoldedFocus.Window.IsDetached"));
            ToolTip.SetTip(detachFolded, "Move the chart to a separate window, for a second monitor. Closing the window brings it back here.");
            foldedBar.Children.Add(detachFolded);

            foldedDetachedNotice = Named(names, new StackPanel
            {
                Margin = new Thickness(0, 4, 0, 4),
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            }, "foldedDetachedNotice");
            Grid.SetRow(foldedDetachedNotice, 1);
            foldedDetachedNotice.Bind(IsVisibleProperty, new Binding("FoldedFocus.Window.IsDetached"));
            foldedPane.Children.Add(foldedDetachedNotice);

            foldedDetachedNotice.Children.Add(MutedNotice("Shown in a separate window"));

            bringBackFolded = Named(names, new Button { Content = "Bring back" }, "bringBackFolded");
            bringBackFolded.Classes.Add("secondary");
            bringBackFolded.Bind(Button.CommandProperty, new Binding("FoldedFocus.Window.BringBackCommand"));
            foldedDetachedNotice.Children.Add(bringBackFolded);

            foldedHost = Named(names, new Decorator(), "foldedHost");
            Grid.SetRow(foldedHost, 2);
            foldedPane.Children.Add(foldedHost);

            foldedContent = Named(names, new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") }, "foldedContent");
            foldedHost.Child = foldedContent;

            var phaseBar = new StackPanel
            {
                Margin = new Thickness(0, 4, 0, 4),
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            Grid.SetRow(phaseBar, 0);
            foldedContent.Children.Add(phaseBar);

            phase = Named(names, new ComboBox(), "phase");
            phase.MinWidth = FocusReservedHeight;
            AutomationProperties.SetName(phase, "Phase");
            phase.Bind(ItemsControl.ItemsSourceProperty, new Binding("Phases"));
            phase.Bind(ComboBox.SelectedItemProperty, new Binding("SelectedPhase"));
            ToolTip.SetTip(phase, "The phase whose strong, isolated reflections are folded. Default: the first phase of the complex model.");
            phaseBar.Children.Add(phase);

            exportFoldedWindow = Named(names, SecondaryButton("Export"), "exportFoldedWindow");
            exportFoldedWindow.Bind(IsVisibleProperty, new Binding("FoldedFocus.Window.IsDetached"));
            ToolTip.SetTip(exportFoldedWindow, "Copy or save the chart as an image or as text.");
            phaseBar.Children.Add(exportFoldedWindow);

            foldedCaption = Named(names, new TextBlock
            {
                Margin = new Thickness(0, 4, 0, 4),
                TextWrapping = TextWrapping.Wrap,
            }, "foldedCaption");
            Grid.SetRow(foldedCaption, 1);
            foldedCaption.Classes.Add("muted");
            foldedCaption.Bind(TextBlock.TextProperty, new Binding("FoldedCaption"));
            foldedContent.Children.Add(foldedCaption);

            foldedChart = Named(names, CreateChart(
                "Folded residual of the chosen phase",
                LegendPosition.Top,
                "FoldedSeries",
                "FoldedXAxes",
                "FoldedYAxes"), "foldedChart");
            Grid.SetRow(foldedChart, 2);
            foldedContent.Children.Add(foldedChart);

            regionTable = Named(names, new StackPanel
            {
                Margin = new Thickness(0, 8, 0, 0),
                Spacing = 4,
            }, "regionTable");
            Grid.SetRow(regionTable, 1);
            foldedGrid.Children.Add(regionTable);

            var regionTitle = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            regionTable.Children.Add(regionTitle);

            regionTitle.Children.Add(new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold,
                Text = "Gain by region",
            });

            copyTable = Named(names, SecondaryButton("Copy table"), "copyTable");
            copyTable.Bind(Button.CommandProperty, new Binding("CopyTableCommand"));
            ToolTip.SetTip(copyTable, "Copy the table as tab-separated text, to paste in a spreadsheet.");
            regionTitle.Children.Add(copyTable);

            var regionGrid = new Grid();
            regionTable.Children.Add(regionGrid);

            var regionScope = new StackPanel();
            Grid.SetIsSharedSizeScope(regionScope, true);
            regionGrid.Children.Add(regionScope);

            var header = new Grid();
            foreach (var group in new[] { "region", "points", "simple", "complex", "gain", "fraction" })
            {
                header.ColumnDefinitions.Add(new ColumnDefinition { SharedSizeGroup = group });
            }

            var regionHead = HeaderCell(0, "Region",
                "Peak core: within 0.08° of a reflection. Between phases: between the positions of the same hkl in two phases. Rest: the other points.");
            regionHead.HorizontalAlignment = HorizontalAlignment.Left;
            header.Children.Add(regionHead);
            header.Children.Add(HeaderCell(1, "Points",
                "Number of points of the pattern in the region."));
            header.Children.Add(HeaderCell(2, "Mean residual simple (σ)",
                "Mean of (measured - calculated)/σ of the simple model in the region."));
            header.Children.Add(HeaderCell(3, "Mean residual complex (σ)",
                "Mean of (measured - calculated)/σ of the complex model in the region."));
            header.Children.Add(HeaderCell(4, "Gain",
                "Σ w Δ² of the simple model minus that of the complex model, over the points of the region."));
            header.Children.Add(HeaderCell(5, "Gain fraction",
                "Gain of the region over the total gain, as a fraction."));
            regionScope.Children.Add(header);

            regionRows = Named(names, new ItemsControl(), "regionRows");
            regionRows.Bind(ItemsControl.ItemsSourceProperty, new Binding("RegionRows"));
            regionRows.ItemTemplate = new FuncDataTemplate<GainRegionRow>((row, scope) => BuildGainMapRow(null));
            regionScope.Children.Add(regionRows);

            NameScope.SetNameScope(this, names);
            names.Complete();
        }

        /// <summary>
        /// Each name may be registered only once in the scope, so the names passed here must be
        /// unique across the view.
        /// </summary>
        private static T Named<T>(NameScope names, T element, string name)
            where T : StyledElement
        {
            element.Name = name;
            // Register fails on a name already in the scope, so a repeated name stops
            // InitializeComponent at this line.
            names.Register(name, element);
            return element;
        }

        /// <summary>
        /// The visible text doubles as the automation name, so screen readers announce the button's
        /// label.
        /// </summary>
        private static Button SecondaryButton(string text)
        {
            var button = new Button { Content = text };
            AutomationProperties.SetName(button, text);
            // The secondary class has no style in this view, so its look comes from styles defined
            // elsewhere.
            button.Classes.Add("secondary");
            return button;
        }

        private static TextBlock MutedNotice(string text)
        {
            var notice = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Text = text,
            };
            // The muted class is styled in InitializeComponent with a dynamic resource brush, so
            // the colour follows resource changes such as a theme switch.
            notice.Classes.Add("muted");
            return notice;
        }

        /// <summary>
        /// The column index must match the position of the shared-size group in the header, or the
        /// cell's width will follow the wrong column of the rows below.
        /// </summary>
        private static TextBlock HeaderCell(int column, string text, string tip)
        {
            var cell = new TextBlock { Text = text };
            Grid.SetColumn(cell, column);
            // The head class gives the same margin as the cell class, so header text and row text
            // sit at the same offsets within shared columns.
            cell.Classes.Add("head");
            ToolTip.SetTip(cell, tip);
            return cell;
        }

        /// <summary>
        /// The three paths bind to the DataContext, so the view model must expose series and axes
        /// under these names.
        /// </summary>
        private static CartesianChart CreateChart(
            string automationName,
            LegendPosition legendPosition,
            string seriesPath,
            string xAxesPath,
            string yAxesPath)
        {
            // Zoom and pan are off, and the chart is focusable so keyboard users can reach it.
            var chart = new CartesianChart
            {
                MinWidth = 320,
                Focusable = true,
                LegendPosition = legendPosition,
                ZoomMode = ZoomAndPanMode.None,
            };
            // The automation name describes the chart to screen readers, since the chart has no
            // text content of its own.
            AutomationProperties.SetName(chart, automationName);
            chart.Bind(CartesianChart.SeriesProperty, new Binding(seriesPath));
            chart.Bind(CartesianChart.XAxesProperty, new Binding(xAxesPath));
            chart.Bind(CartesianChart.YAxesProperty, new Binding(yAxesPath));
            return chart;
        }
    }
}
