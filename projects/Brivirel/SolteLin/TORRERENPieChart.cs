/*
 * Shows a list of numbers as an Avalonia pie chart, one single-value LiveCharts series per slice,
 * and can save it as a PNG. Every styled property change goes through OnPropertyChanged. Changes
 * to the data, labels, theme, legend, tool tip or format rebuild all slices from scratch. When
 * Data or Labels is an observable collection, the control moves its subscription from the old
 * collection to the new one, so adding or removing items also rebuilds. Saving does not capture
 * the screen: it builds fresh slices and renders them off screen through TORRERENChartsBusiness.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace SolteLin
{
    /// <summary>
    /// A pie chart of Data with one slice per value, named by Labels, under its Title. Values show
    /// with StringFormatValue in the tool tip (when ShowValueToolTip) and the legend sits at
    /// ShowLegend. Its context menu saves it as a PNG beside FilePathToSave.
    /// </summary>
    public class TORRERENPieChart : UserControl
    {
        public static readonly StyledProperty<IEnumerable<double>?> DataProperty =
            AvaloniaProperty.Register<TORRERENPieChart, IEnumerable<double>?>(nameof(Data));

        public static readonly StyledProperty<IEnumerable<string>?> LabelsProperty =
            AvaloniaProperty.Register<TORRERENPieChart, IEnumerable<string>?>(nameof(Labels));

        public static readonly StyledProperty<bool> IsDarkThemeProperty =
            AvaloniaProperty.Register<TORRERENPieChart, bool>(nameof(IsDarkTheme));

        /// <summary>
        /// The legend defaults to the right side, and the tool tip below is on by default.
        /// </summary>
        public static readonly StyledProperty<LegendPosition> ShowLegendProperty =
            AvaloniaProperty.Register<TORRERENPieChart, LegendPosition>(nameof(ShowLegend), LegendPosition.Right);

        public static readonly StyledProperty<bool> ShowValueToolTipProperty =
            AvaloniaProperty.Register<TORRERENPieChart, bool>(nameof(ShowValueToolTip), true);

        /// <summary>
        /// A .NET numeric format for each slice's tool-tip value; "0.##" writes 3.14159 as 3.14 and
        /// 2 as 2.
        /// </summary>
        public static readonly StyledProperty<string> StringFormatValueProperty =
            AvaloniaProperty.Register<TORRERENPieChart, string>(nameof(StringFormatValue), "0.##");

        public static readonly StyledProperty<string?> FilePathToSaveProperty =
            AvaloniaProperty.Register<TORRERENPieChart, string?>(nameof(FilePathToSave));

        public static readonly StyledProperty<string?> TitleProperty =
            AvaloniaProperty.Register<TORRERENPieChart, string?>(nameof(Title));

        public IEnumerable<double>? Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }
        public IEnumerable<string>? Labels { get => GetValue(LabelsProperty); set => SetValue(LabelsProperty, value); }
        public bool IsDarkTheme { get => GetValue(IsDarkThemeProperty); set => SetValue(IsDarkThemeProperty, value); }
        public LegendPosition ShowLegend { get => GetValue(ShowLegendProperty); set => SetValue(ShowLegendProperty, value); }
        public bool ShowValueToolTip { get => GetValue(ShowValueToolTipProperty); set => SetValue(ShowValueToolTipProperty, value); }
        public string StringFormatValue { get => GetValue(StringFormatValueProperty); set => SetValue(StringFormatValueProperty, value); }
        public string? FilePathToSave { get => GetValue(FilePathToSaveProperty); set => SetValue(FilePathToSaveProperty, value); }
        public string? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        private readonly PieChart chart = new() { MinHeight = 220 };
        private readonly TextBlock title = new() { HorizontalAlignment = HorizontalAlignment.Center };
        /// <summary>
        /// Disabled until FilePathToSave holds a non-blank path.
        /// </summary>
        private readonly MenuItem save = new() { Header = "Save as PNG", IsEnabled = false };

        public TORRERENPieChart()
        {
            save.Click += (_, _) => SavePng();
            ContextFlyout = new MenuFlyout { Items = { save } };
            DockPanel.SetDock(title, Dock.Top);
            Content = new DockPanel { Children = { title, chart } };
            // Runs once at construction so the legend and tool-tip settings are in place before
            // any data arrives.
            Rebuild();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // Checked before the chain below, so a new collection is both subscribed to and drawn.
            if (change.Property == DataProperty || change.Property == LabelsProperty)
            {
                // Removes the handler from the replaced collection so its later changes no longer
                // rebuild this chart.
                if (change.OldValue is INotifyCollectionChanged old)
                    old.CollectionChanged -= CollectionChanged;
                if (change.NewValue is INotifyCollectionChanged current)
                    current.CollectionChanged += CollectionChanged;
            }
            if (change.Property == TitleProperty)
                title.Text = Title;
            else if (change.Property == FilePathToSaveProperty)
                save.IsEnabled = !string.IsNullOrWhiteSpace(FilePathToSave);
            else if (change.Property == DataProperty || change.Property == LabelsProperty || change.Property == IsDarkThemeProperty
                     || change.Property == ShowLegendProperty || change.Property == ShowValueToolTipProperty || change.Property == StringFormatValueProperty)
                Rebuild();
        }

        /// <summary>
        /// Any change in the collection, of any kind, rebuilds every slice.
        /// </summary>
        private void CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            // The theme changes only the legend text colour.
            SKColor text = IsDarkTheme ? new SKColor(0xF0, 0xF0, 0xF0) : new SKColor(0x30, 0x30, 0x30);
            // Replaces the series with a new list on every rebuild.
            chart.Series = Slices();
            chart.LegendPosition = ShowLegend;
            chart.LegendTextPaint = new SolidColorPaint(text);
            chart.TooltipPosition = ShowValueToolTip ? TooltipPosition.Auto : TooltipPosition.Hidden;
        }

        /// <summary>One series per value; a value without a label has an empty name.</summary>
        private List<ISeries> Slices()
        {
            // Labels are copied to a list once, so each slice can index it.
            var labels = Labels?.ToList() ?? [];
            // Read once, so every slice's tool-tip formatter uses the same format string.
            string format = StringFormatValue;
            return (Data ?? []).Select((value, i) => (ISeries)new PieSeries<double>
            {
                // Labels beyond the number of values are ignored, and a value without a label gets
                // an empty name.
                Name = i < labels.Count ? labels[i] : string.Empty,
                Values = [value],
                ToolTipLabelFormatter = point => point.Coordinate.PrimaryValue.ToString(format)
            }).ToList();
        }

        /// <summary>Writes "path - title.png" (with a number when that exists) from fresh slices on a light background.</summary>
        private void SavePng()
        {
            // Only called from the menu item, which is enabled only for a non-blank
            // FilePathToSave.
            string stem = string.IsNullOrWhiteSpace(Title) ? FilePathToSave! : FilePathToSave + " - " + Title;
            string path = stem + ".png";
            // Counts up from 2 until a free name is found: "out.png", then "out (2).png", then
            // "out (3).png".
            for (int n = 2; File.Exists(path); n++)
                path = $"{stem} ({n}).png";
            // Always rendered at 1200 by 900 on white with dark text and text scaled by 1.5,
            // whatever the on-screen size or theme.
            File.WriteAllBytes(path, new TORRERENChartsBusiness().RenderPieChartPng(Slices(), Title ?? string.Empty, ShowLegend, 1200, 900, 1.5));
        }
    }
}
