using Avalonia;
using Brivirel.Views.Tools;

namespace Brivirel.Views.Results
{
    public partial class ResultsGainMapView
    {
        private DetachableToolContent patternWindow;
        private DetachableToolContent foldedWindow;

        // "Open in a window" moves a chart's content to its own window and back.
        partial void BindWindows()
        {
            patternWindow ??= new DetachableToolContent(this, patternHost, patternContent, "Gain map: patterns", UpdateFocusLayout);
            foldedWindow ??= new DetachableToolContent(this, foldedHost, foldedContent, "Gain map: folded residual", UpdateFocusLayout);
            patternWindow.Bind(vm?.PatternFocus.Window, vm);
            foldedWindow.Bind(vm?.FoldedFocus.Window, vm);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            // Deferred: the window detaches the content, and this view is still mid-attach right here.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                patternWindow?.TakeOverWindow();
                foldedWindow?.TakeOverWindow();
            });
        }
    }
}
