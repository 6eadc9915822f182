using LiveChartsCore.SkiaSharpView.VisualElements;

namespace Brivirel.ViewModels.Results;

/// <summary>A label drawn on a chart (the 3D image's description): its text and paint live on <see cref="Label"/>.</summary>
public class DrawnLabelVisual
{
    public LabelVisual Label { get; } = new();
}
