/*
 * Builds this view's visual tree in code and ties every part to the view model through string
 * binding paths. InitializeComponent loads the markup, adds a brush converter resource and a style
 * that dims TextBlocks with the "unavailable" class, then lays out title, description and a body
 * with a fixed-width parameters column beside the chart. Each Create helper builds one section and
 * registers its named controls in the single NameScope passed down from InitializeComponent. That
 * scope is attached and completed only after every helper has run.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Brivirel.ViewModels.Results;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Automation;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using AvaloniaProgressRing;
using SolteLin;
using LiveChartsCore.SkiaSharpView.Avalonia;

namespace Brivirel.Views.Results;

public partial class ResultsChartView : Brivirel.CustomControls.UserControlViewModelInterface<ResultsChartViewModel>
{

    /// <summary>
    /// Content is assigned after the markup loads, so the grid built here is what shows, while the
    /// loaded markup still supplies the data templates. All names are registered during the build,
    /// and the scope is set on the control and completed at the very end, after both body sections
    /// have been added.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        // The markup holds the manual distribution's template (UserControl.DataTemplates).
        AvaloniaXamlLoader.Load(this);
        Resources.Add("HexBrushConverter", CreateHexBrushConverter());
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("unavailable"))
        {
            Setters = { new Setter(OpacityProperty, 0.5) }
        });

        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
        Content = root;

        var chartTitle = new TextBlock
        {
            Name = "chartTitle",
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameScope.Register("chartTitle", chartTitle);
        Grid.SetRow(chartTitle, 0);
        chartTitle.Bind(TextBlock.TextProperty, new Binding("Label"));
        root.Children.Add(chartTitle);

        var chartDescription = new SelectableTextBlock
        {
            Name = "chartDescription",
            Margin = new Thickness(0, 4, 0, 4),
            Opacity = 0.8,
            TextWrapping = TextWrapping.Wrap
        };
        nameScope.Register("chartDescription", chartDescription);
        Grid.SetRow(chartDescription, 1);
        chartDescription.Bind(TextBlock.TextProperty, new Binding("Description"));
        root.Children.Add(chartDescription);

        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        Grid.SetRow(body, 2);
        root.Children.Add(body);

        body.Children.Add(CreateParametersPanel(nameScope));
        body.Children.Add(CreateChartPanel(nameScope));

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds the left column as a DockPanel with LastChildFill, so the order of adding matters.
    /// The choice selector, argument list and comparison panel each dock to the top in that order.
    /// The series selector is added last without a dock and takes whatever height is left, which
    /// gives its scroller a bounded size.
    /// </summary>
    private DockPanel CreateParametersPanel(NameScope nameScope)
    {
        var parametersPanel = new DockPanel
        {
            Name = "parametersPanel",
            Width = 230,
            Margin = new Thickness(0, 0, 12, 0),
            LastChildFill = true
        };
        nameScope.Register("parametersPanel", parametersPanel);
        // Column 0 is the body's Auto column, so it is as wide as this panel: 230 plus the 12
        // right margin, 242 in all.
        Grid.SetColumn(parametersPanel, 0);

        parametersPanel.Children.Add(CreateChoiceSelector(nameScope));

        // Items are matched by the ResultsChartNumberArgumentViewModel type, and each one gets a
        // fresh control from CreateNumberInput.
        var argumentsList = new ItemsControl
        {
            Name = "argumentsList",
            ItemTemplate = new FuncDataTemplate<ResultsChartNumberArgumentViewModel>((_, _) => CreateNumberInput())
        };
        nameScope.Register("argumentsList", argumentsList);
        DockPanel.SetDock(argumentsList, Dock.Top);
        argumentsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Arguments"));
        // When HasArguments is false, the hidden list takes no space and the sections below move
        // up.
        argumentsList.Bind(IsVisibleProperty, new Binding("HasArguments"));
        parametersPanel.Children.Add(argumentsList);

        parametersPanel.Children.Add(CreateComparisonPanel(nameScope));
        // As the last child, this fills the remaining height of the panel.
        parametersPanel.Children.Add(CreateSeriesSelector(nameScope));

        return parametersPanel;
    }

    /// <summary>
    /// Builds a labelled combo box for the view model's choice options, docked at the top. The
    /// whole block hides when HasChoiceSelector is false.
    /// </summary>
    private StackPanel CreateChoiceSelector(NameScope nameScope)
    {
        var choiceSelector = new StackPanel
        {
            Name = "choiceSelector",
            Margin = new Thickness(0, 0, 0, 8)
        };
        nameScope.Register("choiceSelector", choiceSelector);
        DockPanel.SetDock(choiceSelector, Dock.Top);
        choiceSelector.Bind(IsVisibleProperty, new Binding("HasChoiceSelector"));

        var choiceLabel = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 0, 0, 4)
        };
        choiceLabel.Bind(TextBlock.TextProperty, new Binding("ChoiceLabel"));
        choiceSelector.Children.Add(choiceLabel);

        var choiceOptions = new ComboBox
        {
            Name = "choiceOptions",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<ResultsChartChoiceOptionViewModel>((_, _) => CreateCaptionText())
        };
        nameScope.Register("choiceOptions", choiceOptions);
        choiceOptions.Bind(ItemsControl.ItemsSourceProperty, new Binding("ChoiceOptions"));
        // SelectedItem binds two-way by default in Avalonia, so a pick in the list is written back
        // to SelectedChoice.
        choiceOptions.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedChoice"));
        // The style targets the ComboBoxItem containers, so each item's own view model supplies
        // its IsAvailable and UnavailableReason values.
        choiceOptions.Styles.Add(CreateItemAvailabilityStyle());
        choiceSelector.Children.Add(choiceOptions);

        return choiceSelector;
    }

    /// <summary>
    /// Builds a vertically scrolling section capped at 420 high. The ScrollViewer's visibility
    /// binds against the chart view model. Its inner StackPanel rebinds DataContext to Comparison,
    /// so every path below it resolves against that comparison object, including those in
    /// CreateCompareDistributions.
    /// </summary>
    private ScrollViewer CreateComparisonPanel(NameScope nameScope)
    {
        var comparisonPanel = new ScrollViewer
        {
            Name = "comparisonPanel",
            MaxHeight = 420,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        nameScope.Register("comparisonPanel", comparisonPanel);
        DockPanel.SetDock(comparisonPanel, Dock.Top);
        comparisonPanel.Bind(IsVisibleProperty, new Binding("HasComparison"));

        var comparisonContent = new StackPanel { Spacing = 4 };
        comparisonContent.Bind(DataContextProperty, new Binding("Comparison"));
        comparisonPanel.Content = comparisonContent;

        comparisonContent.Children.Add(new TextBlock
        {
            Text = "Size axis",
            FontWeight = FontWeight.SemiBold
        });

        var sizeAxis = new ComboBox
        {
            Name = "sizeAxis",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<SizeQuantityOption>((_, _) => CreateTitleText())
        };
        nameScope.Register("sizeAxis", sizeAxis);
        sizeAxis.Bind(ItemsControl.ItemsSourceProperty, new Binding("QuantityOptions"));
        sizeAxis.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedQuantity"));
        // The tip names V^(1/3) as the default once a distribution is compared; nothing here sets
        // that value.
        ToolTip.SetTip(sizeAxis, "The size the curves are drawn against. Native size is the size the model refines. Default: Native size, or V^(1/3) once a distribution is compared.");
        comparisonContent.Children.Add(sizeAxis);

        // Three equal star columns are separated by 4-pixel gap columns, so the index boxes go in
        // columns 0, 2 and 4.
        var sizeDirection = new Grid
        {
            Name = "sizeDirection",
            ColumnDefinitions = new ColumnDefinitions("*,4,*,4,*")
        };
        nameScope.Register("sizeDirection", sizeDirection);
        sizeDirection.Bind(IsVisibleProperty, new Binding("IsDirection"));
        sizeDirection.Children.Add(CreateDirectionIndex("u", 0, "U", "First index of the direction [u v w]. Default: 1"));
        sizeDirection.Children.Add(CreateDirectionIndex("v", 2, "V", "Second index of the direction [u v w]. Default: 0"));
        sizeDirection.Children.Add(CreateDirectionIndex("w", 4, "W", "Third index of the direction [u v w]. Default: 0"));
        comparisonContent.Children.Add(sizeDirection);

        var sizeDirectionError = new TextBlock { Name = "sizeDirectionError" };
        nameScope.Register("sizeDirectionError", sizeDirectionError);
        sizeDirectionError.Classes.Add("fieldError");
        sizeDirectionError.Bind(TextBlock.TextProperty, new Binding("DirectionError"));
        // The error line shares IsDirection with the index boxes, so it is present whenever they
        // are, even if DirectionError is empty.
        sizeDirectionError.Bind(IsVisibleProperty, new Binding("IsDirection"));
        comparisonContent.Children.Add(sizeDirectionError);

        comparisonContent.Children.Add(CreateCompareDistributions(nameScope));

        var comparisonNotes = new TextBlock
        {
            Name = "comparisonNotes",
            TextWrapping = TextWrapping.Wrap
        };
        nameScope.Register("comparisonNotes", comparisonNotes);
        // The brush comes from a resource observable, so the text follows the resource if it
        // changes, for example with a theme.
        comparisonNotes.Bind(TextBlock.ForegroundProperty, comparisonNotes.GetResourceObservable("Brivirel.Brush.Caution"));
        comparisonNotes.Bind(TextBlock.TextProperty, new Binding("NotesText"));
        comparisonNotes.Bind(IsVisibleProperty, new Binding("HasNotes"));
        comparisonContent.Children.Add(comparisonNotes);

        return comparisonPanel;
    }

    /// <summary>
    /// Creates one index box for a [u v w] direction. The index letter is both the floating
    /// watermark and the accessible name, and the box binds its Value to valuePath and sits in the
    /// given grid column. For example, ("v", 2, "V", tip) gives a box labelled v in column 2, bound
    /// to V.
    /// </summary>
    private static TextBoxNumber CreateDirectionIndex(string index, int column, string valuePath, string tip)
    {
        var directionIndex = new TextBoxNumber
        {
            Watermark = index,
            UseFloatingWatermark = true
        };
        AutomationProperties.SetName(directionIndex, index);
        Grid.SetColumn(directionIndex, column);
        directionIndex.Bind(TextBoxNumber.ValueProperty, new Binding(valuePath));
        ToolTip.SetTip(directionIndex, tip);
        return directionIndex;
    }

    /// <summary>
    /// Builds the collapsible comparison area under the Comparison data context. It holds a notice
    /// or picker for available sources, the list of sources already compared, and a header, notice
    /// and list for manual distributions.
    /// </summary>
    private Expander CreateCompareDistributions(NameScope nameScope)
    {
        var compareDistributions = new Expander
        {
            Name = "compareDistributions",
            Header = "Compare distributions",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 4, 0, 0)
        };
        nameScope.Register("compareDistributions", compareDistributions);

        var distributions = new StackPanel { Spacing = 4 };
        compareDistributions.Content = distributions;

        var noComparisonSource = new TextBlock
        {
            Name = "noComparisonSource",
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.8,
            Text = "No other size distribution to compare. Run another phase with a size model, or save a model after a run."
        };
        nameScope.Register("noComparisonSource", noComparisonSource);
        // The leading "!" negates the bound value. The notice and the picker below bind to the
        // same HasAvailable flag, so exactly one of them shows.
        noComparisonSource.Bind(IsVisibleProperty, new Binding("!HasAvailable"));
        distributions.Children.Add(noComparisonSource);

        var sourcePicker = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        sourcePicker.Bind(IsVisibleProperty, new Binding("HasAvailable"));
        distributions.Children.Add(sourcePicker);

        var comparisonSources = new ComboBox
        {
            Name = "comparisonSources",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<SizeComparisonSource>((_, _) => CreateNameText())
        };
        nameScope.Register("comparisonSources", comparisonSources);
        comparisonSources.Bind(ItemsControl.ItemsSourceProperty, new Binding("Available"));
        comparisonSources.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedAvailable"));
        comparisonSources.Styles.Add(CreateItemAvailabilityStyle());
        sourcePicker.Children.Add(comparisonSources);

        var addComparisonSource = new Button
        {
            Name = "addComparisonSource",
            Margin = new Thickness(4, 0, 0, 0),
            Content = CreateAddIcon()
        };
        nameScope.Register("addComparisonSource", addComparisonSource);
        Grid.SetColumn(addComparisonSource, 1);
        addComparisonSource.Classes.Add("subtle");
        // No CommandParameter is set, so AddSource runs with a null parameter.
        addComparisonSource.Bind(Button.CommandProperty, new Binding("AddSource"));
        ToolTip.SetTip(addComparisonSource, "Add the selected distribution to the chart");
        AutomationProperties.SetName(addComparisonSource, "Add the selected distribution to the chart");
        sourcePicker.Children.Add(addComparisonSource);

        // Each compared source gets a control from CreateDistributionItem, chosen by the
        // SizeComparisonSource type.
        var comparedSources = new ItemsControl
        {
            Name = "comparedSources",
            ItemTemplate = new FuncDataTemplate<SizeComparisonSource>((_, _) => CreateDistributionItem())
        };
        nameScope.Register("comparedSources", comparedSources);
        comparedSources.Bind(ItemsControl.ItemsSourceProperty, new Binding("Compared"));
        distributions.Children.Add(comparedSources);

        var manualHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 4, 0, 0)
        };
        distributions.Children.Add(manualHeader);

        manualHeader.Children.Add(new TextBlock
        {
            Text = "Manual distributions",
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        });

        var addManualDistribution = new Button
        {
            Name = "addManualDistribution",
            Content = CreateAddIcon()
        };
        nameScope.Register("addManualDistribution", addManualDistribution);
        Grid.SetColumn(addManualDistribution, 1);
        addManualDistribution.Classes.Add("subtle");
        addManualDistribution.Bind(Button.CommandProperty, new Binding("AddManual"));
        ToolTip.SetTip(addManualDistribution, "Add a distribution typed by hand, for example from TEM");
        AutomationProperties.SetName(addManualDistribution, "Add a distribution typed by hand");
        manualHeader.Children.Add(addManualDistribution);

        var noManualDistribution = new TextBlock
        {
            Name = "noManualDistribution",
            TextWrapping = TextWrapping.Wrap,
            Opacity = 0.8,
            Text = "No manual distribution. Add one to compare with a measured size, for example from TEM."
        };
        nameScope.Register("noManualDistribution", noManualDistribution);
        // Negated like the source notice, so it shows only while HasManual is false.
        noManualDistribution.Bind(IsVisibleProperty, new Binding("!HasManual"));
        distributions.Children.Add(noManualDistribution);

        // No ItemTemplate is set here. Items are rendered by a data template found by searching up
        // the tree, which reaches the UserControl.DataTemplates loaded from markup.
        var manualDistributions = new ItemsControl
        {
            Name = "manualDistributions"
        };
        nameScope.Register("manualDistributions", manualDistributions);
        manualDistributions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Manual"));
        distributions.Children.Add(manualDistributions);

        return compareDistributions;
    }

    /// <summary>
    /// Builds the series list as a DockPanel with LastChildFill. The label and filter dock at the
    /// top and the limit warning docks at the bottom. The warning must be added before the
    /// scroller, because the scroller, added last, fills the space between and scrolls its options.
    /// </summary>
    private DockPanel CreateSeriesSelector(NameScope nameScope)
    {
        var seriesSelector = new DockPanel
        {
            Name = "seriesSelector",
            LastChildFill = true
        };
        nameScope.Register("seriesSelector", seriesSelector);
        seriesSelector.Bind(IsVisibleProperty, new Binding("HasSeriesSelector"));

        var seriesLabel = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 4, 0, 4)
        };
        DockPanel.SetDock(seriesLabel, Dock.Top);
        seriesLabel.Bind(TextBlock.TextProperty, new Binding("SeriesLabel"));
        seriesSelector.Children.Add(seriesLabel);

        var seriesFilter = new TextBox
        {
            Name = "seriesFilter",
            PlaceholderText = "Filter"
        };
        AutomationProperties.SetName(seriesFilter, "Filter");
        nameScope.Register("seriesFilter", seriesFilter);
        DockPanel.SetDock(seriesFilter, Dock.Top);
        // TextBox.Text binds two-way by default, so typing updates SeriesFilter. The options list
        // below shows FilteredOptions, which the view model supplies.
        seriesFilter.Bind(TextBox.TextProperty, new Binding("SeriesFilter"));
        ToolTip.SetTip(seriesFilter, "Type part of the label, for example 2 2");
        seriesSelector.Children.Add(seriesFilter);

        var selectionLimit = new TextBlock
        {
            Name = "selectionLimit",
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap
        };
        nameScope.Register("selectionLimit", selectionLimit);
        DockPanel.SetDock(selectionLimit, Dock.Bottom);
        selectionLimit.Bind(TextBlock.ForegroundProperty, selectionLimit.GetResourceObservable("Brivirel.Brush.Caution"));
        selectionLimit.Bind(TextBlock.TextProperty, new Binding("SelectionLimitText"));
        // The warning is present only while IsAtSelectionLimit is true, and its text comes from
        // SelectionLimitText.
        selectionLimit.Bind(IsVisibleProperty, new Binding("IsAtSelectionLimit"));
        seriesSelector.Children.Add(selectionLimit);

        var seriesScroller = new ScrollViewer { Margin = new Thickness(0, 4, 0, 0) };
        seriesSelector.Children.Add(seriesScroller);

        var seriesOptions = new ItemsControl
        {
            Name = "seriesOptions",
            ItemTemplate = new FuncDataTemplate<ResultsChartSeriesOptionViewModel>((_, _) => BuildSeriesToggle())
        };
        nameScope.Register("seriesOptions", seriesOptions);
        seriesOptions.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredOptions"));
        seriesScroller.Content = seriesOptions;

        return seriesSelector;
    }

    /// <summary>
    /// A plain Panel stacks its children in the same space, so the progress ring is drawn centred
    /// over the chart. The panel goes in the body's star column and takes the width the parameters
    /// column leaves.
    /// </summary>
    private Panel CreateChartPanel(NameScope nameScope)
    {
        var chartPanel = new Panel();
        Grid.SetColumn(chartPanel, 1);

        var chart = new CartesianChart
        {
            Name = "chart",
            LegendPosition = LiveChartsCore.Measure.LegendPosition.Right,
            TooltipPosition = LiveChartsCore.Measure.TooltipPosition.Top,
            ZoomMode = LiveChartsCore.Measure.ZoomAndPanMode.Both
        };
        nameScope.Register("chart", chart);
        // The axes are bound explicitly as OneWay, so the chart only reads AxisX and AxisY and
        // never writes them back.
        chart.Bind(CartesianChart.XAxesProperty, new Binding("AxisX") { Mode = BindingMode.OneWay });
        chart.Bind(CartesianChart.YAxesProperty, new Binding("AxisY") { Mode = BindingMode.OneWay });
        chart.Bind(CartesianChart.SeriesProperty, new Binding("Series"));
        chart.Bind(CartesianChart.SectionsProperty, new Binding("MarkerSections"));
        chart.Bind(CartesianChart.VisualElementsProperty, new Binding("MarkerLabels"));
        chart.Bind(CartesianChart.LegendTextPaintProperty, new Binding("LegendTextPaint"));

        // The three entries differ only in their header and the format string passed as the
        // command parameter.
        var saveMenu = new MenuFlyout();
        saveMenu.Items.Add(CreateSaveMenuItem("Save as text…", "txt"));
        saveMenu.Items.Add(CreateSaveMenuItem("Save as PNG…", "png"));
        saveMenu.Items.Add(CreateSaveMenuItem("Save as SVG…", "svg"));
        chart.ContextFlyout = saveMenu;
        // The keyboard opens the chart's menu too (as ResultsChartView.axaml.cs's constructor did).
        Brivirel.CustomControls.ChartKeyboardMenu.Attach(chart, null);
        chartPanel.Children.Add(chart);

        // IsActive and IsVisible both follow IsProcessingData, so the ring spins and shows only
        // while data is being processed and is otherwise removed from view.
        var processingRing = new ProgressRing
        {
            Name = "processingRing",
            Width = 50,
            Height = 50,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameScope.Register("processingRing", processingRing);
        processingRing.Bind(TemplatedControl.ForegroundProperty, processingRing.GetResourceObservable("Brivirel.Brush.Accent"));
        processingRing.Bind(ProgressRing.IsActiveProperty, new Binding("IsProcessingData"));
        processingRing.Bind(IsVisibleProperty, new Binding("IsProcessingData"));
        chartPanel.Children.Add(processingRing);

        return chartPanel;
    }

    /// <summary>
    /// Creates one save entry that calls ExecuteSaveToFile, resolved from the item's data context,
    /// with the format as its parameter. For example, ("Save as PNG…", "png") gives an item that
    /// runs the command with "png".
    /// </summary>
    private static MenuItem CreateSaveMenuItem(string header, string format)
    {
        var menuItem = new MenuItem
        {
            Header = header,
            CommandParameter = format
        };
        menuItem.Bind(MenuItem.CommandProperty, new Binding("ExecuteSaveToFile"));
        return menuItem;
    }

    /// <summary>
    /// Returns a new ComboBoxItem style each time it is called, so each combo box that adds it gets
    /// its own instance. Unavailable items are disabled but still show UnavailableReason as a
    /// tooltip, because ShowOnDisabled is true.
    /// </summary>
    private static Style CreateItemAvailabilityStyle()
    {
        return new Style(x => x.OfType<ComboBoxItem>())
        {
            Setters =
            {
                new Setter(InputElement.IsEnabledProperty, new Binding("IsAvailable")),
                new Setter(ToolTip.TipProperty, new Binding("UnavailableReason")),
                new Setter(ToolTip.ShowOnDisabledProperty, true)
            }
        };
    }

    /// <summary>
    /// Creates a 12 by 12 icon from the application's "icon_add" resource. If there is no current
    /// application, or the resource is missing or is not a Geometry, Data stays null and the icon
    /// draws nothing.
    /// </summary>
    private static PathIcon CreateAddIcon()
    {
        return new PathIcon
        {
            Width = 12,
            Height = 12,
            Data = Application.Current?.FindResource("icon_add") as Geometry
        };
    }
}
