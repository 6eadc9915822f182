using Avalonia.Media;
using AvaloniaEdit.Folding;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Folding margin subclass that suppresses the base margin rendering entirely.
/// </summary>
internal sealed class PelreniaFoldingMargin : FoldingMargin
{
    /// <inheritdoc />
    public override void Render(DrawingContext context)
    {
        // No base.Render — the base margin drawing is intentionally skipped.
    }
}
