using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results;

public partial class ResultsChartView: CustomControls.UserControlViewModelInterface<ResultsChartViewModel>
{
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal TextBlock chartTitle;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal SelectableTextBlock chartDescription;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal DockPanel parametersPanel;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal StackPanel choiceSelector;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal ComboBox choiceOptions;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal ItemsControl argumentsList;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal ScrollViewer comparisonPanel;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal ComboBox sizeAxis;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal Grid sizeDirection;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal TextBlock sizeDirectionError;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal Expander compareDistributions;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal TextBlock noComparisonSource;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal ComboBox comparisonSources;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal Button addComparisonSource;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal ItemsControl comparedSources;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal Button addManualDistribution;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal TextBlock noManualDistribution;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal ItemsControl manualDistributions;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal TextBlock comparisonNotes;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal DockPanel seriesSelector;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal TextBox seriesFilter;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal TextBlock selectionLimit;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal ItemsControl seriesOptions;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart chart;
    [GeneratedCode( "Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0" )]
    internal AvaloniaProgressRing.ProgressRing processingRing;

    public ResultsChartView()
    {
        InitializeComponent();

        CustomControls.ChartKeyboardMenu.Attach( chart, null );
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            AvaloniaXamlLoader.Load(this);
#pragma warning restore CS0618 // Type or member is obsolete
        }
        var nameScope = this.FindNameScope();
        chartTitle = nameScope?.Find<TextBlock>("chartTitle");
        chartDescription = nameScope?.Find<SelectableTextBlock>("chartDescription");
        parametersPanel = nameScope?.Find<DockPanel>("parametersPanel");
        choiceSelector = nameScope?.Find<StackPanel>("choiceSelector");
        choiceOptions = nameScope?.Find<ComboBox>("choiceOptions");
        argumentsList = nameScope?.Find<ItemsControl>("argumentsList");
        comparisonPanel = nameScope?.Find<ScrollViewer>("comparisonPanel");
        sizeAxis = nameScope?.Find<ComboBox>("sizeAxis");
        sizeDirection = nameScope?.Find<Grid>("sizeDirection");
        sizeDirectionError = nameScope?.Find<TextBlock>("sizeDirectionError");
        compareDistributions = nameScope?.Find<Expander>("compareDistributions");
        noComparisonSource = nameScope?.Find<TextBlock>("noComparisonSource");
        comparisonSources = nameScope?.Find<ComboBox>("comparisonSources");
        addComparisonSource = nameScope?.Find<Button>("addComparisonSource");
        comparedSources = nameScope?.Find<ItemsControl>("comparedSources");
        addManualDistribution = nameScope?.Find<Button>("addManualDistribution");
        noManualDistribution = nameScope?.Find<TextBlock>("noManualDistribution");
        manualDistributions = nameScope?.Find<ItemsControl>("manualDistributions");
        comparisonNotes = nameScope?.Find<TextBlock>("comparisonNotes");
        seriesSelector = nameScope?.Find<DockPanel>("seriesSelector");
        seriesFilter = nameScope?.Find<TextBox>("seriesFilter");
        selectionLimit = nameScope?.Find<TextBlock>("selectionLimit");
        seriesOptions = nameScope?.Find<ItemsControl>("seriesOptions");
        chart = nameScope?.Find<LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart>("chart");
        processingRing = nameScope?.Find<AvaloniaProgressRing.ProgressRing>("processingRing");
    }
}
