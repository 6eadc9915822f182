/*
 * A LiveCharts line chart bound to one sequence of (x, y) pairs. Whenever the data, the theme, an
 * axis label or the stick mode changes, Rebuild replaces the whole series and both axes. If the
 * data object raises collection-change events, the chart also subscribes to it and rebuilds on
 * each in-place change, unsubscribing from the previous collection first. Any other sequence is
 * redrawn only when the Data property is set again.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace SolteLin
{
    /// <summary>
    /// A cartesian chart of one X,Y data set, as a line or, with IsVerticalLine, as a stick from zero
    /// to each point (a reflection list). It follows changes of the collection and of the theme.
    /// </summary>
    public class GOSCartesian : UserControl
    {
        /// <summary>
        /// Each tuple holds the x value first and the y value second.
        /// </summary>
        public static readonly StyledProperty<IEnumerable<(double, double)>?> DataProperty =
            AvaloniaProperty.Register<GOSCartesian, IEnumerable<(double, double)>?>(nameof(Data));

        public static readonly StyledProperty<bool> IsDarkThemeProperty =
            AvaloniaProperty.Register<GOSCartesian, bool>(nameof(IsDarkTheme));

        public static readonly StyledProperty<string?> XLabelProperty =
            AvaloniaProperty.Register<GOSCartesian, string?>(nameof(XLabel));

        public static readonly StyledProperty<string?> YLabelProperty =
            AvaloniaProperty.Register<GOSCartesian, string?>(nameof(YLabel));

        public static readonly StyledProperty<bool> IsVerticalLineProperty =
            AvaloniaProperty.Register<GOSCartesian, bool>(nameof(IsVerticalLine));

        public IEnumerable<(double, double)>? Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }
        public bool IsDarkTheme { get => GetValue(IsDarkThemeProperty); set => SetValue(IsDarkThemeProperty, value); }
        public string? XLabel { get => GetValue(XLabelProperty); set => SetValue(XLabelProperty, value); }
        public string? YLabel { get => GetValue(YLabelProperty); set => SetValue(YLabelProperty, value); }
        public bool IsVerticalLine { get => GetValue(IsVerticalLineProperty); set => SetValue(IsVerticalLineProperty, value); }

        /// <summary>
        /// Legend and tooltip are hidden, and zoom and pan act only along the X axis.
        /// </summary>
        private readonly CartesianChart chart = new()
        {
            LegendPosition = LegendPosition.Hidden,
            TooltipPosition = TooltipPosition.Hidden,
            ZoomMode = ZoomAndPanMode.X
        };

        public GOSCartesian()
        {
            Content = chart;
            // Called here so that styled axes appear before Data is set.
            Rebuild();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == DataProperty)
            {
                // Unsubscribing from the old collection stops it from redrawing this chart, and it
                // lets the collection drop this control.
                if (change.OldValue is INotifyCollectionChanged old)
                    old.CollectionChanged -= DataChanged;
                if (change.NewValue is INotifyCollectionChanged current)
                    current.CollectionChanged += DataChanged;
            }
            // Every relevant change rebuilds the series from scratch; there is no incremental
            // update.
            if (change.Property == DataProperty || change.Property == IsDarkThemeProperty || change.Property == XLabelProperty
                || change.Property == YLabelProperty || change.Property == IsVerticalLineProperty)
                Rebuild();
        }

        /// <summary>
        /// Rebuild runs on whichever thread raised the collection event.
        /// </summary>
        private void DataChanged(object? sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            SKColor text = IsDarkTheme ? new SKColor(0xF0, 0xF0, 0xF0) : new SKColor(0x30, 0x30, 0x30);
            SKColor line = IsDarkTheme ? new SKColor(0x64, 0xB5, 0xF6) : new SKColor(0x15, 0x65, 0xC0);
            // Data is enumerated once into a list. A null value gives an empty chart.
            var data = Data?.ToList() ?? [];

            // A stick is its base, its top and a gap before the next one.
            var points = IsVerticalLine
                ? data.SelectMany(p => new[] { new ObservablePoint(p.Item1, 0), new ObservablePoint(p.Item1, p.Item2), new ObservablePoint(null, null) })
                : data.Select(p => new ObservablePoint(p.Item1, p.Item2));

            chart.Series = new ISeries[]
            {
                new LineSeries<ObservablePoint>
                {
                    // GeometrySize 0 draws no point markers, and LineSmoothness 0 keeps straight
                    // segments, so the sticks stay vertical.
                    Values = points.ToList(),
                    Stroke = new SolidColorPaint(line, 1.5f),
                    Fill = null,
                    GeometrySize = 0,
                    GeometryFill = null,
                    GeometryStroke = null,
                    LineSmoothness = 0
                }
            };
            chart.XAxes = new[] { Axis(XLabel, text) };
            chart.YAxes = new[] { Axis(YLabel, text) };
        }

        /// <summary>
        /// A blank label becomes null, which leaves the axis without a title. Grid lines use the
        /// text colour at alpha 0x30, about 19% opacity.
        /// </summary>
        private static Axis Axis(string? name, SKColor text) => new()
        {
            Name = string.IsNullOrEmpty(name) ? null : name,
            NamePaint = new SolidColorPaint(text),
            NameTextSize = 13,
            LabelsPaint = new SolidColorPaint(text),
            TextSize = 12,
            SeparatorsPaint = new SolidColorPaint(text.WithAlpha(0x30))
        };
    }
}
