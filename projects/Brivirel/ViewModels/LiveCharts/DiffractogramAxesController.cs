/*
 * Holds six LiveCharts axes, the draw-margin frames, the margin and a scroll-thumb section for a
 * diffractogram chart, set up for either a full or a compact layout. Configure must run first: it
 * stores the two callbacks and creates the frames, and in full mode it also subscribes to the main
 * X axis. ApplyTheme and SetCrosshair then restyle these same objects in place, using the theme
 * flags and bytes 1–3 of the accent arrays. When both limits of the main X axis change, they are
 * copied to axis [2][0] and passed to the limits callback. Dispose removes that subscription.
 */
using System;
using System.ComponentModel;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace Brivirel.ViewModels.LiveCharts;

public sealed class DiffractogramAxesController : IDisposable {
	/// <summary>
	/// Six groups of one axis each. Every member uses only element [0] of a group, and axis [2][0]
	/// mirrors the limits of [0][0].
	/// </summary>
	private readonly Axis[][] axes = [
		[new()],
		[new()],
		[new()],
		[new()],
		[new()],
		[new()],
	];

	/// <summary>
	/// These flags are set separately as MinLimit and MaxLimit change. The handler acts only after
	/// both are set, then clears them, so a zoom that sets both limits gives one callback.
	/// </summary>
	private bool minLimitChanged;
	private bool maxLimitChanged;

	/// <summary>
	/// Remains null until SetCrosshair receives a value. A later null argument reuses the stored
	/// choice.
	/// </summary>
	private bool? isShowCoordinates;

	private Func<bool>? canHandleLimits;
	private Action<double?, double?>? onLimitsChanged;
	/// <summary>
	/// Lets Dispose unsubscribe only after Configure has subscribed in full mode.
	/// </summary>
	private bool subscribed;

	public Axis[][] Axes => axes;
	public DrawMarginFrame? DrawMarginFrame { get; private set; }
	public DrawMarginFrame? DrawMarginFrameResidue { get; private set; }
	public Margin? DrawMargin { get; private set; }
	public RectangularSection[]? ScrollThumbs { get; private set; }

	/// <summary>
	/// It is safe to call this again. The frames and thumbs use ??= so existing instances are
	/// reused, and the handler is removed before it is re-added so it never runs twice. Compact
	/// mode does not subscribe.
	/// </summary>
	public void Configure(bool isFull, Func<bool> canHandleLimits, Action<double?, double?> onLimitsChanged) {
		ArgumentNullException.ThrowIfNull(canHandleLimits);
		ArgumentNullException.ThrowIfNull(onLimitsChanged);

		this.canHandleLimits = canHandleLimits;
		this.onLimitsChanged = onLimitsChanged;

		DrawMarginFrame ??= new DrawMarginFrame {
			Fill = null,
		};
		if (isFull) {
			DrawMarginFrameResidue ??= new DrawMarginFrame {
				Fill = null,
			};
		}

		if (isFull) {
			axes[0][0].Position = AxisPosition.Start;
			axes[0][0].Name = "2θ / °";
			axes[0][0].LabelsPaint = null;
			// G6 keeps up to six significant digits, so 12.3456789 is shown as "12.3457".
			axes[0][0].Labeler = static value => value.ToString("G6");

			axes[1][0].Position = AxisPosition.Start;
			axes[1][0].Name = "Intensity / count";
			axes[1][0].Labeler = static value => value.ToString("G6");

			axes[2][0].Position = AxisPosition.Start;
			axes[2][0].Name = null;
			// With no name and a text size of 0, this axis shows no text. Axes 4 and 5 are instead
			// set invisible.
			axes[2][0].TextSize = 0;

			axes[3][0].Position = AxisPosition.Start;
			axes[3][0].Name = "Residue";

			axes[4][0].IsVisible = false;
			axes[5][0].IsVisible = false;

			axes[0][0].PropertyChanged -= OnMainXAxisPropertyChanged;
			axes[0][0].PropertyChanged += OnMainXAxisPropertyChanged;
			subscribed = true;

			float margin = Margin.Auto;
			// The left margin is fixed at 100 and the right at 50. LiveCharts sizes the top and
			// bottom automatically.
			DrawMargin = new Margin(100, margin, 50, margin);

			ScrollThumbs ??= [
				new RectangularSection {
					// The fill is transparent, so only the stroke set in ApplyTheme is visible.
					Fill = new SolidColorPaint(SKColors.Transparent),
				}
			];
		} else {
			axes[0][0].Position = AxisPosition.Start;
			axes[0][0].Name = "2θ / °";
			axes[0][0].LabelsPaint = null;

			axes[1][0].Position = AxisPosition.Start;
			axes[1][0].Name = "";
			axes[1][0].LabelsPaint = null;
			axes[1][0].TextSize = 0;
		}
	}

	/// <summary>
	/// isDarkTheme sets the frame and axis colours, and appIsDarkTheme chooses which accent array
	/// colours the scroll thumb. Each call replaces the paints with new instances.
	/// </summary>
	public void ApplyTheme(bool isDarkTheme, bool appIsDarkTheme, bool isFull, byte[]? accentDark2, byte[]? accentLight2) {
		if (DrawMarginFrame is not null) {
			DrawMarginFrame.Stroke = new SolidColorPaint {
				Color = isDarkTheme ? SKColors.White : SKColors.Black,
			};
			DrawMarginFrame.Fill = null;
		}

		if (isFull && DrawMarginFrameResidue is not null) {
			DrawMarginFrameResidue.Stroke = new SolidColorPaint {
				Color = isDarkTheme ? SKColors.White : SKColors.Black,
			};
			DrawMarginFrameResidue.Fill = null;
		}

		for (int i = 0; i < axes.Length; i++) {
			for (int j = 0; j < axes[i].Length; j++) {
				if (axes[i][j] is not null) {
					axes[i][j].NamePaint = new SolidColorPaint {
						Color = isDarkTheme ? SKColors.White : SKColors.Black,
					};
					axes[i][j].LabelsPaint = new SolidColorPaint {
						Color = isDarkTheme ? SKColors.White : SKColors.Black,
					};
					axes[i][j].SeparatorsPaint = new SolidColorPaint {
						Color = isDarkTheme ? new SKColor(100, 100, 100, 255) : new SKColor(210, 210, 210, 255),
					};
				}
			}
		}

		// Bytes at indices 1, 2 and 3 are used as red, green and blue at full opacity. If
		// accentDark2 is non-null and the app theme is light, accentLight2 must also be non-null.
		if (accentDark2 is not null && ScrollThumbs is { Length: > 0 }) {
			ScrollThumbs[0].Stroke = new SolidColorPaint(
				appIsDarkTheme
					? new SKColor(accentDark2[1], accentDark2[2], accentDark2[3], 255)
					: new SKColor(accentLight2![1], accentLight2[2], accentLight2[3], 255))
			{
				StrokeThickness = 2,
			};
		}
	}

	/// <summary>
	/// Returns false with no change only when axis group 0 or 1 is missing, and otherwise returns
	/// true. When the crosshair is shown, the accent array for the current app theme must be
	/// non-null.
	/// </summary>
	public bool SetCrosshair(bool? isShow, bool appIsDarkTheme, byte[]? accentDark2, byte[]? accentLight2) {
		if (axes.Length == 0 || axes[0] is null || axes[0].Length == 0 || axes[1] is null || axes[1].Length == 0) {
			return false;
		}

		if (isShow.HasValue) {
			isShowCoordinates = isShow;
		}
		if (isShowCoordinates == true) {
			axes[0][0].CrosshairLabelsBackground = appIsDarkTheme
				? LiveChartsSkiaSharp.AsLvcColor(new SKColor(accentDark2![1], accentDark2[2], accentDark2[3], 255))
				: LiveChartsSkiaSharp.AsLvcColor(new SKColor(accentLight2![1], accentLight2[2], accentLight2[3], 255));
			axes[0][0].CrosshairLabelsPaint = appIsDarkTheme
				? new SolidColorPaint(SKColors.White, 1f)
				: new SolidColorPaint(SKColors.Black, 1f);
			axes[0][0].CrosshairPaint = appIsDarkTheme
				? new SolidColorPaint(new SKColor(accentDark2![1], accentDark2[2], accentDark2[3], 255))
				: new SolidColorPaint(new SKColor(accentLight2![1], accentLight2[2], accentLight2[3], 255));

			axes[1][0].CrosshairLabelsBackground = appIsDarkTheme
				? LiveChartsSkiaSharp.AsLvcColor(new SKColor(accentDark2![1], accentDark2[2], accentDark2[3], 255))
				: LiveChartsSkiaSharp.AsLvcColor(new SKColor(accentLight2![1], accentLight2[2], accentLight2[3], 255));
			axes[1][0].CrosshairLabelsPaint = appIsDarkTheme
				? new SolidColorPaint(SKColors.White, 1f)
				: new SolidColorPaint(SKColors.Black, 1f);
			axes[1][0].CrosshairPaint = appIsDarkTheme
				? new SolidColorPaint(new SKColor(accentDark2![1], accentDark2[2], accentDark2[3], 255))
				: new SolidColorPaint(new SKColor(accentLight2![1], accentLight2[2], accentLight2[3], 255));
		} else {
			// Clearing these paints removes the crosshair from both main axes.
			axes[0][0].CrosshairLabelsBackground = null;
			axes[0][0].CrosshairLabelsPaint = null;
			axes[0][0].CrosshairPaint = null;

			axes[1][0].CrosshairLabelsBackground = null;
			axes[1][0].CrosshairLabelsPaint = null;
			axes[1][0].CrosshairPaint = null;
		}

		return true;
	}

	/// <summary>
	/// Only groups 0–2 are reset. In full mode, clearing [0][0] raises the handler, which passes
	/// (null, null) to the callback if canHandleLimits allows it.
	/// </summary>
	public void ResetZoom() {
		if (axes.Length == 0) {
			return;
		}

		axes[0][0].MinLimit = null;
		axes[0][0].MaxLimit = null;
		axes[1][0].MinLimit = null;
		axes[1][0].MaxLimit = null;

		if (axes.Length > 2) {
			axes[2][0].MinLimit = null;
			axes[2][0].MaxLimit = null;
		}
	}

	private void OnMainXAxisPropertyChanged(object? sender, PropertyChangedEventArgs e) {
		if (e.PropertyName is not (nameof(Axis.MinLimit) or nameof(Axis.MaxLimit))) {
			return;
		}
		// When the guard is unset or returns false, the change is dropped before a flag is set, so
		// it never completes a pair.
		if (canHandleLimits?.Invoke() is not true) {
			return;
		}

		if (e.PropertyName == nameof(Axis.MinLimit)) {
			minLimitChanged = true;
		} else if (e.PropertyName == nameof(Axis.MaxLimit)) {
			maxLimitChanged = true;
		}

		if (!minLimitChanged || !maxLimitChanged) {
			return;
		}
		maxLimitChanged = minLimitChanged = false;

		// The sender is always the main X axis, because it is the only object subscribed.
		double? minLimit = ((Axis)sender!).MinLimit;
		double? maxLimit = ((Axis)sender!).MaxLimit;

		if (axes.Length > 2) {
			axes[2][0].MinLimit = minLimit;
			axes[2][0].MaxLimit = maxLimit;
		}

		onLimitsChanged?.Invoke(minLimit, maxLimit);
	}

	/// <summary>
	/// Does nothing unless Configure subscribed, so calling it twice or in compact mode does no
	/// harm.
	/// </summary>
	public void Dispose() {
		if (!subscribed) {
			return;
		}
		axes[0][0].PropertyChanged -= OnMainXAxisPropertyChanged;
		subscribed = false;
	}
}
