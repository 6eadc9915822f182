/*
 * Builds the visual for one reflection row as a Grid of five auto-width columns showing H, K and
 * L, the TwoTheta value, the intensity before and now, and the signed change. Each cell is bound
 * by property name to the row's data context. Shared-size groups let separate row grids line up as
 * one table.
 */
#pragma warning disable 1591

namespace Brivirel.Views.Tools
{
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::System;

    public partial class DiffractionSimulatorView : UserControl
    {
        private partial class XamlClosure_76
        {
            /// <summary>
            /// Returns a new Grid on each call, so every row gets its own controls; the service
            /// provider is not read here.
            /// </summary>
            public static object Build_10(IServiceProvider serviceProvider)
            {
                var grid = new Grid();
                // Auto width sizes each column to its content. The SharedSizeGroup name makes
                // grids in one shared-size scope use the widest cell of that group, so rows align.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "hkl" });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "twoTheta" });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "before" });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "now" });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "change" });

                // H, K and L sit side by side in column 0, 4 units apart, rather than in separate
                // grid columns.
                var hklPanel = new StackPanel();
                grid.Children.Add(hklPanel);
                Grid.SetColumn(hklPanel, 0);
                hklPanel.Orientation = Orientation.Horizontal;
                hklPanel.Spacing = 4d;

                var hText = new TextBlock();
                hklPanel.Children.Add(hText);
                hText.Bind(TextBlock.TextProperty, new Binding("H"));

                var kText = new TextBlock();
                hklPanel.Children.Add(kText);
                kText.Bind(TextBlock.TextProperty, new Binding("K"));

                var lText = new TextBlock();
                hklPanel.Children.Add(lText);
                lText.Bind(TextBlock.TextProperty, new Binding("L"));

                var twoThetaText = new TextBlock();
                grid.Children.Add(twoThetaText);
                Grid.SetColumn(twoThetaText, 1);
                // The 8-unit left margin separates each numeric column from the previous one, and
                // right alignment lines up digits across rows.
                twoThetaText.Margin = new Thickness(8d, 0d, 0d, 0d);
                twoThetaText.HorizontalAlignment = HorizontalAlignment.Right;
                // Three decimals, so 28.44217 shows as 28.442.
                twoThetaText.Bind(TextBlock.TextProperty, new Binding("TwoTheta") { StringFormat = "{0:0.000}" });

                var beforeText = new TextBlock();
                grid.Children.Add(beforeText);
                Grid.SetColumn(beforeText, 2);
                beforeText.Margin = new Thickness(8d, 0d, 0d, 0d);
                beforeText.HorizontalAlignment = HorizontalAlignment.Right;
                // One decimal, so 153.27 shows as 153.3.
                beforeText.Bind(TextBlock.TextProperty, new Binding("IntensityBefore") { StringFormat = "{0:0.0}" });

                var nowText = new TextBlock();
                grid.Children.Add(nowText);
                Grid.SetColumn(nowText, 3);
                nowText.Margin = new Thickness(8d, 0d, 0d, 0d);
                nowText.HorizontalAlignment = HorizontalAlignment.Right;
                nowText.Bind(TextBlock.TextProperty, new Binding("IntensityNow") { StringFormat = "{0:0.0}" });

                var changeText = new TextBlock();
                grid.Children.Add(changeText);
                Grid.SetColumn(changeText, 4);
                changeText.Margin = new Thickness(8d, 0d, 0d, 0d);
                changeText.HorizontalAlignment = HorizontalAlignment.Right;
                // The three sections apply to positive, negative and zero values, so 2.36 shows as
                // +2.4, -1.04 as -1.0 and 0 as 0.0.
                changeText.Bind(TextBlock.TextProperty, new Binding("IntensityChange") { StringFormat = "{0:+0.0;-0.0;0.0}" });

                // The bindings name no source, so they resolve against the data context the
                // returned grid inherits.
                return grid;
            }
        }
    }
}
