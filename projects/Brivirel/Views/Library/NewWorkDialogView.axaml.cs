/*
 * Code-behind for a dialog that focuses and selects the title box once shown, and accepts dragged
 * files, handing their local paths to the view model's AddFiles.
 */
using Avalonia;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Brivirel.ViewModels.Library;

namespace Brivirel.Views.Library;

public partial class NewWorkDialogView : UserControl {
    public NewWorkDialogView() {
        InitializeComponent();

        // Direct plus Bubble lets the handlers run when the drop lands on this control or bubbles
        // up from a child.
        AddHandler(
            DragDrop.DragOverEvent,
            OnDragOver,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(
            DragDrop.DropEvent,
            OnDrop,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
        base.OnAttachedToVisualTree(e);

        // Posting at Loaded priority defers focusing until the visual tree has loaded, so the box
        // can take focus and select its text.
        Avalonia.Threading.Dispatcher.UIThread.Post(
            () => {
                WorkTitleBox.Focus();
                WorkTitleBox.SelectAll();
            },
            Avalonia.Threading.DispatcherPriority.Loaded);
    }
    private void OnDragOver(object? sender, DragEventArgs e) {
        e.DragEffects = e.DataTransfer.TryGetFiles()?.Any() == true
            ? DragDropEffects.Copy
            : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnDrop(object? sender, DragEventArgs e) {
        e.Handled = true;

        if (DataContext is not NewWorkDialogViewModel vm) {
            return;
        }

        // Entries without a local path are skipped, and OfType<string> narrows the nullable
        // strings.
        List<string>? files = e.DataTransfer.TryGetFiles()?
            .Select(f => f.TryGetLocalPath())
            .Where(p => !string.IsNullOrEmpty(p))
            .OfType<string>()
            .ToList();

        // A null result, or a list left empty after skipping entries, leaves the view model
        // untouched.
        if (files is { Count: > 0 }) {
            vm.AddFiles(files);
        }
    }
}
