/*
 * Builds one phase's general results page entirely in code. The page holds label and value rows
 * bound to the phase view model, a composition distribution section with a histogram and a slice
 * table, R-value rows, plausibility findings, and a cell detail beside the page. On each
 * DataContext change the view unsubscribes from the old histogram's focus state, subscribes to the
 * new one, rebuilds both export flyouts and points the export image source at the chart, then runs
 * BindWindows and UpdateFocusLayout. UpdateFocusLayout moves the one histogram pane between its
 * page decorator and the focus host. A tunnelling Escape handler leaves focus mode.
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
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsGeneratedCode;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results {
    public partial class ResultsPhaseGeneralView : UserControl {
        /// <summary>
        /// compositionFocusHost is stacked over pageGrid in the same root cell and starts hidden,
        /// so only one of the two shows at a time.
        /// </summary>
        internal Decorator compositionFocusHost;
        /// <summary>
        /// Holds the scrolling page in column 0 and the cell detail in column 2, while the Auto
        /// column between them stays empty.
        /// </summary>
        internal Grid pageGrid;
        /// <summary>
        /// The pane's home on the page, visible only while the histogram's HasBars is true; in
        /// focus mode the whole pageGrid is hidden instead.
        /// </summary>
        internal Decorator compositionHistogramPageHost;
        internal Grid compositionHistogramPane;
        internal Button focusCompositionHistogram;
        /// <summary>
        /// Both export buttons receive their flyouts only in OnViewModelChanged, so they have none
        /// until a histogram view model arrives.
        /// </summary>
        internal Button exportCompositionHistogramFocused;
        internal Button exitCompositionHistogramFocus;
        internal Button detachCompositionHistogram;
        internal StackPanel compositionHistogramDetachedNotice;
        internal Button bringBackCompositionHistogram;
        internal Decorator compositionHistogramHost;
        internal Grid compositionHistogramContent;
        internal ComboBox compositionFractionSelector;
        internal Button exportCompositionHistogramWindow;
        internal CartesianChart compositionHistogramChart;
        internal Expander compositionSlicesExpander;

        /// Height of the histogram while it sits on the page; the focus host lets it grow.
        private const double PageChartHeight = 240;

        /// <summary>
        /// Cached so the focus handler can later be removed from the same ChartFocus it was added
        /// to; null when the DataContext is not a ResultsPhaseGeneralViewModel.
        /// </summary>
        private ResultsCompositionHistogramViewModel histogramVM;

        public ResultsPhaseGeneralView() {
            InitializeComponent();
            // Tunnel routing lets Escape leave focus mode wherever the keyboard is.
            AddHandler(KeyDownEvent, OnPreviewKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            DataContextChanged += (_, _) => OnViewModelChanged();
        }

        private void OnViewModelChanged() {
            // Unsubscribing first stops a replaced view model's focus changes from still moving
            // this view's pane.
            if (histogramVM is not null)
                histogramVM.ChartFocus.PropertyChanged -= OnFocusPropertyChanged;
            // The as-cast yields null for any other DataContext, and UpdateFocusLayout then treats
            // the histogram as unfocused; only the DataContext step is null-guarded, not
            // CompositionVM.
            histogramVM = (DataContext as ResultsPhaseGeneralViewModel)?.CompositionVM.Histogram;
            if (histogramVM is not null) {
                histogramVM.ChartFocus.PropertyChanged += OnFocusPropertyChanged;
                // Both flyouts are built from the same ChartExport, so exporting in focus mode and
                // from the detached window act on one export state.
                exportCompositionHistogramFocused.Flyout = Brivirel.CustomControls.ChartExportMenuItems.CreateFlyout(histogramVM.ChartExport);
                exportCompositionHistogramWindow.Flyout = Brivirel.CustomControls.ChartExportMenuItems.CreateFlyout(histogramVM.ChartExport);
                // The image source wraps the chart control itself, so an export renders the chart
                // wherever the pane currently sits.
                histogramVM.ChartExport.ImageSource = new Brivirel.CustomControls.CartesianChartImageSource(compositionHistogramChart);
            }
            BindWindows();
            // Needed because the new view model raises no PropertyChanged for its current Focused
            // value, so the layout must be synced here.
            UpdateFocusLayout();
        }

        /// Hands the histogram's detach state to its window (ResultsPhaseGeneralView.Windows.cs).
        partial void BindWindows();

        private void OnFocusPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // The property name is compared as a literal string, so renaming Focused would
            // silently stop layout updates.
            if (e.PropertyName == "Focused") UpdateFocusLayout();
        }

        private void OnPreviewKeyDown(object sender, Avalonia.Input.KeyEventArgs e) {
            // Any other key, or Escape while not focused, returns without setting Handled and
            // travels on to the controls below.
            if (e.Key != Avalonia.Input.Key.Escape || histogramVM?.ChartFocus.Focused != true) return;
            // Execute returns an observable, and Subscribe is what starts the command running.
            histogramVM.ChartFocus.ExitFocusCommand.Execute().Subscribe();
            // Marking the key handled during tunnelling keeps the focused control from also
            // reacting to Escape.
            e.Handled = true;
        }

        /// The focused histogram leaves the page for the focus host, and there takes the whole height.
        private void UpdateFocusLayout() {
            // Comparing with true turns a null view model into false.
            var focused = histogramVM?.ChartFocus.Focused == true;
            var target = focused ? compositionFocusHost : compositionHistogramPageHost;
            // Skips the move when the pane is already in the target, for example when a
            // DataContext change leaves the focus state unchanged.
            if (!ReferenceEquals(target.Child, compositionHistogramPane)) {
                // A control can have only one parent, so the pane leaves its old decorator first.
                if (compositionHistogramPane.Parent is Decorator oldParent) oldParent.Child = null;
                target.Child = compositionHistogramPane;
            }
            // NaN clears the fixed height so the chart stretches to fill the focus host; back on
            // the page it returns to 240.
            compositionHistogramChart.Height = focused ? double.NaN : PageChartHeight;
            compositionFocusHost.IsVisible = focused;
            // The page is only hidden, not removed, so its scroll position and expanders keep
            // their state across focus mode.
            pageGrid.IsVisible = !focused;
        }

        // One slice: its columns join the size groups of the slices header.
        private static Control BuildCompositionSliceRowTemplate() {
            var grid = new Grid();
            // These group names must match the slices header's list in the same order, or row
            // cells and header columns size independently.
            foreach (var group in new[] { "slice", "sliceX", "sliceVolume", "sliceMass" })
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = group });
            string[] paths = { "IndexText", "XText", "VolumeFractionText", "MassFractionText" };
            for (int column = 0; column < paths.Length; column++) {
                // The first three cells get a 16 right gap and the last gets 0: column 0 gives 16,
                // column 3 gives 0, matching the SliceHeader margins.
                var cell = new TextBlock { TextAlignment = TextAlignment.Right, Margin = new Thickness(0, 0, column < 3 ? 16 : 0, 0) };
                Grid.SetColumn(cell, column);
                // Paths resolve against the ResultsCompositionSliceRow that the ItemsControl sets
                // as each row's data context.
                cell.Bind(TextBlock.TextProperty, new Binding(paths[column]));
                grid.Children.Add(cell);
            }
            return grid;
        }

        // One finding: its severity glyph, then the message with the hint as tooltip.
        private static Control BuildPlausibilityItemTemplate() {
            // The Auto column fits the glyph, and the star column gives the message the remaining
            // width so wrapping can work.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Margin = new Thickness(8, 4) };
            var glyph = new TextBlock { FontWeight = FontWeight.Bold, Margin = new Thickness(0, 0, 8, 0) };
            glyph.Bind(TextBlock.TextProperty, new Binding("Glyph"));
            grid.Children.Add(glyph);
            var message = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(message, 1);
            message.Bind(TextBlock.TextProperty, new Binding("Message"));
            message.Bind(ToolTip.TipProperty, new Binding("Hint"));
            grid.Children.Add(message);
            return grid;
        }

        /// <summary>
        /// Builds the page in code with the same names as markup would. Registering in one
        /// NameScope and completing it last lets FindControl resolve these controls. Lookups before
        /// Complete would still see the scope as open.
        /// </summary>
        private void InitializeComponent() {
            const string histogram = "CompositionVM.Histogram";
            const string chartFocus = histogram + ".ChartFocus";
            const string detachment = chartFocus + ".Window";

            var nameScope = new NameScope();

            var root = new Grid();
            Content = root;

            compositionFocusHost = Register(nameScope, new Decorator { IsVisible = false, Margin = new Thickness(8) }, "compositionFocusHost");
            root.Children.Add(compositionFocusHost);

            pageGrid = Register(nameScope, new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*") }, "pageGrid");
            root.Children.Add(pageGrid);

            var scrollViewer = new ScrollViewer();
            pageGrid.Children.Add(scrollViewer);

            var page = new StackPanel { Spacing = 4 };
            Grid.SetColumn(page, 0);
            scrollViewer.Content = page;

            page.Children.Add(Visible(Row(Label("Scale"), Value("Scale")), "Scale.HasValue"));
            page.Children.Add(Visible(Row(Label("Z"), Value("Z")), "Z"));
            page.Children.Add(Visible(Row(BoundLabel("AmountLabel"), Value("PercentageText")), "Percentage.HasValue"));
            page.Children.Add(Visible(Row(Label("Internal standard"), Value("InternalStandardText")), "IsInternalStandard"));
            page.Children.Add(Visible(Row(Label("Rietveld relative amount"), Value("RietveldRelativeAmountText")), "HasRietveldRelativeAmount"));
            page.Children.Add(Visible(Row(Label("Composition"), Value("Composition")), "Composition", StringConverters.IsNotNullOrEmpty));
            page.Children.Add(Visible(Row(Label("Mass attenuation"), Value("MassAttenuationCoefficientText")), "MassAttenuationCoefficient.HasValue"));
            page.Children.Add(Visible(Row(Label("Peak areas"), Value("PeaksArea")), "PeaksArea.HasValue"));
            page.Children.Add(Visible(Row(Label("Profiles"), List("Profiles")), "HasProfiles"));
            page.Children.Add(Visible(Row(Label("Preferred orientation"), List("POrientation")), "HasPOrientation"));

            var distribution = Visible(new StackPanel { Spacing = 4 }, "HasCompositionDistribution");
            page.Children.Add(distribution);

            var distributionHeader = new TextBlock { Text = "Composition distribution" };
            distributionHeader.Classes.Add("header");
            distribution.Children.Add(distributionHeader);

            var distributionValue = Value("CompositionVM.Title");
            distributionValue.TextWrapping = TextWrapping.Wrap;
            distribution.Children.Add(Row(Label("Distribution"), distributionValue));
            distribution.Children.Add(Row(Tip(Label("Center"), "Center of the distribution, in the units of the composition variable."), Value("CompositionVM.Center")));
            distribution.Children.Add(Row(Tip(Label("Width"), "Width of the distribution, in the units of the composition variable."), Value("CompositionVM.Width")));
            distribution.Children.Add(Visible(Row(Tip(Label("Skew"), "Asymmetry of the distribution (SkewGaussian and Exponential only)."), Value("CompositionVM.Skew")), "CompositionVM.HasSkew"));
            distribution.Children.Add(Row(Tip(Label("Mean composition"), "Mean of the composition variable weighted by the volume fraction of each slice."), Value("CompositionVM.MeanComposition")));

            var meanCellValue = Value("CompositionVM.MeanCell");
            meanCellValue.TextWrapping = TextWrapping.Wrap;
            distribution.Children.Add(Row(Tip(Label("Mean cell (Å, °)"), "a, b, c, α, β, γ of the cell averaged over the slices by volume fraction."), meanCellValue));
            distribution.Children.Add(Row(Tip(Label("Mean volume (Å³)"), "Cell volume averaged over the slices by volume fraction."), Value("CompositionVM.MeanVolume")));

            compositionHistogramPageHost = Register(nameScope, Visible(new Decorator(), histogram + ".HasBars"), "compositionHistogramPageHost");
            distribution.Children.Add(compositionHistogramPageHost);

            compositionHistogramPane = Register(nameScope, new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") }, "compositionHistogramPane");
            compositionHistogramPageHost.Child = compositionHistogramPane;

            var histogramToolbar = Visible(new StackPanel { Margin = new Thickness(8, 4), Orientation = Orientation.Horizontal, Spacing = 8 }, "!" + detachment + ".IsDetached");
            Grid.SetRow(histogramToolbar, 0);
            compositionHistogramPane.Children.Add(histogramToolbar);

            focusCompositionHistogram = Register(nameScope, SecondaryButton("Focus", "Focus"), "focusCompositionHistogram");
            focusCompositionHistogram.Bind(Button.CommandProperty, new Binding(chartFocus + ".FocusCommand"));
            Visible(focusCompositionHistogram, "!" + chartFocus + ".Focused");
            ToolTip.SetTip(focusCompositionHistogram, "Show only this image, large, to inspect or export it");
            histogramToolbar.Children.Add(focusCompositionHistogram);

            exportCompositionHistogramFocused = Register(nameScope, SecondaryButton("Export", "Export"), "exportCompositionHistogramFocused");
            Visible(exportCompositionHistogramFocused, chartFocus + ".Focused");
            ToolTip.SetTip(exportCompositionHistogramFocused, "Copy or save the chart as an image or as text.");
            histogramToolbar.Children.Add(exportCompositionHistogramFocused);

            exitCompositionHistogramFocus = Register(nameScope, SecondaryButton("Back to the page", "Back to the page"), "exitCompositionHistogramFocus");
            exitCompositionHistogramFocus.Bind(Button.CommandProperty, new Binding(chartFocus + ".ExitFocusCommand"));
            Visible(exitCompositionHistogramFocus, chartFocus + ".Focused");
            ToolTip.SetTip(exitCompositionHistogramFocus, "Show the rest of the phase results again (Esc).");
            histogramToolbar.Children.Add(exitCompositionHistogramFocus);

            detachCompositionHistogram = Register(nameScope, SecondaryButton("Open in a window", "Open in a window"), "detachCompositionHistogram");
            detachCompositionHistogram.Bind(Button.CommandProperty, new Binding(detachment + ".DetachCommand"));
            Visible(detachCompositionHistogram, "!" + detachment + ".IsDetached");
            ToolTip.SetTip(detachCompositionHistogram, "Move the chart to a separate window, for a second monitor. Closing the window brings it back here.");
            histogramToolbar.Children.Add(detachCompositionHistogram);

            compositionHistogramDetachedNotice = Register(nameScope, new StackPanel { Margin = new Thickness(8, 4), Orientation = Orientation.Horizontal, Spacing = 8 }, "compositionHistogramDetachedNotice");
            Grid.SetRow(compositionHistogramDetachedNotice, 1);
            Visible(compositionHistogramDetachedNotice, detachment + ".IsDetached");
            compositionHistogramPane.Children.Add(compositionHistogramDetachedNotice);

            compositionHistogramDetachedNotice.Children.Add(new TextBlock {
                VerticalAlignment = VerticalAlignment.Center,
                Opacity = 0.75,
                Text = "Shown in a separate window"
            });

            bringBackCompositionHistogram = Register(nameScope, SecondaryButton("Bring back", null), "bringBackCompositionHistogram");
            bringBackCompositionHistogram.Bind(Button.CommandProperty, new Binding(detachment + ".BringBackCommand"));
            compositionHistogramDetachedNotice.Children.Add(bringBackCompositionHistogram);

            compositionHistogramHost = Register(nameScope, new Decorator(), "compositionHistogramHost");
            Grid.SetRow(compositionHistogramHost, 2);
            compositionHistogramPane.Children.Add(compositionHistogramHost);

            compositionHistogramContent = Register(nameScope, new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") }, "compositionHistogramContent");
            compositionHistogramHost.Child = compositionHistogramContent;

            var chartToolbar = new StackPanel { Margin = new Thickness(8, 4), Orientation = Orientation.Horizontal, Spacing = 8 };
            Grid.SetRow(chartToolbar, 0);
            compositionHistogramContent.Children.Add(chartToolbar);

            compositionFractionSelector = Register(nameScope, new ComboBox(), "compositionFractionSelector");
            AutomationProperties.SetName(compositionFractionSelector, "Fraction shown");
            compositionFractionSelector.Bind(ItemsControl.ItemsSourceProperty, new Binding(histogram + ".Fractions"));
            compositionFractionSelector.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(histogram + ".SelectedFraction"));
            ToolTip.SetTip(compositionFractionSelector, "Bar height: the volume fraction or the mass fraction of each slice. Default: volume fraction.");
            chartToolbar.Children.Add(compositionFractionSelector);

            exportCompositionHistogramWindow = Register(nameScope, SecondaryButton("Export", "Export"), "exportCompositionHistogramWindow");
            Visible(exportCompositionHistogramWindow, detachment + ".IsDetached");
            ToolTip.SetTip(exportCompositionHistogramWindow, "Copy or save the chart as an image or as text.");
            chartToolbar.Children.Add(exportCompositionHistogramWindow);

            compositionHistogramChart = Register(nameScope, new CartesianChart {
                Height = PageChartHeight,
                MinWidth = 320,
                Focusable = true,
                LegendPosition = LegendPosition.Hidden,
                ZoomMode = ZoomAndPanMode.None
            }, "compositionHistogramChart");
            Grid.SetRow(compositionHistogramChart, 1);
            AutomationProperties.SetName(compositionHistogramChart, "Composition distribution histogram");
            compositionHistogramChart.Bind(SourceGenCartesianChart.SectionsProperty, new Binding(histogram + ".Sections"));
            compositionHistogramChart.Bind(SourceGenChart.SeriesProperty, new Binding(histogram + ".Series"));
            compositionHistogramChart.Bind(SourceGenCartesianChart.XAxesProperty, new Binding(histogram + ".XAxes"));
            compositionHistogramChart.Bind(SourceGenCartesianChart.YAxesProperty, new Binding(histogram + ".YAxes"));
            compositionHistogramContent.Children.Add(compositionHistogramChart);

            var chartCaption = new TextBlock {
                Margin = new Thickness(8, 4),
                Opacity = 0.75,
                Text = "Line: mean composition. Band: center ± corrected esd.",
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetRow(chartCaption, 2);
            chartCaption.Bind(TextBlock.FontSizeProperty, chartCaption.GetResourceObservable("Brivirel.Font.Caption"));
            compositionHistogramContent.Children.Add(chartCaption);

            compositionSlicesExpander = Register(nameScope, new Expander {
                Margin = new Thickness(8, 4),
                HorizontalAlignment = HorizontalAlignment.Left,
                Header = "Slices",
                IsExpanded = true
            }, "compositionSlicesExpander");
            distribution.Children.Add(compositionSlicesExpander);

            var slicesGrid = new Grid {
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                Margin = new Thickness(8, 4),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = Brushes.Transparent
            };
            Grid.SetIsSharedSizeScope(slicesGrid, true);
            compositionSlicesExpander.Content = slicesGrid;

            var copyTable = new MenuItem { Header = "Copy table" };
            copyTable.Bind(MenuItem.CommandProperty, new Binding("CompositionVM.CopyTableCommand"));
            var slicesMenu = new ContextMenu();
            slicesMenu.Items.Add(copyTable);
            slicesGrid.ContextMenu = slicesMenu;

            var slicesHeader = new Grid();
            foreach (var group in new[] { "slice", "sliceX", "sliceVolume", "sliceMass" })
                slicesHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = group });
            slicesHeader.Children.Add(SliceHeader("Slice", 0, 16, "Slice number, in order of the composition variable."));
            slicesHeader.Children.Add(SliceHeader("x", 1, 16, "Value of the composition variable in the slice."));
            slicesHeader.Children.Add(SliceHeader("Volume fraction", 2, 16, "Fraction of the phase volume in the slice; the fractions add up to 1."));
            slicesHeader.Children.Add(SliceHeader("Mass fraction", 3, 0, "Fraction of the phase mass in the slice; the fractions add up to 1."));
            slicesGrid.Children.Add(slicesHeader);

            var slices = new ItemsControl {
                ItemTemplate = new FuncDataTemplate<ResultsCompositionSliceRow>((_, _) => BuildCompositionSliceRowTemplate())
            };
            Grid.SetRow(slices, 1);
            slices.Bind(ItemsControl.ItemsSourceProperty, new Binding("CompositionVM.Slices"));
            slicesGrid.Children.Add(slices);

            var rBraggLabel = Label("R-Bragg");
            rBraggLabel.Bind(ToolTip.TipProperty, new Binding("HelpRBragg.Short"));
            var rBraggValue = Value("RBraggText");
            rBraggValue.Bind(ToolTip.TipProperty, new Binding("HelpRBragg.Short"));
            page.Children.Add(Visible(Row(rBraggLabel, rBraggValue), "HasRBragg"));

            var rfLabel = Label("R-F");
            rfLabel.Bind(ToolTip.TipProperty, new Binding("HelpRF.Short"));
            var rfValue = Value("RFText");
            rfValue.Bind(ToolTip.TipProperty, new Binding("HelpRF.Short"));
            page.Children.Add(Visible(Row(rfLabel, rfValue), "HasRBragg"));

            page.Children.Add(Visible(Row(Label("Reflections in R-Bragg"), Value("ReflectionsInRBragg")), "HasRBragg"));

            var rValuesNote = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8, 4) };
            rValuesNote.Bind(TextBlock.TextProperty, new Binding("RBraggNote"));
            page.Children.Add(Visible(rValuesNote, "RBraggNote", StringConverters.IsNotNullOrEmpty));

            var plausibility = Visible(new StackPanel(), "HasFindings");
            page.Children.Add(plausibility);

            var plausibilityHeader = new TextBlock { Text = "Plausibility findings for this phase" };
            plausibilityHeader.Classes.Add("header");
            plausibility.Children.Add(plausibilityHeader);

            var findings = new ItemsControl {
                ItemTemplate = new FuncDataTemplate<PlausibilityItem>((_, _) => BuildPlausibilityItemTemplate())
            };
            findings.Bind(ItemsControl.ItemsSourceProperty, new Binding("Findings"));
            plausibility.Children.Add(findings);

            var explanation = Visible(new Expander { Header = "What R-Bragg and R-F mean", Margin = new Thickness(8, 4) }, "HasRBragg");
            page.Children.Add(explanation);

            var explanationPanel = new StackPanel();
            explanation.Content = explanationPanel;

            var rBraggExplanation = new TextBlock { TextWrapping = TextWrapping.Wrap };
            rBraggExplanation.Bind(TextBlock.TextProperty, new Binding("HelpRBragg.Long"));
            explanationPanel.Children.Add(rBraggExplanation);

            var rfExplanation = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
            rfExplanation.Bind(TextBlock.TextProperty, new Binding("HelpRF.Long"));
            explanationPanel.Children.Add(rfExplanation);

            var detail = new ContentControl();
            Grid.SetColumn(detail, 2);
            detail.Bind(ContentControl.ContentProperty, new Binding("CellVM"));
            pageGrid.Children.Add(detail);

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Setting Name alone does not make the control findable; it must also be registered in the
        /// scope that is later attached to this view.
        /// </summary>
        private static T Register<T>(NameScope scope, T element, string name) where T : StyledElement {
            element.Name = name;
            // The scope holds the name-to-control map that FindControl searches once the scope is
            // attached to the view.
            scope.Register(name, element);
            return element;
        }

        /// <summary>
        /// A null converter binds IsVisible directly, so the path must yield a bool. Paths ending
        /// in ".Length" or "Z" rely on Avalonia's default conversion of the value.
        /// </summary>
        private static T Visible<T>(T control, string path, IValueConverter converter = null) where T : Control {
            // Returning the control lets calls wrap a row inline while it is added to its panel.
            control.Bind(IsVisibleProperty, new Binding(path) { Converter = converter });
            return control;
        }

        private static T Tip<T>(T control, string tip) where T : Control {
            ToolTip.SetTip(control, tip);
            return control;
        }

        /// <summary>
        /// The label stays in column 0. Value and List put their controls in column 1, so any other
        /// control passed here overlaps the label unless its column is set.
        /// </summary>
        private static Grid Row(Control label, Control value) {
            // Auto keeps each label at its natural width, and the star column gives the value the
            // rest of the row.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            grid.Children.Add(label);
            grid.Children.Add(value);
            return grid;
        }

        private static TextBlock Label(string text) {
            var label = new TextBlock { Text = text };
            label.Classes.Add("label");
            label.Classes.Add("minwid");
            return label;
        }

        private static TextBlock BoundLabel(string path) {
            var label = new TextBlock();
            label.Classes.Add("label");
            label.Classes.Add("minwid");
            // Used where the label text itself comes from the view model, as with AmountLabel.
            label.Bind(TextBlock.TextProperty, new Binding(path));
            return label;
        }

        private static TextBlock Value(string path) {
            var value = new TextBlock();
            // Column 1 is what places the value beside its label inside Row.
            Grid.SetColumn(value, 1);
            value.Bind(TextBlock.TextProperty, new Binding(path));
            value.Classes.Add("value");
            return value;
        }

        private static ItemsControl List(string path) {
            var list = new ItemsControl { Margin = new Thickness(0) };
            // Column 1 for the same reason as Value, so a list sits beside its label in Row.
            Grid.SetColumn(list, 1);
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding(path));
            return list;
        }

        /// <summary>
        /// A null automationName leaves the accessible name to come from the content, as for "Bring
        /// back".
        /// </summary>
        private static Button SecondaryButton(string content, string automationName) {
            var button = new Button { Content = content };
            button.Classes.Add("secondary");
            if (automationName != null)
                AutomationProperties.SetName(button, automationName);
            return button;
        }

        /// <summary>
        /// The right margin sets the gap between shared-size columns. The last header passes 0 so
        /// the table ends flush.
        /// </summary>
        private static TextBlock SliceHeader(string text, int column, double rightMargin, string tip) {
            var header = new TextBlock {
                Text = text,
                TextAlignment = TextAlignment.Right,
                Margin = new Thickness(0, 0, rightMargin, 0)
            };
            // The column index must follow the shared-size group order: 0 slice, 1 x, 2 volume, 3
            // mass.
            Grid.SetColumn(header, column);
            header.Classes.Add("label");
            ToolTip.SetTip(header, tip);
            return header;
        }
    }
}
