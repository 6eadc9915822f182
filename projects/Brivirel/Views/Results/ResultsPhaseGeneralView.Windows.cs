using Avalonia;
using Brivirel.ViewModels.Results;
using Brivirel.Views.Tools;

namespace Brivirel.Views.Results
{
    public partial class ResultsPhaseGeneralView
    {
        private DetachableToolContent histogramWindow;

        // "Open in a window" moves the histogram's content to its own window and back.
        partial void BindWindows()
        {
            histogramWindow ??= new DetachableToolContent(this, compositionHistogramHost, compositionHistogramContent, "Composition distribution", UpdateFocusLayout);
            histogramWindow.Bind(histogramVM?.ChartFocus.Window, DataContext as ResultsPhaseGeneralViewModel);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            // Deferred: the window detaches the content, and this view is still mid-attach right here.
            Avalonia.Threading.Dispatcher.UIThread.Post(() => histogramWindow?.TakeOverWindow());
        }
    }
}
