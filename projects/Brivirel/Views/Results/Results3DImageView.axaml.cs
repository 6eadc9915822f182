using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using LiveChartsCore.SkiaSharpView.Avalonia;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Results;
using Viewer3D;
using Viewer3D.Avalonia;

namespace Brivirel.Views.Results
{
  /// <summary>
  /// This is the view of a 3D or 2D image of the model class
  /// </summary>
  public partial class Results3DImageView : UserControlViewModelInterface<Results3DImageViewModel>
  {
    /// <summary>
    /// The view model this control has handed its delegates and 3D scenes to; null while detached.
    /// </summary>
    private Results3DImageViewModel? scenesOwner;
    /// <summary>
    /// Delegates are kept in fields so Detach3D can compare them by reference with what the view
    /// model holds.
    /// </summary>
    private readonly Func<int, byte[]> renderPng;
    private readonly Func<byte[], Task> copyPng;
    private readonly Action<CameraState> animateCamera;
    private const string TurnEasingKey = "Brivirel.Easing.Enter";
    private readonly ChartExportCommands levelExport, sceneExport;

    /// <summary>
    /// Constructor
    /// </summary>
    public Results3DImageView()
    {
      //Component loading
      InitializeComponent(true);

      // Renders a square image, size by size pixels.
      renderPng = size => viewer3D.RenderToPng(size, size);
      copyPng = CopyPngAsync;
      animateCamera = AnimateCamera;
      viewer3D.ItemHovered += Viewer3D_ItemHovered;

      levelExport = new ChartExportCommands
      {
        Subject = "image",
        SavePng = SaveToFile("png"),
        SaveSvg = SaveToFile("svg"),
        SaveText = SaveToFile("txt"),
        SaveTextTip = "Save the curves of the image as text.",
      };
      sceneExport = new ChartExportCommands
      {
        Subject = "image",
        CopyImage = ChartExportCommand.For(() => vm?.Copy3DImageCommand),
        SavePng = ChartExportCommand.For(() => vm?.Save3DPngCommand),
      };

      chart.ContextFlyout = ChartExportMenuItems.CreateFlyout(levelExport);
      viewer3D.ContextFlyout = ChartExportMenuItems.CreateFlyout(sceneExport);
      ChartKeyboardMenu.Attach(chart);
      ChartKeyboardMenu.Attach(viewer3D);

      // The menu is chosen each time it opens, so it follows the current mode.
      exportButton.Flyout = ChartExportMenuItems.CreateFlyout(
        () => vm?.Is3DMode == true ? sceneExport : levelExport);
    }

    /// <summary>Creates a save command for the chart in this view.</summary>
    private ChartExportCommand SaveToFile(string format) => new(
      () => vm?.ExecuteSaveToFile(format),
      () => vm?.CanExecuteSaveToFile(format) == true);

    /// <inheritdoc/>
    protected override void AssociatedVM()
    {
      base.AssociatedVM();
      // Without a visual root the view is not shown yet; ViewAppeared attaches later.
      if (VisualRoot is not null)
        Attach3D();
    }

    /// <inheritdoc/>
    protected override void ViewAppeared()
    {
      base.ViewAppeared();
      Attach3D();
    }

    /// <inheritdoc/>
    protected override void ViewDisappeared()
    {
      base.ViewDisappeared();
      Detach3D();
    }

    /// <summary>Hooks the created scenes and the 3D commands up to the control.</summary>
    private void Attach3D()
    {
      // Attach runs from both AssociatedVM and ViewAppeared, so a second call for the same view
      // model must not release and rebuild its scenes.
      if (vm is null || ReferenceEquals(scenesOwner, vm)) return;

      // A different view model is being attached, so the previous one first gives back its
      // delegates and scenes.
      Detach3D();
      scenesOwner = vm;
      scenesOwner.RenderPng = renderPng;
      scenesOwner.CopyPngToClipboard = copyPng;
      scenesOwner.AnimateCameraTo = animateCamera;
      scenesOwner.Ensure3DScenes();
    }

    /// <summary>Releases the created scenes and the commands pointing at this control.</summary>
    private void Detach3D()
    {
      if (scenesOwner is null) return;

      // Clear a delegate only while it is still this view's own; another view may already have set
      // its delegate on the same view model.
      if (ReferenceEquals(scenesOwner.RenderPng, renderPng))
        scenesOwner.RenderPng = null;
      if (ReferenceEquals(scenesOwner.CopyPngToClipboard, copyPng))
        scenesOwner.CopyPngToClipboard = null;
      if (ReferenceEquals(scenesOwner.AnimateCameraTo, animateCamera))
        scenesOwner.AnimateCameraTo = null;
      scenesOwner.Release3DScenes();
      scenesOwner = null;
    }

    /// <summary>
    /// Animates the camera to a goal position with the entering easing over the motion
    /// duration. With motion disabled or the duration resource absent it stays instant.
    /// </summary>
    private void AnimateCamera(CameraState goal)
    {
      // A missing resource or a non-false value counts as motion on; only an explicit false turns
      // it off.
      var motionEnabled = this.TryFindResource("Brivirel.Motion.Enabled", out var motionRes)
        ? motionRes as bool? != false : true;
      // A zero duration makes the camera move at once.
      var duration = motionEnabled && this.TryFindResource("Brivirel.Motion.Normal", out var durationRes)
        && durationRes is TimeSpan span
          ? span
          : TimeSpan.Zero;
      var easing = this.TryFindResource(TurnEasingKey, out var easingRes) ? easingRes as Easing : null;
      viewer3D.AnimateCamera(goal, duration, easing is null ? null : easing.Ease);
    }

    /// <summary>Shows the hovered item in a tooltip.</summary>
    private void Viewer3D_ItemHovered(object? sender, ItemHoveredEventArgs e)
      => scenesOwner?.UpdateHover(e.Pick?.Item, e.Pick?.NearestVertex ?? -1);

    /// <summary>Copies a PNG to the clipboard as an image.</summary>
    private async Task CopyPngAsync(byte[] png)
    {
      // Without a top level or clipboard the copy is silently skipped.
      if (TopLevel.GetTopLevel(this)?.Clipboard is not IClipboard clipboard)
        return;
      using var stream = new MemoryStream(png);
      // The clipboard keeps the bitmap, and reads it whenever another program pastes: it is not
      // disposed here.
      var bitmap = new Bitmap(stream);
      await clipboard.SetBitmapAsync(bitmap);
    }
  }
}
