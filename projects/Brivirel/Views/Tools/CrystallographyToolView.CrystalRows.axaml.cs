/*
 * Builds, in code, the row controls for showing crystal descriptions, each as a Grid of TextBlocks
 * bound by path to whatever DataContext the row inherits. BuildCrystalRow binds straight to a
 * crystal's Name, Formula, Volume and Description, while BuildCrystalItemRow reaches the same
 * values through a nested Crystal property and adds a fifth column that shows a "Not drawn" marker
 * from the item's IsDrawn flag. Neither method sets a DataContext, so the bindings resolve only
 * once the row is placed where one is supplied.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core.Plugins;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Brivirel.Business.Crystals;
using Brivirel.Business.Files;
using Brivirel.Business.Files.Messages;
using Brivirel.Business.Main;
using Brivirel.Models.Basic.Codes;
using Brivirel.Models.Basic.Crystal;
using Brivirel.Models.Basic.Error;
using Brivirel.Models.Basic.Objects;
using Brivirel.Models.Basic.Works;
using Brivirel.Models.Job.Basic;
using Brivirel.Utility;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Diffractogram;
using Brivirel.ViewModels.Files;
using Brivirel.ViewModels.Files.Address;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Main;
using Brivirel.ViewModels.Results;
using Brivirel.ViewModels.Pelrenia;
using Brivirel.ViewModels.Tools;
using ReactiveUI;
using Pelrenia.Basic.Table;
using Pelrenia.Knowledge.Base;
using Pelrenia.Reporting;
using Viewer3D.Crystal;

namespace Brivirel.Views.Tools;

/// <summary>
/// Interakční logika pro <see cref="UserControl"/>, který pojednává o práci s krystalografmi
/// </summary>
public partial class CrystallographyToolView : UserControl
{
    /// <summary>
    /// Sestaví řádek se čtyřmi sloupci popisu krystalu
    /// </summary>
    private Control BuildCrystalRow()
    {
        // Four equal star columns; the name TextBlock gets no Grid.SetColumn call, so it stays in
        // the default column 0.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*") };

        var nameText = new TextBlock();
        // The binding path is relative to the row's inherited DataContext, so that object must
        // expose Name, Formula, Volume and Description.
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        grid.Children.Add(nameText);

        var formulaText = new TextBlock();
        Grid.SetColumn(formulaText, 1);
        formulaText.Bind(TextBlock.TextProperty, new Binding("Formula"));
        grid.Children.Add(formulaText);

        // Volume is right-aligned so that values line up on their right edge.
        var volumeText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(volumeText, 2);
        volumeText.Bind(TextBlock.TextProperty, new Binding("Volume"));
        grid.Children.Add(volumeText);

        // The 8-unit left margin keeps the description from touching the right-aligned volume in
        // the column before it.
        var descriptionText = new TextBlock { Margin = new Thickness(8, 0, 0, 0) };
        Grid.SetColumn(descriptionText, 3);
        descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
        grid.Children.Add(descriptionText);

        return grid;
    }

    /// <summary>
    /// Sestaví řádek s popisem vnořeného krystalu a příznakem, že není vykreslen
    /// </summary>
    private Control BuildCrystalItemRow()
    {
        // Five columns: the same four crystal columns plus column 4 for the not-drawn marker.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*") };

        var nameText = new TextBlock();
        // The dotted paths mean the DataContext here is an item that wraps the crystal in a
        // Crystal property and also carries IsDrawn.
        nameText.Bind(TextBlock.TextProperty, new Binding("Crystal.Name"));
        grid.Children.Add(nameText);

        var formulaText = new TextBlock();
        Grid.SetColumn(formulaText, 1);
        formulaText.Bind(TextBlock.TextProperty, new Binding("Crystal.Formula"));
        grid.Children.Add(formulaText);

        var volumeText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(volumeText, 2);
        volumeText.Bind(TextBlock.TextProperty, new Binding("Crystal.Volume"));
        grid.Children.Add(volumeText);

        var descriptionText = new TextBlock { Margin = new Thickness(8, 0, 0, 0) };
        Grid.SetColumn(descriptionText, 3);
        descriptionText.Bind(TextBlock.TextProperty, new Binding("Crystal.Description"));
        grid.Children.Add(descriptionText);

        var notDrawnPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        Grid.SetColumn(notDrawnPanel, 4);
        // The leading "!" negates the bound value, so the marker panel is visible only while
        // IsDrawn is false.
        notDrawnPanel.Bind(IsVisibleProperty, new Binding("!IsDrawn"));

        var trashIcon = new PathIcon { Width = 16, Height = 16 };
        // If the resource is missing or is not a Geometry, the icon is simply left without data
        // and no exception is raised.
        if (this.TryFindResource("icon_trash", out var icon) && icon is Geometry geometry)
            trashIcon.Data = geometry;
        // Binding to the resource observable keeps the icon colour in step if the resource changes
        // later, such as after a theme switch.
        trashIcon.Bind(PathIcon.ForegroundProperty, trashIcon.GetResourceObservable("Brivirel.Brush.TextMuted"));
        notDrawnPanel.Children.Add(trashIcon);

        var notDrawnText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Text = "Not drawn"
        };
        // The "caption" style class lets styles defined elsewhere format this text.
        notDrawnText.Classes.Add("caption");
        notDrawnPanel.Children.Add(notDrawnText);

        grid.Children.Add(notDrawnPanel);

        return grid;
    }
}
