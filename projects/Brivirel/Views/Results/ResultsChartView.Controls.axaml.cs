/*
 * Static factories build controls whose content comes from bindings to named properties of
 * whatever item the control's DataContext holds, such as Label, Value, LimitText, DisplayName and
 * IsAvailable. Text and number factories give single controls, while the distribution factory
 * builds a two-column row pairing the item's name with a remove button that calls a command on the
 * surrounding list.
 */
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

using FluentAvalonia.UI.Controls;

using SolteLin;

using Brivirel.Business.Reporting;
using Brivirel.Converters;
using Brivirel.CustomControls;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Results;


namespace Brivirel.Views.Results;

public partial class ResultsChartView : UserControlViewModelInterface<ResultsChartViewModel>
	{
	public ResultsChartView()
		{
		InitializeComponent();
		}

	/// <summary>
	/// Each call returns a new converter instance.
	/// </summary>
	internal static HexBrushConverter CreateHexBrushConverter()
		{
		return new HexBrushConverter();
		}

	internal static Control CreateTitleText()
		{
		return new TextBlock
			{
			[!TextBlock.TextProperty] = new Binding("Label")
			};
		}

	internal static Control CreateNumberInput()
		{
		return new TextBoxNumber
			{
			[!AutomationProperties.NameProperty] = new Binding("Label"),
			Margin = new Thickness(0, 0, 0, 8),
			[!TextBoxNumber.WatermarkProperty] = new Binding("Label"),
			UseFloatingWatermark = true,
			[!ToolTip.TipProperty] = new Binding("LimitText"),
			[!TextBoxNumber.ValueProperty] = new Binding("Value")
			};
		}

	internal static Control CreateCaptionText()
		{
		return new TextBlock
			{
			[!TextBlock.TextProperty] = new Binding("Label")
			};
		}

	internal static Control CreateNameText()
		{
		return new TextBlock
			{
			[!TextBlock.TextProperty] = new Binding("DisplayName"),
			TextTrimming = TextTrimming.CharacterEllipsis
			};
		}

	/// <summary>
	/// The name takes the star column and shrinks with an ellipsis, so the Auto column keeps the
	/// remove button fully visible.
	/// </summary>
	internal static Control CreateDistributionItem()
		{
		var grid = new Grid
			{
			ColumnDefinitions = new ColumnDefinitions("*,Auto"),
			[!ToolTip.TipProperty] = new Binding("UnavailableReason")
			};

		var name = new TextBlock
			{
			VerticalAlignment = VerticalAlignment.Center,
			TextTrimming = TextTrimming.CharacterEllipsis,
			[!TextBlock.TextProperty] = new Binding("DisplayName")
			};
		// The "!" negates IsAvailable, so the name carries the "unavailable" class only while the
		// item is not available.
		name.BindClass("unavailable", new Binding("!IsAvailable"), null);
		grid.Children.Add(name);

		// The row's own DataContext is the item, so the command comes from the nearest
		// ItemsControl's DataContext, and the empty Binding passes the item itself as the
		// parameter.
		var remove = new Button
			{
			[!Button.CommandProperty] = new Binding("DataContext.RemoveSource")
				{
				RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
				},
			[!Button.CommandParameterProperty] = new Binding()
			};
		Grid.SetColumn(remove, 1);
		remove.Classes.Add("subtle");
		ToolTip.SetTip(remove, "Remove this distribution from the chart");
		AutomationProperties.SetName(remove, "Remove this distribution from the chart");
		grid.Children.Add(remove);

		var icon = new PathIcon
			{
			Width = 12,
			Height = 12
			};
		// The icon geometry is taken from the "icon_close" resource through an observable rather
		// than read once.
		icon.Bind(PathIcon.DataProperty, icon.GetResourceObservable("icon_close"));
		remove.Content = icon;

		return grid;
		}
	}
