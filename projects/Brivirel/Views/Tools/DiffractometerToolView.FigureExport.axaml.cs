/*
 * Connects the diffractometer view model to this view's figure export, option-group requests, view
 * reset and focus moves. Subscribe first undoes any earlier hookup, then subscribes to group
 * requests and installs figureRenderer on the figure model, but only while the view is attached
 * and its data context is a DiffractometerToolViewModel. RenderFigure draws a new schematic of the
 * requested view offscreen in palette colors, sized like the displayed one, and returns the
 * encoded bitmap bytes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia;
using System;
using System.IO;
using Brivirel.CustomControls;
using Brivirel.ViewModels.Tools.Diffractometer;
using Brivirel.ViewModels.Tools.Diffractometer.Figure;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using System.Threading.Tasks;

namespace Brivirel.Views.Tools;

/// <summary>Instrument options plus the live 2θ view.</summary>
public partial class DiffractometerToolView : UserControl
{
	void Subscribe()
	{
		groupRequests?.Dispose();
		groupRequests = null;
		// The renderer is cleared only if it is still this view's own, so a renderer set by
		// anything else is left in place.
		if (figure != null && figure.PngRenderer == figureRenderer)
			figure.PngRenderer = null;
		figure = null;
		if (isAttached && DataContext is DiffractometerToolViewModel vm)
		{
			groupRequests = vm.GroupRequested.Subscribe(BringGroupIntoView);
			figure = vm.Figure;
			figure.PngRenderer = figureRenderer;
		}
	}

	/// <summary>
	/// Used when neither the requested schematic nor the equatorial one has a laid-out size.
	/// </summary>
	static readonly Size FallbackFigureSize = new(800, 600);

	internal byte[] RenderFigure(DiffractometerFigureViewModel source, FigureExportRequest request)
	{
		ArgumentNullException.ThrowIfNull(source);
		ArgumentNullException.ThrowIfNull(request);
		// With no scene for the request, no image is produced and the caller gets null.
		DiffractometerScene? scene = source.SceneFor(request);
		if (scene is null)
			return null;

		// The displayed control only supplies the size; a separate instance is drawn, so the
		// on-screen control's properties are not touched.
		SchematicControlBase visibleControl = request.View switch
		{
			FigureView.Axial => axialSchematic,
			FigureView.DetectorFront => detectorFrontSchematic,
			_ => equatorialSchematic
		};
		SchematicControlBase control = request.View switch
		{
			FigureView.Axial => new AxialSchematic(),
			FigureView.DetectorFront => new DetectorFrontSchematic(),
			_ => new EquatorialSchematic()
		};
		Size size = visibleControl.Bounds.Size;
		// For example, an axial schematic that was never laid out has zero bounds, so the
		// equatorial size is used, or 800×600 if that is zero too.
		if (size.Width <= 0 || size.Height <= 0)
		{
			Size fallback = equatorialSchematic.Bounds.Size;
			size = fallback.Width > 0 && fallback.Height > 0
				? fallback
				: FallbackFigureSize;
		}
		SvgPalette palette = SvgPalette.Of(request.Dark);
		control.Scene = scene;
		control.OutlineBrush = Brush(palette.Outline);
		control.IncidentBrush = Brush(palette.Incident);
		control.IncidentFillBrush = Brush(palette.Incident, palette.BeamFillOpacity);
		control.DiffractedBrush = Brush(palette.Diffracted);
		control.DiffractedFillBrush = Brush(palette.Diffracted, palette.BeamFillOpacity);
		control.SampleBrush = Brush(palette.Sample);
		control.SampleFillBrush = Brush(palette.Sample, palette.SampleFillOpacity);
		control.GuideBrush = Brush(palette.Guide);
		control.OverflowBrush = Brush(palette.Overflow);
		Border surface = new()
		{
			Background = Brush(palette.Background),
			Child = control
		};
		// The surface is rendered offscreen, never shown: measure and arrange it at the
		// schematic's own size.
		surface.Measure(size);
		surface.Arrange(new Rect(size));
		double scale = request.Scale;
		// Pixels are the size times scale, at least 1, at 96×scale DPI; 800×600 at scale 2 gives
		// 1600×1200 pixels at 192 DPI.
		RenderTargetBitmap bitmap = new(new PixelSize(
			Math.Max(1, (int)Math.Round(size.Width * scale)),
			Math.Max(1, (int)Math.Round(size.Height * scale))), new Vector(96 * scale, 96 * scale));
		try
		{
			bitmap.Render(surface);
			using MemoryStream stream = new();
			bitmap.Save(stream);
			return stream.ToArray();
		}
		finally { bitmap.Dispose(); }
	}

	Task<byte[]> RenderFigureOnUIThread(FigureExportRequest request)
	{
		// Returns a completed task; rendering runs synchronously on the calling thread.
		DiffractometerFigureViewModel source = figure;
		if (source is null)
			return Task.FromResult<byte[]>(null);
		return Task.FromResult(RenderFigure(source, request));
	}

	static SolidColorBrush Brush(string hex, double opacity = 1.0)
	{
		Color color = Color.Parse(hex);
		// Alpha in the hex string is dropped; opacity 0.5 gives alpha 128, because Math.Round
		// takes 127.5 to the even value.
		return new SolidColorBrush(Color.FromArgb((byte)Math.Round(255 * opacity), color.R, color.G, color.B));
	}

	void OnResetViewClick(object sender, RoutedEventArgs e)
	{
		// All three schematics are reset, not only the visible one.
		equatorialSchematic.ResetView();
		axialSchematic.ResetView();
		detectorFrontSchematic.ResetView();
	}

	/// <summary>
	/// Moves the focused area (schematic or charts) into the focus host, and a panel focused
	/// before back to the host it came from; a detached area stays in its window.
	/// </summary>
	void ApplyFocus()
	{
		if (focused is { } previous)
		{
			// The focus host releases the content first, since a control can have only one parent.
			focusHost.Child = null;
			previous.Item1.Child = previous.Item2;
			focused = null;
		}
		(Decorator, Control)? next = viewsOwner?.FocusedArea switch
		{
			DiffractometerArea.Schematic when !schematicWindow.IsDetached => (schematicHost, schematicContent),
			DiffractometerArea.Charts when !chartsWindow.IsDetached => (chartsHost, chartsContent),
			_ => null
		};
		focusHost.IsVisible = next is not null;
		if (next is { } area)
		{
			// The content is removed from its own host before the focus host takes it, for the
			// same reason.
			area.Item1.Child = null;
			focusHost.Child = area.Item2;
			focused = area;
		}
	}

	/// <summary>
	/// Opens the expander of a requested option group and scrolls it into view.
	/// </summary>
	void BringGroupIntoView(OptionGroup group)
	{
		if (ExpanderOf(group) is not { } expander)
			return;
		expander.IsExpanded = true;
		expander.BringIntoView();
	}

	void TakeOverDetachedWindows()
	{
		schematicWindow.TakeOverWindow();
		chartsWindow.TakeOverWindow();
	}
}
