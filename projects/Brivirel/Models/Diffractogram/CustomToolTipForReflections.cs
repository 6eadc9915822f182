/*
 * Builds the hover tooltip for diffractogram reflection markers. GetLayout adds one text row per
 * hovered point that carries an ObservableReflection with exactly three Miller indices. The
 * indices appear in braces, prefixed by the phase label when the chart holds more than one
 * reflection series. If no row qualifies, the frame's paints are cleared; otherwise it gets a
 * light grey fill and a border in the system accent color or dark grey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Drawing.Layouts;
using LiveChartsCore.Kernel;
using LiveChartsCore.Painting;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Drawing.Layouts;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace Brivirel.Models.Diffractogram
{
    public class CustomToolTipForReflections : SKDefaultTooltip
    {
        /// <summary>
        /// Overridden with an empty body, so the base tooltip's own initialization does not run.
        /// </summary>
        protected override void Initialize(Chart chart)
        {
        }

        protected override Layout<SkiaSharpDrawingContext> GetLayout(
            IEnumerable<ChartPoint> foundPoints,
            Chart chart)
        {
            var mainStack = new StackLayout()
            {
                Padding = new Padding(2),
                Orientation = LiveChartsCore.Drawing.ContainerOrientation.Vertical,
                HorizontalAlignment = Align.Middle,
                VerticalAlignment = Align.Middle
            };

            int i = 0;
            int total = foundPoints.Count();

            // Phase labels are only needed to tell reflections apart, so they are shown only when
            // at least two series are typed for ObservableReflection.
            bool isMultiSeries = chart.Series.Count(x => x is ISeries<ObservableReflection>) > 1;

            foreach (var point in foundPoints)
            {
                i++;

                var series = point.Context.Series;
                var sample = point.Context.DataSource as ObservableReflection;

                // Points whose data is not an ObservableReflection, or whose Miller array is null
                // or not three long, add no row.
                if (sample?.Miller is null || sample.Miller.Length != 3)
                    continue;

                var millerLabel = new LabelGeometry()
                {
                    Text = $"{(isMultiSeries ? sample.PhaseLabel + " " : string.Empty)}{{{sample.Miller[0]} {sample.Miller[1]} {sample.Miller[2]}}}",
                    Paint = new SolidColorPaint(new SKColor(10, 10, 10)), 
                    VerticalAlign = LiveChartsCore.Drawing.Align.Start,
                    HorizontalAlign = LiveChartsCore.Drawing.Align.Start
                };

                var stack = new StackLayout()
                {
                    Orientation = LiveChartsCore.Drawing.ContainerOrientation.Horizontal,
                    Padding = new Padding(0, 4),
                    VerticalAlignment = Align.Middle,
                    HorizontalAlignment = Align.Middle
                };
                stack.Children.Add(millerLabel);

                mainStack.Children.Add(stack);
            }

            // With no rows, fill and stroke are set to null so no empty frame is drawn.
            if (mainStack.Children.Count == 0)
            {
                Geometry.Fill = null;
                Geometry.Stroke = null;
                return mainStack;
            }

            Geometry.Fill = new SolidColorPaint(new SKColor(230, 230, 230), strokeWidth: 0);

            // The accent array is read at indices 1 to 3 as red, green and blue; index 0 is not
            // used here.
            var color = Brivirel.Models.Basic.BrivirelStatic.SystemAccentColor is not null
                ? new SKColor(
                    Brivirel.Models.Basic.BrivirelStatic.SystemAccentColor[1], 
                    Brivirel.Models.Basic.BrivirelStatic.SystemAccentColor[2],
                    Brivirel.Models.Basic.BrivirelStatic.SystemAccentColor[3])
                : new SKColor(40, 40, 40);

            Geometry.Stroke = new SolidColorPaint(color, strokeWidth: 2);

            return mainStack;
        }


        public override void Show(IEnumerable<ChartPoint> foundPoints, Chart chart)
        {
            base.Show(foundPoints, chart);
        }

        public override void Hide(Chart chart)
        {
            base.Hide(chart);
        }
    }
}
