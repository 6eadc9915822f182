/*
 * Draws a LiveCharts tooltip that lists, for each hovered point backed by an ObservableReflection,
 * its three Miller indices in braces. When more than one series of ObservableReflection is on the
 * chart, each entry is prefixed with its phase label. GetLayout stacks one horizontal row per
 * label inside a vertical stack. It then styles the tooltip frame: no fill or stroke when the
 * stack is empty, and otherwise a light fill with an accent-coloured border. Initialize is
 * overridden to do nothing, and Show and Hide only forward to the base tooltip.
 */
using System.Collections.Generic;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Drawing.Layouts;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.Motion;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Drawing.Layouts;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.SKCharts;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Brivirel.Models.Basic;
using SkiaSharp;

namespace Brivirel.ViewModels.LiveCharts;

public class CustomToolTipForReflections : SKDefaultTooltip
{
	/// <summary>
	/// The empty body replaces the base initialization; the frame paints are instead set on
	/// Geometry in each GetLayout call.
	/// </summary>
	protected override void Initialize(LiveChartsCore.Chart chart)
	{
	}

	#region protected override LiveChartsCore.Drawing.Layouts.Layout<LiveChartsCore.SkiaSharpView.Drawing.SkiaSharpDrawingContext> GetLayout(System.Collections.Generic.IEnumerable<LiveChartsCore.Kernel.ChartPoint> foundPoints, LiveChartsCore.Chart chart)
	//-------------------------------------------------------------------------------------------------------
	protected override Layout<SkiaSharpDrawingContext> GetLayout(IEnumerable<ChartPoint> foundPoints, LiveChartsCore.Chart chart)
																											  //-------------------------------------------------------------------------------------------------------
	{
		var content = new StackLayout()
		{
			Padding = new Padding(2),
			Orientation = ContainerOrientation.Vertical,
			HorizontalAlignment = Align.End,
			VerticalAlignment = Align.End
		};

		int cc = 0;
		int totalSeriesPoints = foundPoints.Count();
		// A prefix is shown only when two or more series hold ObservableReflection; with a single
		// such series, labels show just the indices.
		bool showSeriesName =
			chart.Series.Count(x => x is ISeries<ObservableReflection>) > 1;

		// Iterate foundPoints
		foreach (var point in foundPoints)
		{
			cc++;
			// Points from other data sources give no row.
			if (point.Context.DataSource is not ObservableReflection cpoint)
				continue;

			// Only arrays of exactly three indices are shown; null or, for example, four-element
			// arrays are skipped.
			if (cpoint.Miller == null)
				continue;
			if (cpoint.Miller.Length != 3)
				continue;
			{
				// The tripled braces produce literal braces, so Miller [1, 1, 0] with PhaseLabel
				// "A" reads "A {1 1 0}", or "{1 1 0}" without the prefix.
				var label = new LabelGeometry
				{
					Text = $"{(showSeriesName ? cpoint.PhaseLabel + " " : string.Empty)}{{{cpoint.Miller[0]} {cpoint.Miller[1]} {cpoint.Miller[2]}}}",
					Paint = new SolidColorPaint(new SKColor(10, 10, 10)),
					VerticalAlign = Align.Start,
					HorizontalAlign = Align.Start
				};

				// Each label gets its own row, with 4 units of vertical padding separating the
				// entries.
				var content1 = new StackLayout()
				{
					Orientation = ContainerOrientation.Horizontal,
					Padding = new Padding(0, 4),
					VerticalAlignment = Align.End,
					HorizontalAlignment = Align.End
				};
				content1.Children.Add(label);

				content.Children.Add(content1);
			}
		}

		// With no rows, nulling both paints leaves nothing drawn around the empty layout.
		if (content.Children.Count == 0)
		{
			Geometry.Fill = null;
			Geometry.Stroke = null;
		}
		else
		{
			// The second argument is the paint's stroke width; 0 is used for the fill and 2 for
			// the border.
			Geometry.Fill = new SolidColorPaint(new SKColor(230, 230, 230), 0);

			// Elements 1 to 3 of SystemAccentColor become red, green and blue, so the array needs
			// at least four entries; element 0 is not used. When the array is null, a dark grey of
			// 40, 40, 40 is used instead.
			var color = BrivirelStatic.SystemAccentColor != null 
				? new SKColor(BrivirelStatic.SystemAccentColor[1], BrivirelStatic.SystemAccentColor[2], BrivirelStatic.SystemAccentColor[3])
				: new SKColor(40, 40, 40);
			Geometry.Stroke = new SolidColorPaint(
				color, 2);
		}

		return content;
	}
	#endregion

	#region public override void Show(System.Collections.Generic.IEnumerable<LiveChartsCore.Kernel.ChartPoint> foundPoints, LiveChartsCore.Chart chart)
	/// <summary>
	/// Shows the specified found points.
	/// </summary>
	/// <param name="foundPoints">The found points.</param>
	/// <param name="chart">The chart.</param>
	//-------------------------------------------------------------------------------------------------------
	public override void Show(IEnumerable<ChartPoint> foundPoints, LiveChartsCore.Chart chart)
	//-------------------------------------------------------------------------------------------------------
	{
		// No behaviour is added; the base tooltip does the showing and calls GetLayout.
		base.Show(foundPoints, chart);
	}
	#endregion

	#region public override void Hide(LiveChartsCore.Chart chart)
	/// <summary>
	/// Hides the specified chart.
	/// </summary>
	/// <param name="chart">The chart.</param>
	//-------------------------------------------------------------------------------------------------------
	public override void Hide(LiveChartsCore.Chart chart)
	//-------------------------------------------------------------------------------------------------------
	{
		// Hiding is likewise left entirely to the base class.
		base.Hide(chart);
	}
	#endregion


}
