using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Avalonia.LogicalTree;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.Binding.Generated.Interceptors;
using System;
using Viewer3D.Avalonia;

namespace Brivirel.Views.Results;

public partial class CrystalStructureView : UserControlViewModelInterface<CrystalStructureViewModel>
{
    protected override void OnPropertyChanged(Avalonia.AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == ImageExportPlacement.IsOffPageProperty)
            sceneExportButton?.IsVisible = (bool)change.NewValue!;
    }

    private void ViewerMenu_Opening(object? sender, EventArgs e)
        => sceneOwner?.PrepareContextMenu(viewer3D.HoveredPick?.ItemId);

    private ChartExportCommand SceneCommand(Func<CrystalStructureViewModel, ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid>> pick)
        => ChartExportCommand.For(() => vm is { } m ? pick(m) : null);

    protected override void AssociatedVM()
    {
        base.AssociatedVM();
        // The old binding is disposed first so a previous view-model's tab index no longer drives
        // the tab control.
        optionTabBinding?.Dispose();
        optionTabBinding = vm?.RetainOptionsTab == true
            ? optionTabs.Bind(TabControl.SelectedIndexProperty, vm.WhenAnyValue(x => x.OptionsTabIndex))
            : null;
        // A new view-model arriving while the view is already shown must take over the scene now,
        // since ViewAppeared will not run again.
        if (VisualRoot is not null)
            AttachScene();
    }

    protected override void ViewAppeared()
    {
        base.ViewAppeared();
        AttachScene();
    }

    protected override void ViewDisappeared()
    {
        base.ViewDisappeared();
        DetachScene();
    }

    /// The scene runs only while this view is shown, bound to its current view-model.
    private void AttachScene()
    {
        // Re-attaching to the same view-model would release and rebuild its scene; ReferenceEquals
        // skips that when AssociatedVM and ViewAppeared both fire.
        if (vm is null || ReferenceEquals(sceneOwner, vm))
            return;
        DetachScene();
        sceneOwner = vm;
        sceneOwner.RenderPng = renderPng;
        sceneOwner.CopyPngToClipboard = copyPng;
        sceneOwner.MotionEnabled = motionEnabled;
        sceneOwner.CreateFrameRenderer = frameRenderer;
        sceneOwner.EnsureScene();
    }

    private void DetachScene()
    {
        if (sceneOwner is null)
            return;
        // Each delegate is cleared only if it is still the one this view set, so a view-model
        // already handed over to another view keeps that view's delegates.
        if (ReferenceEquals(sceneOwner.RenderPng, renderPng))
            sceneOwner.RenderPng = null;
        if (ReferenceEquals(sceneOwner.CopyPngToClipboard, copyPng))
            sceneOwner.CopyPngToClipboard = null;
        if (ReferenceEquals(sceneOwner.MotionEnabled, motionEnabled))
            sceneOwner.MotionEnabled = null;
        if (ReferenceEquals(sceneOwner.CreateFrameRenderer, frameRenderer))
            sceneOwner.CreateFrameRenderer = null;
        sceneOwner.ReleaseScene();
        sceneOwner = null;
    }

    /// The scene's own pixels at the export scale, with the view-model's image caption appended;
    /// the viewport's size at export time. Null when the viewport is not laid out.
    private byte[]? RenderPng(double scale)
    {
        // Bounds are in device-independent units and rounded, e.g. 640.4 by 479.6 gives 640 by 480
        // before the export scale is applied.
        int width = (int)Math.Round(viewer3D.Bounds.Width);
        int height = (int)Math.Round(viewer3D.Bounds.Height);
        return width > 0 && height > 0 ? PngCaption.Append(viewer3D.RenderToPng(width, height, scale), sceneOwner?.ImageCaption, scale) : null;
    }

    private bool MotionEnabled()
        => !(this.TryFindResource("Brivirel.Motion.Enabled", out object? value) && value is false);

    /// A frame session at the viewport's size and the export scale, handing over the view-model's
    /// caption (the chemical name and the space group) so every frame of an animation bears it.
    private (int Count, Func<int, byte[]> Render)? CreateFrameRenderer(double scale)
    {
        int width = (int)Math.Round(viewer3D.Bounds.Width);
        int height = (int)Math.Round(viewer3D.Bounds.Height);
        if (width <= 0 || height <= 0)
            return null;

        SceneFrameRenderer session = viewer3D.CreateFrameRenderer(width, height, scale);
        // The caption is read once here, so every frame of one session carries the same text even
        // if the view-model changes it later.
        string? caption = sceneOwner?.ImageCaption;
        return (session.FrameCount, frame => PngCaption.Append(session.Render(frame), caption, scale)!);
    }

    private void Viewer3D_ItemClicked(object? sender, ItemClickedEventArgs e) => sceneOwner?.Click(e.Pick?.ItemId, e.Modifiers.HasFlag(KeyModifiers.Control));

    /// Marks the angle row under the pointer as the hovered angle.
    private void AngleRow_PointerEntered(object? sender, PointerEventArgs e)
    {
        if (vm is not null && (sender as Control)?.DataContext is CoordinationAngleRow row)
            vm.HoveredAngle = row.Index;
    }

    private void AngleRow_PointerExited(object? sender, PointerEventArgs e)
    {
        // Clears only when the hovered angle is still this row's, so leaving one row after
        // entering the next does not wipe the new hover.
        if (vm is not null && (sender as Control)?.DataContext is CoordinationAngleRow row && vm.HoveredAngle == row.Index)
            vm.HoveredAngle = null;
    }

    private async System.Threading.Tasks.Task CopyPngAsync(byte[] png)
    {
        IClipboard? clipboard = Avalonia.Controls.TopLevel.GetTopLevel(this)?.Clipboard;
        // Without a top level, as when the view is detached, the copy is silently skipped.
        if (clipboard is null)
            return;
        using System.IO.MemoryStream stream = new(png);
        // The clipboard keeps the bitmap, and reads it whenever another program pastes: it is not
        // disposed here.
        Bitmap bitmap = new(stream);
        await clipboard.SetBitmapAsync(bitmap);
    }
}
