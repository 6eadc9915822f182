using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results;

namespace Brivirel.Views.Results
{
    public partial class ResultsHistoryView : UserControl
    {
        private static Canvas BuildPointsPanel()
        {
            return new Canvas();
        }

        private static Grid BuildPointTemplate()
        {
            var root = new Grid
            {
                RenderTransform = TransformOperations.Parse("translate(-22px,-22px)"),
                RowDefinitions = new RowDefinitions("44,Auto")
            };

            var button = new Button();
            root.Children.Add(button);
            button.Bind(AutomationProperties.NameProperty, new Binding("AutomationName"));
            button.Classes.Add("subtle");
            button.Classes.Add("mapPoint");
            button.BindClass("selected", new Binding("IsSelected"), null);
            button.Bind(Button.CommandProperty, new Binding("DataContext.SelectPointCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            button.Bind(Button.CommandParameterProperty, new Binding());
            button.Bind(ToolTip.TipProperty, new Binding("ToolTip"));

            var marker = new RunHistoryMarker
            {
                Width = 44d,
                Height = 44d
            };
            button.Content = marker;
            marker.Bind(RunHistoryMarker.ColorIndexProperty, new Binding("ColorIndex"));
            marker.Bind(RunHistoryMarker.HasWarningProperty, new Binding("HasWarning"));
            marker.Bind(RunHistoryMarker.IsAgentProperty, new Binding("IsAgent"));
            marker.Bind(RunHistoryMarker.IsHeadProperty, new Binding("IsHead"));
            marker.Bind(RunHistoryMarker.IsPinnedProperty, new Binding("IsPinned"));
            marker.Bind(RunHistoryMarker.OnCurrentPathProperty, new Binding("OnCurrentPath"));
            marker.Bind(RunHistoryMarker.ShapeProperty, new Binding("Shape"));

            var caption = new TextBlock();
            root.Children.Add(caption);
            Grid.SetRow(caption, 1);
            caption.Width = 44d;
            caption.Classes.Add("muted");
            caption.Bind(TextBlock.FontSizeProperty, caption.GetResourceObservable("Brivirel.Font.Caption"));
            caption.Bind(TextBlock.TextProperty, new Binding("Label"));
            caption.TextAlignment = TextAlignment.Center;

            return root;
        }

        private static TextBlock BuildWrappedTextTemplate()
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding());
            text.TextWrapping = TextWrapping.Wrap;
            return text;
        }
    }
}
