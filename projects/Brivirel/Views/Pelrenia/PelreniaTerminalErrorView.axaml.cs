/*
 * Shows the text record that runs write and the model's errors, in one panel. Each write from the
 * view model either replaces the record or is appended to it. After each write the caret moves to
 * the end while auto-follow allows it. Scrolling tells auto-follow whether the view still sits at
 * the end. Subscriptions are made again each time a view model is associated.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Brivirel.CustomControls;
using Brivirel.Services;
using Brivirel.ViewModels.Pelrenia;
using ReactiveUI;
using ReactiveUI.Binding;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// The terminal panel under the editor: the record the runs write, and the errors of the model.
/// </summary>
public partial class PelreniaTerminalErrorView : UserControlViewModelInterface<PelreniaTerminalErrorViewModel>
{
    private readonly PelreniaRecordAutoFollow autoFollow = new();
    private IDisposable? writesSubscription;
    private IDisposable? wrapSubscription;
    private ScrollViewer? recordScroll;

    public PelreniaTerminalErrorView()
    {
        InitializeComponent();
        // The record follows new output until the user scrolls away from its end.
        tbRecord.TemplateApplied += (_, e) =>
        {
            // The scroll viewer exists only once the template is applied, so until then
            // recordScroll is null and IsRecordAtEnd treats the record as being at its end.
            recordScroll = e.NameScope.Find<ScrollViewer>("PART_ScrollViewer");
            if (recordScroll != null)
                recordScroll.ScrollChanged += (_, _) => autoFollow.OnUserScroll(IsRecordAtEnd());
        };
        lbErrors.DoubleTapped += (_, _) => vm?.GoToErrorCommand.Execute().Subscribe();
    }

    protected override void AssociatedVM()
    {
        // Disposing the old subscriptions first keeps a re-associated view model from writing each
        // piece of text twice.
        writesSubscription?.Dispose();
        wrapSubscription?.Dispose();
        writesSubscription = vm.TerminalWrites.Subscribe(Write);
        wrapSubscription = vm.WhenAnyValue(x => x.IsLogErrorWordWrap)
            .Subscribe(wrap => tbRecord.TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap);
    }

    private void Write(TerminalWrite write)
    {
        if (write.Kind == TerminalWriteKind.Reset)
        {
            tbRecord.Text = write.Text;
            // A reset starts a fresh record, so following the end is switched back on even if the
            // user had scrolled away.
            autoFollow.OnGoToEnd();
        }
        else
        {
            tbRecord.Text += write.Text;
        }

        // Placing the caret after the last character makes the text box scroll to it. Null text
        // gives index 0.
        if (autoFollow.ShouldScrollOnAppend())
            tbRecord.CaretIndex = tbRecord.Text?.Length ?? 0;
    }

    private bool IsRecordAtEnd()
    {
        if (recordScroll is not { } scroll) return true;
        // One pixel of slack counts a nearly bottomed view as the end: with Extent 500 and
        // Viewport 200, any offset of 299 or more is at the end.
        return scroll.Offset.Y >= scroll.Extent.Height - scroll.Viewport.Height - 1;
    }

    private void Hide_Click(object? sender, RoutedEventArgs e)
    {
        if (vm != null) vm.IsShow = false;
    }
}
