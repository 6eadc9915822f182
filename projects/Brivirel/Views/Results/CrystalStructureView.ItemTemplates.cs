/*
 * Builds the per-item visuals for the crystal structure view's lists and composes PNG images with
 * a text caption beneath them. The item builders create controls whose bindings read from each
 * item's DataContext: clickable item buttons, name text, bond and angle rows, an empty placeholder
 * and wrapped text. Angle rows are built per view instance so their pointer enter and exit events
 * reach this view's handlers. PngCaption decodes a PNG with SkiaSharp, draws it onto a taller
 * surface, writes the caption lines in the added strip and re-encodes the result.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Results.Structure;
using SkiaSharp;

namespace Brivirel.Views.Results
{
    public partial class CrystalStructureView: UserControlViewModelInterface<CrystalStructureViewModel>
    {
        /// <summary>Button showing the item and invoking the view model's command with it.</summary>
        private static Control BuildItemButton()
        {
            Button button = new Button
            {
                Margin = new Thickness(0, 0, 4, 4)
            };

            // A Binding with no path binds to the item itself, so the button shows the item and
            // passes that same item as the command parameter.
            button.Bind(ContentControl.ContentProperty, new Binding());
            // The button's DataContext is the item, so the command is looked up on the DataContext
            // of the nearest UserControl ancestor instead.
            button.Bind(Button.CommandProperty, new Binding("DataContext.SelectItemCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            button.Bind(Button.CommandParameterProperty, new Binding());
            button.Classes.Add("secondary");

            return button;
        }

        private static Control BuildNameText()
        {
            TextBlock text = new TextBlock();

            text.Bind(TextBlock.TextProperty, new Binding("Name"));

            return text;
        }

        /// <summary>Label and value row of the bond list.</summary>
        private static Control BuildBondRow()
        {
            // The label column takes the remaining width and trims with an ellipsis, an 8-pixel
            // gap follows, and the value column sizes to its content.
            Grid grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,8,Auto")
            };

            TextBlock label = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(label, 0);
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            grid.Children.Add(label);

            TextBlock value = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(value, 2);
            value.Bind(TextBlock.TextProperty, new Binding("Value"));
            grid.Children.Add(value);

            return grid;
        }

        /// <summary>Atoms and angle row of the angle list; hovering is reported to the view.</summary>
        private Control BuildAngleRow()
        {
            // A transparent background, unlike no background, makes the whole row hit-testable, so
            // hovering over the gap between texts still raises the pointer events.
            Border border = new Border
            {
                Background = Brushes.Transparent
            };

            // The handlers are instance methods of this view, which is why this builder is not
            // static like the others.
            border.AddHandler(InputElement.PointerEnteredEvent,
                              new EventHandler<PointerEventArgs>(this.AngleRow_PointerEntered),
                              RoutingStrategies.Direct | RoutingStrategies.Bubble);
            border.AddHandler(InputElement.PointerExitedEvent,
                              new EventHandler<PointerEventArgs>(this.AngleRow_PointerExited),
                              RoutingStrategies.Direct | RoutingStrategies.Bubble);

            Grid grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,8,Auto")
            };
            border.Child = grid;

            TextBlock atoms = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(atoms, 0);
            atoms.Bind(TextBlock.TextProperty, new Binding("Atoms"));
            grid.Children.Add(atoms);

            TextBlock angle = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(angle, 2);
            angle.Bind(TextBlock.TextProperty, new Binding("Angle"));
            grid.Children.Add(angle);

            return border;
        }

        private static Control BuildEmpty()
        {
            return new Grid();
        }

        private static Control BuildWrappedText()
        {
            TextBlock text = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };

            // Binds the item itself, so the item is shown as text and wraps to the available
            // width.
            text.Bind(TextBlock.TextProperty, new Binding());

            return text;
        }
    }

    /// <summary>Writes a caption beneath a PNG image.</summary>
    internal static class PngCaption
    {
        private const float FontSize = 12f;

        /// <summary>
        /// Appends the caption lines beneath the image and returns the composed PNG; empty
        /// captions or a <paramref name="scale"/> that is not above zero return the original.
        /// </summary>
        public static byte[] Append(byte[] png, string caption, double scale)
        {
            // Writing the test as not greater than zero also rejects NaN, which a less-or-equal
            // comparison would let through.
            if (string.IsNullOrWhiteSpace(caption) || !(scale > 0))
            {
                return png;
            }

            using SKBitmap image = SKBitmap.Decode(png);

            // Bytes that SkiaSharp cannot decode are returned unchanged rather than failing.
            if (image is null)
            {
                return png;
            }

            // Normalising CRLF to LF lets one split handle both line endings; blank lines still
            // take up a line of height.
            string[] lines = caption.Replace("\r\n", "\n").Split('\n');
            // With scale 2 the font is 24 and the padding 14.4, so three lines need a margin of
            // ceil(3 × spacing + 28.8) pixels.
            float size = (float)(FontSize * scale);
            float padding = size * 0.6f;
            using SKFont font = new SKFont(SKTypeface.Default, size);
            float lineSpacing = font.Spacing;
            int margin = (int)Math.Ceiling(lines.Length * lineSpacing + 2 * padding);

            // The top-left pixel gives the background; an opaque dark corner gets white text.
            SKColor corner = image.GetPixel(0, 0);
            // Rec. 709 luma weights scaled to 0–1; a corner of (30, 30, 30) gives about 0.12 and
            // so is dark, while any corner that is not fully opaque keeps black text.
            double cornerLuminance = (0.2126 * corner.Red + 0.7152 * corner.Green + 0.0722 * corner.Blue) / 255d;
            bool dark = corner.Alpha == 255 && cornerLuminance < 0.5;

            using SKPaint text = new SKPaint
            {
                Color = dark ? SKColors.White : SKColors.Black,
                IsAntialias = true
            };
            using SKSurface surface = SKSurface.Create(
                new SKImageInfo(image.Width, image.Height + margin, SKColorType.Rgba8888,
                                SKAlphaType.Premul));
            SKCanvas canvas = surface.Canvas;

            // Filling with the corner colour makes the added caption strip match the image's
            // background.
            canvas.Clear(corner);
            canvas.DrawBitmap(image, 0, 0);

            // Skia reports Ascent as negative, so subtracting it lowers the baseline until the top
            // of the first line sits one padding below the image.
            float baseline = image.Height + padding - font.Metrics.Ascent;

            foreach (string line in lines)
            {
                canvas.DrawText(line, padding, baseline, font, text);
                // Each following line moves down by the font's recommended line spacing, matching
                // the height reserved in the margin.
                baseline += lineSpacing;
            }

            canvas.Flush();
            using SKImage composed = surface.Snapshot();
            using SKData data = composed.Encode(SKEncodedImageFormat.Png, 100);

            return data.ToArray();
        }
    }
}
