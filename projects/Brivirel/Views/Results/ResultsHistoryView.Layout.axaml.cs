/*
 * Builds the History page in code: the styles, the mode bar, the run map, the details of the
 * selected run and the actions on it. Every control reads its data through bindings to the
 * DataContext, so nothing here holds state beyond control references. Children are created before
 * the parents that list them. The named controls are registered in a new name scope only after
 * Content is set. mapFocusHost shares the outer grid cell with pageGrid and starts hidden.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

public partial class ResultsHistoryView : UserControl
{
    /// <summary>
    /// Every field is assigned once in InitializeComponent and registered in the name scope under
    /// its Name, so null! holds only until that call.
    /// </summary>
    private Decorator mapFocusHost = null!;
    /// <summary>
    /// Rows are the title, the banner and row 2. emptyState and contentGrid both sit in row 2, and
    /// their IsEmpty and !IsEmpty bindings let only one show.
    /// </summary>
    private Grid pageGrid = null!;
    private EmptyState emptyState = null!;
    private Grid contentGrid = null!;
    private Decorator mapPageHost = null!;
    private Grid mapPane = null!;
    private RadioButton qualityMapMode = null!;
    private RadioButton treeMode = null!;
    private CheckBox currentPathOnly = null!;
    private Button focusMap = null!;
    private Button exitMapFocus = null!;
    private Button detachMap = null!;
    /// <summary>
    /// Visible only while MapFocus.Window.IsDetached is true. It is the opposite of detachMap's
    /// binding, so the bar shows either the detach button or this notice.
    /// </summary>
    private StackPanel mapDetachedNotice = null!;
    private Button bringBackMap = null!;
    private Decorator mapHost = null!;
    private Grid mapContent = null!;
    private ScrollViewer mapScroll = null!;
    /// <summary>
    /// Sized by MapWidth and MapHeight. As a Panel, it draws mapLinks, then mapPoints, then
    /// branchName on top.
    /// </summary>
    private Panel mapCanvas = null!;
    private RunHistoryLinksControl mapLinks = null!;
    /// <summary>
    /// A style on this control sets Canvas.Left and Canvas.Top of each item presenter from the
    /// point's X and Y.
    /// </summary>
    private ItemsControl mapPoints = null!;
    private TextBox branchName = null!;
    private WrapPanel mapLegend = null!;
    /// <summary>
    /// Column 1 of contentGrid is fixed at 320 pixels. Horizontal scrolling is disabled so wrapping
    /// text fits that width. Its content is hidden while Detail is null.
    /// </summary>
    private ScrollViewer detailPanel = null!;
    /// <summary>
    /// The tooltip shows RestoreDisabledReason and falls back to the description when that is null.
    /// ShowOnDisabled lets the reason appear on a disabled button.
    /// </summary>
    private Button restoreRun = null!;
    private Button compareRun = null!;
    /// <summary>
    /// pinRun and pinName share one Panel cell. Their opposite PinEdit.IsEditing bindings show the
    /// button or the name box, never both.
    /// </summary>
    private Button pinRun = null!;
    private TextBox pinName = null!;

    /// <summary>
    /// Builds the page: the mode bar and the run map on the left, the details
    /// of the selected run on the right, and the host used while the map is focused.
    /// </summary>
    private void InitializeComponent()
    {
        Styles.Add(new Style(x => x.OfType<ItemsControl>().Name("mapPoints").Child().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(Canvas.LeftProperty, new Binding("X")),
                new Setter(Canvas.TopProperty, new Binding("Y")),
                new Setter(Motion.SmoothOffsetProperty, true),
            },
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("mapPoint"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 44d),
                new Setter(Layoutable.HeightProperty, 44d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(22)),
            },
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("mapPoint").Class("selected"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Brivirel.Brush.AccentSubtle")),
            },
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("caution"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Brivirel.Brush.Caution")),
            },
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("muted"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Brivirel.Brush.TextMuted")),
            },
        });

        mapFocusHost = new Decorator { Name = "mapFocusHost", Margin = new Thickness(8), IsVisible = false };

        emptyState = new EmptyState
        {
            Name = "emptyState",
            [Grid.RowProperty] = 2,
            ButtonText = "Go to Model",
            [!EmptyState.CommandProperty] = new Binding("GoToModelCommand"),
            [!IsVisibleProperty] = new Binding("IsEmpty"),
            Text = "No runs yet. Each run of the model is recorded here, with the branches you try.",
        };

        // The mode bar above the map.
        qualityMapMode = new RadioButton
        {
            Name = "qualityMapMode",
            Margin = new Thickness(0, 0, 8, 0),
            Content = "Quality map",
            GroupName = "historyMode",
            [!ToggleButton.IsCheckedProperty] = new Binding("IsQualityMapMode"),
            [ToolTip.TipProperty] = "Each run at the height of its χ² (log scale): lower is better.",
        };
        treeMode = new RadioButton
        {
            Name = "treeMode",
            Margin = new Thickness(0, 0, 16, 0),
            Content = "Tree",
            GroupName = "historyMode",
            [!ToggleButton.IsCheckedProperty] = new Binding("IsTreeMode"),
            [ToolTip.TipProperty] = "One lane per branch, the path to the model in the editor on top.",
        };
        currentPathOnly = new CheckBox
        {
            Name = "currentPathOnly",
            Margin = new Thickness(0, 0, 16, 0),
            Content = "Current path only",
            [!ToggleButton.IsCheckedProperty] = new Binding("CurrentPathOnly"),
            [ToolTip.TipProperty] = "Show only the runs that led to the model in the editor. Default: off.",
        };
        focusMap = new Button
        {
            Name = "focusMap",
            Margin = new Thickness(0, 0, 8, 0),
            [AutomationProperties.NameProperty] = "Focus",
            Classes = { "secondary" },
            [!Button.CommandProperty] = new Binding("MapFocus.FocusCommand"),
            Content = "Focus",
            [!IsVisibleProperty] = new Binding("!MapFocus.Focused"),
            [ToolTip.TipProperty] = "Show only the map, large, to inspect it",
        };
        exitMapFocus = new Button
        {
            Name = "exitMapFocus",
            Margin = new Thickness(0, 0, 8, 0),
            [AutomationProperties.NameProperty] = "Back to the page",
            Classes = { "secondary" },
            [!Button.CommandProperty] = new Binding("MapFocus.ExitFocusCommand"),
            Content = "Back to the page",
            [!IsVisibleProperty] = new Binding("MapFocus.Focused"),
            [ToolTip.TipProperty] = "Show the run details again (Esc).",
        };
        detachMap = new Button
        {
            Name = "detachMap",
            [AutomationProperties.NameProperty] = "Open in a window",
            Classes = { "secondary" },
            [!Button.CommandProperty] = new Binding("MapFocus.Window.DetachCommand"),
            Content = "Open in a window",
            [!IsVisibleProperty] = new Binding("!MapFocus.Window.IsDetached"),
            [ToolTip.TipProperty] = "Move the map to a separate window, for a second monitor. Closing the window brings it back here.",
        };

        // Shown instead of the map while it lives in its own window.
        bringBackMap = new Button
        {
            Name = "bringBackMap",
            Classes = { "secondary" },
            [!Button.CommandProperty] = new Binding("MapFocus.Window.BringBackCommand"),
            Content = "Bring back",
        };
        mapDetachedNotice = new StackPanel
        {
            Name = "mapDetachedNotice",
            [Grid.RowProperty] = 1,
            Margin = new Thickness(8, 4, 8, 4),
            [!IsVisibleProperty] = new Binding("MapFocus.Window.IsDetached"),
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new TextBlock { VerticalAlignment = VerticalAlignment.Center, Classes = { "muted" }, Text = "Shown in a separate window" },
                bringBackMap,
            },
        };

        // The map: links drawn under the run points, and the branch name editor on top.
        mapLinks = new RunHistoryLinksControl
        {
            Name = "mapLinks",
            [!RunHistoryLinksControl.BranchesProperty] = new Binding("Branches"),
            [!RunHistoryLinksControl.CutsProperty] = new Binding("Cuts"),
            [!RunHistoryLinksControl.LinksProperty] = new Binding("Links"),
            [!RunHistoryLinksControl.ModeProperty] = new Binding("Mode"),
            [!RunHistoryLinksControl.NotAvailableYProperty] = new Binding("NotAvailableY"),
            [!RunHistoryLinksControl.PlotBottomProperty] = new Binding("PlotBottom"),
            [!RunHistoryLinksControl.PlotTopProperty] = new Binding("PlotTop"),
            [!RunHistoryLinksControl.PointsProperty] = new Binding("Points"),
            [!RunHistoryLinksControl.TicksProperty] = new Binding("Ticks"),
        };
        mapPoints = new ItemsControl
        {
            Name = "mapPoints",
            [!ItemsControl.ItemsSourceProperty] = new Binding("Points"),
            ItemsPanel = new FuncTemplate<Panel?>(BuildPointsPanel),
            ItemTemplate = new FuncDataTemplate<RunHistoryPointViewModel>((_, _) => BuildPointTemplate()),
        };
        branchName = new TextBox
        {
            Name = "branchName",
            MinWidth = 160,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            [!InlineEditBox.EditProperty] = new Binding("BranchEdit"),
            [AutomationProperties.NameProperty] = "Branch name",
            [!IsVisibleProperty] = new Binding("BranchEdit.IsEditing"),
            PlaceholderText = "Branch name",
            [!TextBox.TextProperty] = new Binding("BranchEdit.Text"),
            [ToolTip.TipProperty] = "Enter keeps the name, Escape undoes it",
        };
        mapCanvas = new Panel
        {
            Name = "mapCanvas",
            [!WidthProperty] = new Binding("MapWidth"),
            [!HeightProperty] = new Binding("MapHeight"),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Children = { mapLinks, mapPoints, branchName },
        };
        mapScroll = new ScrollViewer
        {
            Name = "mapScroll",
            [Grid.RowProperty] = 0,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = mapCanvas,
        };

        mapLegend = new WrapPanel
        {
            Name = "mapLegend",
            [Grid.RowProperty] = 1,
            Margin = new Thickness(8, 4, 8, 4),
            Children =
            {
                LegendEntry(new RunHistoryMarker { Width = 24, Height = 24, Shape = RunHistoryShape.SmallCircle }, "Step, Interpret", true),
                LegendEntry(new RunHistoryMarker { Width = 24, Height = 24, Shape = RunHistoryShape.Circle }, "Walk", true),
                LegendEntry(new RunHistoryMarker { Width = 24, Height = 24, Shape = RunHistoryShape.Diamond }, "Marathon", true),
                LegendEntry(new RunHistoryMarker { Width = 24, Height = 24, Shape = RunHistoryShape.Square }, "Telchar", true),
                LegendEntry(new RunHistoryMarker { Width = 24, Height = 24, IsAgent = true, Shape = RunHistoryShape.Square }, "Run by the AI agent", true),
                LegendEntry(new RunHistoryMarker { Width = 32, Height = 32, IsHead = true, Shape = RunHistoryShape.Square }, "Model in the editor", true),
                LegendEntry(new RunHistoryMarker { Width = 24, Height = 24, IsPinned = true, Shape = RunHistoryShape.Square }, "Pinned", true),
                LegendEntry(new RunHistoryMarker { Width = 32, Height = 32, HasWarning = true, Shape = RunHistoryShape.Square }, "Warnings", false),
            },
        };

        mapContent = new Grid
        {
            Name = "mapContent",
            RowDefinitions = new RowDefinitions("*,Auto"),
            Children = { mapScroll, mapLegend },
        };
        mapHost = new Decorator { Name = "mapHost", [Grid.RowProperty] = 2, Child = mapContent };

        mapPane = new Grid
        {
            Name = "mapPane",
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            Children =
            {
                new WrapPanel
                {
                    [Grid.RowProperty] = 0,
                    Margin = new Thickness(8, 4, 8, 4),
                    Orientation = Orientation.Horizontal,
                    Children = { qualityMapMode, treeMode, currentPathOnly, focusMap, exitMapFocus, detachMap },
                },
                mapDetachedNotice,
                mapHost,
            },
        };
        mapPageHost = new Decorator { Name = "mapPageHost", [Grid.ColumnProperty] = 0, Child = mapPane };

        // The details of the selected run.
        Grid runFacts = new()
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto"),
            Children =
            {
                DetailLabel(0, "Mode", null),
                DetailValue(0, "Detail.Mode", false),
                DetailLabel(1, "Started", null),
                DetailValue(1, "Detail.Started", false),
                DetailLabel(2, "Run by", null),
                DetailValue(2, "Detail.Origin", false),
                DetailLabel(3, "Outcome", null),
                DetailValue(3, "Detail.Outcome", true),
                DetailLabel(4, "Branch", "Detail.Branch"),
                DetailValue(4, "Detail.Branch", false),
                DetailLabel(5, "Pin", "Detail.Pinned"),
                DetailValue(5, "Detail.Pinned", false),
                new TextBlock
                {
                    [Grid.RowProperty] = 6,
                    Classes = { "label" },
                    Text = "χ²",
                    [!ToolTip.TipProperty] = new Binding("Detail.Chi2ToolTip"),
                },
                new StackPanel
                {
                    [Grid.RowProperty] = 6,
                    [Grid.ColumnProperty] = 1,
                    Margin = new Thickness(8, 0, 0, 0),
                    Children =
                    {
                        new TextBlock
                        {
                            Classes = { "value" },
                            [!TextBlock.TextProperty] = new Binding("Detail.Chi2"),
                            [!ToolTip.TipProperty] = new Binding("Detail.Chi2ToolTip"),
                        },
                        DetailNote("Detail.Chi2Reason", true),
                    },
                },
                DetailLabel(7, "Rwp", null),
                new StackPanel
                {
                    [Grid.RowProperty] = 7,
                    [Grid.ColumnProperty] = 1,
                    Margin = new Thickness(8, 0, 0, 0),
                    Children =
                    {
                        new TextBlock { Classes = { "value" }, [!TextBlock.TextProperty] = new Binding("Detail.Rwp") },
                        DetailNote("Detail.RwpReason", false),
                        DetailNote("Detail.RwpChange", true),
                    },
                },
            },
        };

        StackPanel changes = new()
        {
            [!IsVisibleProperty] = new Binding("Detail.HasChangedBefore") { FallbackValue = false },
            Spacing = 4,
            Children =
            {
                new TextBlock { Classes = { "label" }, Text = "Changed before this run" },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Detail.ChangedBefore"),
                    ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildWrappedTextTemplate()),
                },
            },
        };

        StackPanel refined = new()
        {
            [!IsVisibleProperty] = new Binding("Detail.HasRefined") { FallbackValue = false },
            Spacing = 4,
            Children =
            {
                new TextBlock { Classes = { "label" }, Text = "Refined parameters" },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
                    Children =
                    {
                        new TextBlock { [Grid.ColumnProperty] = 0, Classes = { "label" }, Text = "Parameter" },
                        RefinedHeader(1, "After", "The value this run left."),
                        RefinedHeader(2, "Change", "After minus before."),
                        RefinedHeader(3, "Change/esd", "The change divided by the esd of the value: above 3 the change is significant."),
                    },
                },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Detail.Refined"),
                    ItemTemplate = new FuncDataTemplate<RunHistoryRefinedRow>((_, _) => (Control)XamlClosure_61.Build_4(null)),
                },
                new Button
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Classes = { "secondary" },
                    [!Button.CommandProperty] = new Binding("CopyTableCommand"),
                    Content = "Copy table",
                    [ToolTip.TipProperty] = "Copy the refined parameters as text, to paste in a spreadsheet.",
                },
            },
        };

        StackPanel warnings = new()
        {
            [!IsVisibleProperty] = new Binding("Detail.HasWarnings") { FallbackValue = false },
            Spacing = 4,
            Children =
            {
                new TextBlock { Classes = { "label" }, Text = "Warnings" },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Detail.Warnings"),
                    ItemTemplate = new FuncDataTemplate<string>((_, _) => (Control)XamlClosure_61.Build_5(null)),
                },
            },
        };

        restoreRun = new Button
        {
            Name = "restoreRun",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Classes = { "primary" },
            [!Button.CommandProperty] = new Binding("RestoreCommand"),
            Content = "Restore this model",
            [ToolTip.ShowOnDisabledProperty] = true,
            [!ToolTip.TipProperty] = new Binding("RestoreDisabledReason")
            {
                TargetNullValue = "Put the model of this run in the editor. The editor shows the change first.",
            },
        };
        compareRun = new Button
        {
            Name = "compareRun",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Classes = { "secondary" },
            [!Button.CommandProperty] = new Binding("CompareWithCurrentCommand"),
            Content = "Compare with current",
            [ToolTip.ShowOnDisabledProperty] = true,
            [!ToolTip.TipProperty] = new Binding("CompareDisabledReason")
            {
                TargetNullValue = "Test this run against the current result with the Hamilton test, in Compare models.",
            },
        };
        pinRun = new Button
        {
            Name = "pinRun",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Classes = { "secondary" },
            [!Button.CommandProperty] = new Binding("PinCommand"),
            [!ContentControl.ContentProperty] = new Binding("PinCaption"),
            [!IsVisibleProperty] = new Binding("!PinEdit.IsEditing"),
            [ToolTip.TipProperty] = "Give this run a name. Pinned runs are listed in Compare models.",
        };
        pinName = new TextBox
        {
            Name = "pinName",
            [!InlineEditBox.EditProperty] = new Binding("PinEdit"),
            [AutomationProperties.NameProperty] = "Pin name",
            [!IsVisibleProperty] = new Binding("PinEdit.IsEditing"),
            PlaceholderText = "Pin name",
            [!TextBox.TextProperty] = new Binding("PinEdit.Text"),
            [ToolTip.TipProperty] = "Enter keeps the name, Escape undoes it",
        };

        StackPanel actions = new()
        {
            Spacing = 8,
            Children =
            {
                restoreRun,
                new TextBlock
                {
                    Classes = { "caution" },
                    [!IsVisibleProperty] = new Binding("RestoreWarning") { Converter = StringConverters.IsNotNullOrEmpty },
                    [!TextBlock.TextProperty] = new Binding("RestoreWarning"),
                    TextWrapping = TextWrapping.Wrap,
                },
                new TextBlock
                {
                    Classes = { "muted" },
                    [!IsVisibleProperty] = new Binding("RestoreDisabledReason") { Converter = StringConverters.IsNullOrEmpty },
                    [!TextBlock.TextProperty] = new Binding("RestoreNote"),
                    TextWrapping = TextWrapping.Wrap,
                },
                compareRun,
                new Panel { Children = { pinRun, pinName } },
                new Button
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Classes = { "secondary" },
                    [!Button.CommandProperty] = new Binding("GoToModelCommand"),
                    Content = "Go to Model",
                    [ToolTip.TipProperty] = "Open the Model page, where the editor holds the model.",
                },
            },
        };

        detailPanel = new ScrollViewer
        {
            Name = "detailPanel",
            [Grid.ColumnProperty] = 1,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = new StackPanel
            {
                Margin = new Thickness(8),
                [!IsVisibleProperty] = new Binding("Detail") { Converter = ObjectConverters.IsNotNull },
                Spacing = 8,
                Children =
                {
                    new TextBlock
                    {
                        Classes = { "header" },
                        [!TextBlock.TextProperty] = new Binding("Detail.Title"),
                        TextWrapping = TextWrapping.Wrap,
                    },
                    runFacts,
                    changes,
                    refined,
                    warnings,
                    actions,
                },
            },
        };

        contentGrid = new Grid
        {
            Name = "contentGrid",
            [Grid.RowProperty] = 2,
            ColumnDefinitions = new ColumnDefinitions("*,320"),
            [!IsVisibleProperty] = new Binding("!IsEmpty"),
            Children = { mapPageHost, detailPanel },
        };

        pageGrid = new Grid
        {
            Name = "pageGrid",
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            Children =
            {
                new StackPanel
                {
                    [Grid.RowProperty] = 0,
                    Margin = new Thickness(8, 8, 8, 4),
                    Spacing = 4,
                    Children =
                    {
                        new TextBlock { Classes = { "title" }, Text = "History" },
                        new TextBlock { Classes = { "muted" }, [!TextBlock.TextProperty] = new Binding("Subtitle") },
                    },
                },
                new TextBlock
                {
                    [Grid.RowProperty] = 1,
                    Margin = new Thickness(8, 0, 8, 4),
                    Classes = { "caution" },
                    [!IsVisibleProperty] = new Binding("Banner") { Converter = StringConverters.IsNotNullOrEmpty },
                    [!TextBlock.TextProperty] = new Binding("Banner"),
                    TextWrapping = TextWrapping.Wrap,
                },
                emptyState,
                contentGrid,
            },
        };

        Content = new Grid { Children = { mapFocusHost, pageGrid } };

        NameScope nameScope = new();
        foreach (Control named in new Control[]
                 {
                     mapFocusHost, pageGrid, emptyState, contentGrid, mapPageHost, mapPane,
                     qualityMapMode, treeMode, currentPathOnly, focusMap, exitMapFocus, detachMap,
                     mapDetachedNotice, bringBackMap, mapHost, mapContent, mapScroll, mapCanvas,
                     mapLinks, mapPoints, branchName, mapLegend, detailPanel, restoreRun,
                     compareRun, pinRun, pinName,
                 })
        {
            nameScope.Register(named.Name!, named);
        }
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// The last legend entry passes spaced false so the wrap panel ends without a trailing 16-pixel
    /// gap.
    /// </summary>
    private static StackPanel LegendEntry(RunHistoryMarker marker, string text, bool spaced)
    {
        return new StackPanel
        {
            Margin = spaced ? new Thickness(0, 0, 16, 0) : default,
            Orientation = Orientation.Horizontal,
            Children =
            {
                marker,
                new TextBlock { VerticalAlignment = VerticalAlignment.Center, Classes = { "muted" }, Text = text },
            },
        };
    }

    /// <summary>
    /// Pass a binding path in visibleWhenSet to hide the label while that string is null or empty.
    /// The Branch and Pin rows use this so a run without a branch or pin shows no bare caption.
    /// </summary>
    private static TextBlock DetailLabel(int row, string text, string? visibleWhenSet)
    {
        TextBlock label = new() { [Grid.RowProperty] = row, Classes = { "label" }, Text = text };
        if (visibleWhenSet != null)
        {
            // A non-null path adds the binding. Without one, the label stays visible.
            label[!IsVisibleProperty] = new Binding(visibleWhenSet) { Converter = StringConverters.IsNotNullOrEmpty };
        }
        return label;
    }

    /// <summary>
    /// Values sit in column 1 with an 8-pixel left margin, the same as the χ² and Rwp stacks, so
    /// all values line up. Only Outcome wraps.
    /// </summary>
    private static TextBlock DetailValue(int row, string path, bool wrap)
    {
        // Rows 0 to 5 use this. Rows 6 and 7 build their own stacks with the same margin and
        // column.
        return new TextBlock
        {
            [Grid.RowProperty] = row,
            [Grid.ColumnProperty] = 1,
            Margin = new Thickness(8, 0, 0, 0),
            Classes = { "value" },
            [!TextBlock.TextProperty] = new Binding(path),
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
        };
    }

    /// <summary>
    /// A note is hidden while its string is null or empty, so an absent note takes no height in the
    /// stack.
    /// </summary>
    private static TextBlock DetailNote(string path, bool wrap)
    {
        return new TextBlock
        {
            Classes = { "muted" },
            [!IsVisibleProperty] = new Binding(path) { Converter = StringConverters.IsNotNullOrEmpty },
            [!TextBlock.TextProperty] = new Binding(path),
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
        };
    }

    /// <summary>
    /// The 8-pixel left margin matches the value column spacing, keeping the After, Change and
    /// Change/esd headers apart.
    /// </summary>
    private static TextBlock RefinedHeader(int column, string text, string tip)
    {
        // The Parameter header in column 0 is built inline without this margin, since it starts at
        // the grid's left edge.
        return new TextBlock
        {
            [Grid.ColumnProperty] = column,
            Margin = new Thickness(8, 0, 0, 0),
            Classes = { "label" },
            Text = text,
            [ToolTip.TipProperty] = tip,
        };
    }
}
