using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using LiveChartsCore.SkiaSharpView.Avalonia;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Tools.DiffractionSimulator;

namespace Brivirel.Views.Tools;

public partial class DiffractionSimulatorView : UserControl
{
  public DiffractionSimulatorView()
  {
    InitializeComponent();

    // The focus host is left out of image exports.
    ImageExportPlacement.SetIsOffPage(this.focusHost, true);

    // The delegate is created once and kept, so the reference check on detach can tell whether the
    // acquisition still holds this view's delegate; a new method-group conversion might not
    // compare equal.
    this.motionEnabled = this.MotionEnabled;

    this.structureWindow = new DetachableToolContent(
        this,
        this.structureHost,
        this.structureContent,
        "Diffraction Simulator: structure");
    this.patternWindow = new DetachableToolContent(
        this,
        this.patternHost,
        this.patternArea,
        "Diffraction Simulator: pattern");
    this.argandWindow = new DetachableToolContent(
        this,
        this.argandHost,
        this.argandContent,
        "Diffraction Simulator: structure factor",
        this.FitArgand);
    this.acquisitionWindow = new DetachableToolContent(
        this,
        this.acquisitionHost,
        this.acquisitionContent,
        "Diffraction Simulator: data acquisition");

    // Clicks on the pattern are seen even when the chart handles them.
    this.patternChart.AddHandler(
        PointerPressedEvent,
        this.Chart_PointerPressed,
        RoutingStrategies.Tunnel,
        true);
    this.patternChart.AddHandler(
        PointerReleasedEvent,
        this.Chart_PointerReleased,
        RoutingStrategies.Tunnel,
        true);

    // The right column is refitted whenever its scroll host or the side
    // panels change size, or the planes panel or side panels show or hide.
    this.rightScroll.SizeChanged += (_, _) => this.FitRightColumn();
    this.sidePanels.SizeChanged += (_, _) => this.FitRightColumn();
    this.planesPanel.PropertyChanged += (_, e) =>
    {
      if (e.Property == IsVisibleProperty)
      {
        this.FitRightColumn();
      }
    };
    this.sideScroll.PropertyChanged += (_, e) =>
    {
      if (e.Property == IsVisibleProperty)
      {
        this.FitRightColumn();
      }
    };

    // A quarter of the pattern panel's height, at least the minimum.
    this.patternArea.SizeChanged += (_, e) =>
        this.differenceChart.Height = Math.Max(
            DifferenceMinimum,
            e.NewSize.Height * DifferenceShare);

    // The diagram is refitted whenever its column changes size.
    this.causePanel.SizeChanged += (_, _) => this.FitArgand();
  }

  // The windows of the detachable contents.
  internal ToolContentWindowHost StructureWindowHost => this.structureWindow.Window;

  internal ToolContentWindowHost PatternWindowHost => this.patternWindow.Window;

  internal ToolContentWindowHost ArgandWindowHost => this.argandWindow.Window;

  internal ToolContentWindowHost AcquisitionWindowHost => this.acquisitionWindow.Window;

  protected override void OnDataContextChanged(EventArgs e)
  {
    base.OnDataContextChanged(e);

    if (this.simulator is not null)
    {
      this.simulator.PropertyChanged -= this.OnSimulatorPropertyChanged;
      // The delegate is cleared only while it is still this view's, so a delegate set on the same
      // acquisition by another view is left in place.
      if (ReferenceEquals(this.simulator.Acquisition.MotionEnabled, this.motionEnabled))
      {
        this.simulator.Acquisition.MotionEnabled = null;
      }
    }
    this.simulator = this.DataContext as DiffractionSimulatorViewModel;
    if (this.simulator is not null)
    {
      this.simulator.PropertyChanged += this.OnSimulatorPropertyChanged;
      this.simulator.Acquisition.MotionEnabled = this.motionEnabled;
      // The control may already be in a visual tree when the data context arrives, and then the
      // attach override has already run.
      this.simulator.IsViewAttached = this.VisualRoot is not null;
    }

    // A detached window follows the control to a new state (or none).
    this.structureWindow.Bind(this.simulator?.StructureWindow, this.simulator);
    this.patternWindow.Bind(this.simulator?.PatternWindow, this.simulator);
    this.argandWindow.Bind(this.simulator?.ArgandWindow, this.simulator);
    this.acquisitionWindow.Bind(this.simulator?.AcquisitionWindow, this.simulator);

    this.ApplyFocus();
  }

  protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
  {
    base.OnAttachedToVisualTree(e);

    if (this.simulator is not null)
    {
      this.simulator.IsViewAttached = true;
    }

    // After the attach, each detachable content takes over its window again.
    Dispatcher.UIThread.Post(() =>
    {
      this.structureWindow.TakeOverWindow();
      this.patternWindow.TakeOverWindow();
      this.argandWindow.TakeOverWindow();
      this.acquisitionWindow.TakeOverWindow();
    });
  }

  protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
  {
    base.OnDetachedFromVisualTree(e);

    if (this.simulator is not null)
    {
      this.simulator.IsViewAttached = false;
    }
  }

  // Motion is on unless the theme resource turns it off.
  private bool MotionEnabled()
  {
    if (this.TryFindResource(
        "Brivirel.Motion.Enabled",
        out object? resource))
    {
      // Any value other than boolean false leaves motion on, including a null or non-boolean
      // resource.
      return resource is not false;
    }
    return true;
  }

  private void OnSimulatorPropertyChanged(
    object? sender,
    System.ComponentModel.PropertyChangedEventArgs e)
  {
    if (e.PropertyName == nameof(DiffractionSimulatorViewModel.FocusedArea))
    {
      this.ApplyFocus();
    }
  }

  // Moves the focused area into the focus host, and a panel focused before
  // back to the host it came from; a detached area stays in its window.
  private void ApplyFocus()
  {
    if (this.focused is { } previous)
    {
      this.focusHost.Child = null;
      previous.Host.Child = previous.Content;
      this.focused = null;
    }
    (Decorator Host, Control Content)? next = this.simulator?.FocusedArea switch
    {
      SimulatorArea.Structure when !this.structureWindow.IsDetached => (this.structureHost, this.structureContent),
      SimulatorArea.Pattern when !this.patternWindow.IsDetached => (this.patternHost, this.patternArea),
      SimulatorArea.Argand when !this.argandWindow.IsDetached => (this.argandHost, this.argandContent),
      SimulatorArea.Acquisition when !this.acquisitionWindow.IsDetached => (this.acquisitionHost, this.acquisitionContent),
      _ => null,
    };
    this.focusHost.IsVisible = next is not null;
    if (next is { } area)
    {
      area.Host.Child = null;
      this.focusHost.Child = area.Content;
      this.focused = area;
    }
    this.FitArgand();
  }

  // Docked, the diagram is as tall as its column is wide, at most the
  // ceiling; detached, it takes its natural height.
  private void FitArgand()
  {
    // The content counts as docked only while its parent is the host.
    if (ReferenceEquals(this.argandContent.Parent, this.argandHost))
    {
      this.argand.Height = Math.Min(this.causePanel.Bounds.Width, ArgandCeiling);
    }
    else
    {
      // NaN lets the diagram take its natural height in the window.
      this.argand.Height = double.NaN;
    }
  }

  // The column is at least as tall as its scroll viewport and grows to the
  // rows' minimums (plus the side panels when they sit under the chart), so
  // that it scrolls when they do not fit.
  private void FitRightColumn()
  {
    RowDefinitions rows = this.rightColumn.RowDefinitions;
    bool shown = this.planesPanel.IsVisible;

    // The row proportions change only when the planes panel shows or hides;
    // a narrow column gives the planes a larger minimum height.
    if (this.planesShown is null || this.planesShown != shown)
    {
      this.planesShown = shown;
      rows[0].Height = new GridLength(shown ? 4 : 1, GridUnitType.Star);
      rows[2].Height = new GridLength(shown ? 3 : 1, GridUnitType.Star);
      rows[2].MinHeight = 300;
    }
    double width = this.rightScroll.Bounds.Width;
    // Under 760 pixels of width the planes row uses the narrow minimum; with the planes hidden it
    // keeps 300.
    rows[0].MinHeight = !shown
        ? 300
        : width < 760 ? PlanesNarrowMinHeight : PlanesMinHeight;

    // Below the width the side panels move to a row of their own under the
    // chart, which then spans the whole column.
    bool below = width < SidePanelsBelowWidth;
    if (this.sideBelow is null || this.sideBelow != below)
    {
      this.sideBelow = below;
      Grid.SetRow(this.sideScroll, below ? 3 : 2);
      Grid.SetColumn(this.sideScroll, below ? 0 : 2);
      Grid.SetColumnSpan(this.sideScroll, below ? 3 : 1);
      Grid.SetColumnSpan(this.patternSlot, below ? 3 : 1);
      this.sideScroll.Margin = below
          ? new Avalonia.Thickness(0, 16, 0, 0)
          : new Avalonia.Thickness();
    }
    // The natural height adds row 1's height value to the minimums of rows 0 and 2. It never goes
    // below the viewport, so the star rows always fill the viewport.
    double natural = Math.Max(
        this.rightScroll.Bounds.Height,
        rows[0].MinHeight + rows[1].Height.Value + rows[2].MinHeight);
    // Below the chart, the side panels and their top margin add to the column height. Beside the
    // chart they share row 2 and add nothing.
    if (below && this.sideScroll.IsVisible)
    {
      natural += this.sidePanels.Bounds.Height + this.sideScroll.Margin.Top;
    }
    // Changes of half a pixel or less are ignored, so small rounding in the layout cannot keep
    // resizing the column. A NaN height means nothing has been set yet, and it is always replaced.
    if (Math.Abs(this.rightColumn.Height - natural) > 0.5
        || double.IsNaN(this.rightColumn.Height))
    {
      this.rightColumn.Height = natural;
    }
  }

  // A plain left press on the pattern remembers its position.
  private void Chart_PointerPressed(
    object? sender,
    PointerPressedEventArgs e)
  {
    PointerPoint point = e.GetCurrentPoint(this.patternChart);
    // A press with any modifier key, or without the left button, is not remembered and can never
    // become a click.
    this.pressedAt = point.Properties.IsLeftButtonPressed
        && e.KeyModifiers == KeyModifiers.None
            ? point.Position
            : (Point?)null;
  }

  // A left release near the press spot is a click: it chooses the cause at
  // the clicked 2theta.
  private void Chart_PointerReleased(
    object? sender,
    PointerReleasedEventArgs e)
  {
    // The stored press is cleared on every path, so a stale press never pairs with a later
    // release.
    if (this.pressedAt is not Point from
        || this.DataContext is not DiffractionSimulatorViewModel viewModel
        || e.InitialPressMouseButton != MouseButton.Left)
    {
      this.pressedAt = null;
      return;
    }
    this.pressedAt = null;

    Point at = e.GetCurrentPoint(this.patternChart).Position;
    // A move of four pixels or more on either axis counts as a drag, not a click.
    if (Math.Abs(at.X - from.X) >= 4
        || Math.Abs(at.Y - from.Y) >= 4)
    {
      return;
    }

    CartesianChart chart = this.patternChart;
    var position = chart.ScalePixelsToData(new LiveChartsCore.Drawing.LvcPointD(at.X, at.Y));

    // The matching tolerance is the data width of six pixels.
    double halfPixel = Math.Abs(
        chart.ScalePixelsToData(new LiveChartsCore.Drawing.LvcPointD(at.X + 6, at.Y)).X
            - position.X);
    viewModel.ChooseCause(position.X, halfPixel);
  }
}
