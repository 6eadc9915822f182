/*
 * Builds in code the shared Avalonia templates a crystal structure results view uses: an option
 * row with a checkbox and a hint, and legend entries made of a colored dot and a label. All
 * templates are static, so every instance of the view shares them, and they bind by property path
 * to whatever item they receive.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Brivirel.Converters;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results.Structure;

namespace Brivirel.Views.Results
{
    public partial class CrystalStructureView : UserControlViewModelInterface<CrystalStructureViewModel>
    {
        /// <summary>
        /// Shared converter for every legend dot's Fill binding, turning the bound Color value into
        /// a brush.
        /// </summary>
        private static readonly RgbaBrushConverter RgbaBrushConverter = new RgbaBrushConverter();

        private static readonly FuncDataTemplate<object> OptionTemplate = new FuncDataTemplate<object>((item, scope) =>
        {
            var panel = new StackPanel();

            var checkBox = new CheckBox();
            checkBox.Bind(ContentControl.ContentProperty, new Binding("Label"));
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
            checkBox.Bind(InputElement.IsEnabledProperty, new Binding("IsAvailable"));
            checkBox.Bind(ToolTip.TipProperty, new Binding("Description"));
            panel.Children.Add(checkBox);

            // The 24-unit left margin indents the hint under the checkbox rather than aligning it
            // with the box.
            var hint = new TextBlock
            {
                Margin = new Thickness(24d, 0d, 0d, 4d),
                TextWrapping = TextWrapping.Wrap
            };
            hint.Bind(TextBlock.TextProperty, new Binding("Description"));
            // Resource observables update these values when the named resources change, instead of
            // reading them once.
            hint.Bind(TextBlock.FontSizeProperty, hint.GetResourceObservable("Brivirel.Font.Body"));
            hint.Bind(TextBlock.ForegroundProperty, hint.GetResourceObservable("Brivirel.Brush.TextMuted"));
            // The hint appears only when IsAvailable is false, so the Description explains why the
            // checkbox above is disabled.
            hint.Bind(Visual.IsVisibleProperty, new Binding("IsAvailable") { Converter = BoolConverters.Not });
            panel.Children.Add(hint);

            return panel;
        });

        /// <summary>
        /// A WrapPanel lets legend entries flow onto new rows when the width runs out.
        /// </summary>
        private static readonly FuncTemplate<Panel?> LegendItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel());

        private static readonly FuncDataTemplate<object> ElementLegendTemplate = new FuncDataTemplate<object>((item, scope) =>
            CreateLegendEntry(new Thickness(0d, 4d, 8d, 4d), "Color", "Element"));

        private static readonly FuncDataTemplate<object> SeriesLegendTemplate = new FuncDataTemplate<object>((item, scope) =>
            CreateLegendEntry(new Thickness(0d, 4d, 0d, 4d), "Color", "Label"));

        /// <summary>
        /// Both legend templates call this and differ only in right margin and text path: element
        /// entries keep 8 units of right spacing, while series entries keep none.
        /// </summary>
        private static StackPanel CreateLegendEntry(Thickness margin, string colorPath, string textPath)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4d,
                Margin = margin
            };

            var dot = new Ellipse
            {
                Width = 12d,
                Height = 12d,
                VerticalAlignment = VerticalAlignment.Center
            };
            dot.Bind(Shape.FillProperty, new Binding(colorPath) { Converter = RgbaBrushConverter });
            panel.Children.Add(dot);

            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding(textPath));
            text.VerticalAlignment = VerticalAlignment.Center;
            panel.Children.Add(text);

            return panel;
        }
    }
}
