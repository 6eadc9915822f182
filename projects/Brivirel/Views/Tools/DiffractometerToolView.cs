/*
 * Builds the diffractometer tool's visual tree in code: a Border styled as a chart card holding a
 * DockPanel, with a title TextBlock on top and a LiveCharts CartesianChart below. Build_6 creates
 * each control, pushes it onto the shared context's parent stack while configuring it, then pops
 * it and ends its initialization, so the nesting closes innermost first. Data-driven properties
 * are bound through one local helper to DiffractometerToolViewModel properties, and fixed chart
 * settings are assigned directly.
 */
namespace Brivirel.Views.Tools
{
    /// <summary>
    /// DiffractometerToolView
    /// </summary>
    public partial class DiffractometerToolView : global::Avalonia.Controls.UserControl
    {
        private class XamlClosure_78
        {
            /// <summary>
            /// Wraps the incoming service provider in a context, builds the card and its children,
            /// and returns the card as the root object.
            /// </summary>
            public static object Build_6(global::System.IServiceProvider param)
            {
                var context = CreateContext(param);

                // Makes a compiled binding for a single view-model property. The accessor watches
                // property-change notifications, and the null setter makes it read-only, so values
                // flow only from the view model to the control. Each getter casts its source to
                // DiffractometerToolViewModel, so the data context must be of that type.
                global::Avalonia.Data.CompiledBinding CreateBinding(global::Avalonia.AvaloniaProperty target, string name, global::System.Func<object, object> getter, global::System.Type propertyType)
                {
                    var extension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(
                        new global::Avalonia.Data.CompiledBindingPathBuilder()
                            .Property(new global::Avalonia.Data.Core.ClrPropertyInfo(name, getter, null, propertyType),
                                global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                            .Build());
                    // ProvideValue reads the target property from the context. Clearing it
                    // afterwards keeps one binding's target from carrying over into the next call.
                    context.ProvideTargetProperty = target;
                    var binding = extension.ProvideValue(context);
                    context.ProvideTargetProperty = null;
                    return binding;
                }

                var card = new global::Avalonia.Controls.Border();
                // Registers the card as the root under construction before any child exists, so
                // markup extensions resolved during the build can reach it.
                context.IntermediateRoot = card;
                ((global::System.ComponentModel.ISupportInitialize)card).BeginInit();
                // Each PushParent is matched by a PopParent in reverse order, keeping the ancestor
                // chain correct for bindings created on nested controls.
                context.PushParent(card);
                card.Classes.Add("chartCard");
                // The card's visibility follows the view model's Data property, read as a bool.
                card.Bind(global::Avalonia.Visual.IsVisibleProperty,
                    CreateBinding(global::Avalonia.Visual.IsVisibleProperty, "Data",
                        _o => ((global::Brivirel.ViewModels.Tools.DiffractometerToolViewModel)_o).Data, typeof(bool)));

                var dock = new global::Avalonia.Controls.DockPanel();
                ((global::System.ComponentModel.ISupportInitialize)dock).BeginInit();
                card.Child = dock;
                context.PushParent(dock);

                var title = new global::Avalonia.Controls.TextBlock();
                ((global::System.ComponentModel.ISupportInitialize)title).BeginInit();
                dock.Children.Add(title);
                context.PushParent(title);
                title.Classes.Add("chartTitle");
                // Docking the title to the top reserves a strip for it. The chart, added last,
                // fills the remaining space.
                global::Avalonia.Controls.DockPanel.SetDock(title, global::Avalonia.Controls.Dock.Top);
                title.Bind(global::Avalonia.Controls.TextBlock.TextProperty,
                    CreateBinding(global::Avalonia.Controls.TextBlock.TextProperty, "Title",
                        _o => ((global::Brivirel.ViewModels.Tools.DiffractometerToolViewModel)_o).Title, typeof(string)));
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)title).EndInit();

                var chart = new global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart();
                ((global::System.ComponentModel.ISupportInitialize)chart).BeginInit();
                dock.Children.Add(chart);
                context.PushParent(chart);
                // An animation speed of zero ticks makes the chart redraw immediately whenever the
                // series or axes change.
                chart.AnimationsSpeed = global::System.TimeSpan.FromTicks(0L);
                chart.LegendPosition = global::LiveChartsCore.Measure.LegendPosition.Top;
                chart.Bind(global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart.LegendTextPaintProperty,
                    CreateBinding(global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart.LegendTextPaintProperty, "LegendTextPaint",
                        _o => ((global::Brivirel.ViewModels.Tools.DiffractometerToolViewModel)_o).LegendTextPaint, typeof(global::LiveChartsCore.Painting.Paint)));
                chart.LegendTextSize = 11d;
                chart.Bind(global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart.SeriesProperty,
                    CreateBinding(global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart.SeriesProperty, "Series",
                        _o => ((global::Brivirel.ViewModels.Tools.DiffractometerToolViewModel)_o).Series, typeof(global::System.Collections.Generic.IEnumerable<global::LiveChartsCore.ISeries>)));
                // A hidden tooltip, together with ZoomMode None below, makes the chart
                // display-only with no pointer interaction.
                chart.TooltipPosition = global::LiveChartsCore.Measure.TooltipPosition.Hidden;
                chart.Bind(global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart.XAxesProperty,
                    CreateBinding(global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart.XAxesProperty, "XAxes",
                        _o => ((global::Brivirel.ViewModels.Tools.DiffractometerToolViewModel)_o).XAxes, typeof(global::System.Collections.Generic.IEnumerable<global::LiveChartsCore.Kernel.Sketches.ICartesianAxis>)));
                chart.Bind(global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart.YAxesProperty,
                    CreateBinding(global::LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart.YAxesProperty, "YAxes",
                        _o => ((global::Brivirel.ViewModels.Tools.DiffractometerToolViewModel)_o).YAxes, typeof(global::System.Collections.Generic.IEnumerable<global::LiveChartsCore.Kernel.Sketches.ICartesianAxis>)));
                chart.ZoomMode = global::LiveChartsCore.Measure.ZoomAndPanMode.None;
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)chart).EndInit();

                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)dock).EndInit();

                // This last pop balances the push of the card, leaving the parent stack as it was
                // on entry before the card is returned.
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)card).EndInit();
                return card;
            }
        }
    }
}
