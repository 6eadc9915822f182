using System;
using Avalonia;
using Avalonia.Controls;

namespace SolteLin
{
    /// <summary>
    /// Gives its child the largest square that fits, centred, so a chart or a 3D view keeps equal
    /// scales on both axes.
    /// </summary>
    public class SquareDecorator : Decorator
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            // An unbounded side takes the other one's length.
            double side = Math.Min(double.IsInfinity(availableSize.Width) ? availableSize.Height : availableSize.Width,
                                   double.IsInfinity(availableSize.Height) ? availableSize.Width : availableSize.Height);
            if (double.IsInfinity(side))
                return base.MeasureOverride(availableSize);
            Child?.Measure(new Size(side, side));
            return new Size(side, side);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double side = Math.Min(finalSize.Width, finalSize.Height);
            Child?.Arrange(new Rect((finalSize.Width - side) / 2, (finalSize.Height - side) / 2, side, side));
            return finalSize;
        }
    }
}
