using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Rendering;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Threading;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.Results.Structure;
using Pelrenia.CIF;
using Pelrenia.Reporting;
using Viewer3D;
using Viewer3D.Avalonia;

namespace Brivirel.Views.Results;

/// <summary>
/// Crystal structure view: the 3D scene, the options tabs and the step player.
/// </summary>
public partial class CrystalStructureView : UserControlViewModelInterface<CrystalStructureViewModel>
{
    private CrystalStructureViewModel? sceneOwner;

    /// <summary>The binding of the selected options tab.</summary>
    private IDisposable? optionTabBinding;

    /// <summary>Renders the current view to a PNG the chart export commands can copy or save.</summary>
    private readonly Func<double, byte[]?> renderPng;

    /// <summary>Puts PNG bytes on the clipboard.</summary>
    private readonly Func<byte[], Task> copyPng;

    /// <summary>Whether the thermal motion animation should play.</summary>
    private readonly Func<bool> motionEnabled;

    /// <summary>Renders the frames of the frame player.</summary>
    private readonly Func<double, (int Count, Func<int, byte[]?> Render)?> frameRenderer;

    public CrystalStructureView()
    {
        InitializeComponent();
        optionTabs.SelectionChanged += (_, _) =>
        {
            // The index is written back only when the view model asks to keep the options tab. A
            // negative index means no tab is selected, so it is not stored.
            if ((vm?.RetainOptionsTab ?? false) && optionTabs.SelectedIndex >= 0)
                vm.OptionsTabIndex = optionTabs.SelectedIndex;
        };
        // Each delegate is created once here, so every use hands out the same instance.
        renderPng = RenderPng;
        copyPng = CopyPngAsync;
        motionEnabled = MotionEnabled;
        frameRenderer = CreateFrameRenderer;
        viewer3D.ItemClicked += Viewer3D_ItemClicked;
        // The view model this view is attached to answers every drag question. Without one, no
        // item can be dragged, and drag events are ignored.
        viewer3D.CanDragItem = itemId => sceneOwner?.CanDragItem(itemId) ?? false;
        viewer3D.ItemDragStarted += (_, e) => sceneOwner?.DragItem(e.ItemId, e.Ray, CrystalDragPhase.Start);
        viewer3D.ItemDragged += (_, e) => sceneOwner?.DragItem(e.ItemId, e.Ray, CrystalDragPhase.Move);
        // A canceled drag is reported as a Cancel phase rather than End, so the view model can
        // tell a drop apart from an aborted move.
        viewer3D.ItemDragCompleted += (_, e) => sceneOwner?.DragItem(e.ItemId, e.Ray,
            e.Canceled ? CrystalDragPhase.Cancel : CrystalDragPhase.End);
        if (viewer3D.ContextFlyout is PopupFlyoutBase flyout)
            flyout.Opening += ViewerMenu_Opening;
        // The save-as-image choices, both on the view's own right-click menu and in the Export button's menu.
        ChartExportCommands exportItems = new()
        {
            Subject = "view",
            CopyImage = SceneCommand(v => v.CopyPngCommand),
            SavePng = SceneCommand(v => v.SavePngCommand),
            SavePublicationPng = SceneCommand(v => v.SavePublicationPngCommand),
            SavePngTip = "Save the view as a PNG image in the work folder."
        };
        // The export choices are appended only when the right-click menu is a MenuFlyout. Any
        // other flyout type keeps just its Opening handler.
        if (viewer3D.ContextFlyout is MenuFlyout menu)
            ChartExportMenuItems.AppendTo(menu, exportItems);
        sceneExportButton.Flyout = ChartExportMenuItems.CreateFlyout(exportItems);
        // The Export button shows only where image export is placed off the page.
        sceneExportButton.IsVisible = ImageExportPlacement.GetIsOffPage(this);
        ChartKeyboardMenu.Attach(viewer3D, null);
        // After a value change the bound value is read back into the box.
        foreach (NumericUpDown box in new[] { repeatA, repeatB, repeatC, sphereRadius })
            box.ValueChanged += ExtentField_ValueChanged;
    }

    /// <summary>
    /// Runs after every change to a repeat count or the sphere radius. Posting the read-back to the
    /// UI thread lets the current change finish first, so the box then shows the value the binding
    /// actually holds rather than the value that was typed.
    /// </summary>
    private static void ExtentField_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (sender is NumericUpDown box)
            Dispatcher.UIThread.Post(() => BindingOperations.GetBindingExpressionBase(box, NumericUpDown.ValueProperty)?.UpdateTarget());
    }
}
