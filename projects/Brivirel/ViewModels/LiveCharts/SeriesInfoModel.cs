/*
 * Wraps one LiveCharts series as a reactive view model, mirroring IsVisible onto the series and
 * keeping its solid paint color in step with a four-byte ARGB Color array. Assigning Color,
 * directly or through SetColor, rebuilds the matching stroke or fill paint in
 * ConvertByteArrayToColor. ProcessColor reads the current paint back into Color while
 * isProcessByteColor is set, so that write is filtered out and does not rebuild the paint again.
 * Color comparisons go through the chart services passed in or resolved from the container.
 */
using TORRERENChartServices;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using SkiaSharp;
using System.Reactive.Linq;

using System.Reactive.Subjects;
using System;
using BaseLibrary.DependencyInjection;
namespace Brivirel.ViewModels.LiveCharts{
    public class SeriesInfoModel: ReactiveObject{
        private readonly IChartServices chartServices;

        private bool _isVisible;
        public bool IsVisible{
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        private byte[] _color;
        public byte[] Color{
            get => _color;
            set => this.RaiseAndSetIfChanged(ref _color, value);
        }
        
        
		/// <summary>
		/// Fixed at construction; every visibility and color change is applied to this instance.
		/// </summary>
		private readonly ISeries Series;
		/// <summary>
		/// True only while ConvertColorToByteArray assigns Color, so the Color subscription skips
		/// that change.
		/// </summary>
		private bool isProcessByteColor = false;


		public string Name => Series.Name ?? "Unnamed Series";
        
		public SeriesInfoModel(ISeries serie, IChartServices? chartServices = null){
			// Falls back to the container, and throws only if neither source yields a service.
			this.chartServices = chartServices ?? Locator.ConstantContainer.Resolve<IChartServices>() ?? throw new ArgumentNullException(nameof(chartServices));
			// Set before the subscriptions, so WhenAnyValue's initial emission pushes true onto
			// the series. Series must be assigned first, or that emission would dereference null.
			IsVisible = true;
			Series = serie;
			this.WhenAnyValue(x => x.IsVisible)
				.Subscribe(x => {
					Series.IsVisible = x;
				});
			this.WhenAnyValue(x => x.Color)
				.Where(_ => !isProcessByteColor)
				.Subscribe(ConvertByteArrayToColor);
		}

		/// <summary>
		/// Two wrappers count as the same series when they hold the same instance or share the same
		/// Values collection instance.
		/// </summary>
		public bool IsSameSeries(ISeries other){
			if (other == null)
				return false;

			// compara referência primeiro (mais rápido)
			if (ReferenceEquals(Series, other))
				return true;

			// compara pela coleção de valores (muito típico no LiveCharts)
			if (!ReferenceEquals(Series, null) && !ReferenceEquals(other, null)){
				// Considera iguais se a fonte de valores é a mesma instância
				if (ReferenceEquals(Series.Values, other.Values))
					return true;
			}

			return false;
		}

		public ISeries GetSeries() => Series;
		public void ProcessColor() => ConvertColorToByteArray();
		public void SetColor(SKColor color) {
			// Color's change check compares array references, so a fresh array would always notify
			// and rebuild the paint; the service comparison skips that when the color already
			// matches.
			if (chartServices.IsEqual(Color, color)) return;
            // Byte order is alpha, red, green, blue; opaque red gives [255, 255, 0, 0].
            Color = [color.Alpha, color.Red, color.Green, color.Blue];
        }

		private void ConvertColorToByteArray() {
			SolidColorPaint? paint = null;

			// Scatter and line series take Stroke before Fill, and range line series use only
			// Fill.
			if (Series is ScatterSeries<ObservablePoint> os1)
				paint = os1.Stroke as SolidColorPaint ?? os1.Fill as SolidColorPaint;
			else if (Series is RangeLineSeries<ObservablePoint> rls)
				paint = rls.Fill as SolidColorPaint;
			else if (Series is LineSeries<ObservablePoint> ls)
				paint = ( ls.Stroke != null ? ls.Stroke : ls.Fill ) as SolidColorPaint;
			else if (Series is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> os2)
				paint = os2.Stroke as SolidColorPaint ?? os2.Fill as SolidColorPaint;
			// Unsupported series types and non-solid paints leave Color as it was.
			if(paint is null)
                return;

            isProcessByteColor = true;
			Color = [paint.Color.Alpha, paint.Color.Red, paint.Color.Green, paint.Color.Blue];
            isProcessByteColor = false;
		}
		private void ConvertByteArrayToColor(byte[] color){
			// Rejects the initial null Color and any array that is not exactly four bytes.
			if (color is null || color.Length!=4) return;

			// Fill is recolored only when Stroke is null. SKColor takes red, green, blue, then
			// alpha, hence indices 1, 2, 3, 0.
			if(Series is ScatterSeries<ObservablePoint> os1) {
                if(os1.Stroke is not null) {
					if (os1.Stroke is SolidColorPaint sc1 )
						if (!chartServices.IsEqual(color, sc1.Color))
							os1.Stroke = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
								{ StrokeThickness = os1.Stroke.StrokeThickness};
					
				}
				else if(os1.Fill is not null) {
					if (os1.Fill is SolidColorPaint sc1)
						if (!chartServices.IsEqual(color, sc1.Color))
							os1.Fill = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
								{ StrokeThickness = os1.Fill.StrokeThickness };
				}
			}else if(Series is RangeLineSeries<ObservablePoint> rls) {
				// Range line paints are rebuilt without carrying over stroke thickness.
				if(rls.Fill is SolidColorPaint sc3)
                    if (!chartServices.IsEqual(color, sc3.Color))
                        rls.Fill = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]));
						
			}else if(Series is LineSeries<ObservablePoint> ls) {
				if (ls.Stroke is not null) {
					// Line paints also carry over their PathEffect, so a dashed line stays dashed
					// after recoloring.
					if (ls.Stroke is SolidColorPaint sc1)
						if (!chartServices.IsEqual(color, sc1.Color))
							ls.Stroke = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
								{ StrokeThickness = ls.Stroke.StrokeThickness, PathEffect = (ls.Stroke as SolidColorPaint)!.PathEffect };
				}else if(ls.Fill is not null) {
					if (ls.Fill is SolidColorPaint sc1)
						if (!chartServices.IsEqual(color, sc1.Color))
							ls.Fill = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
								{
									StrokeThickness = ls.Fill.StrokeThickness,
									PathEffect = (ls.Fill as SolidColorPaint)!.PathEffect
								};
				}
            }
			
			else if (Series is ScatterSeries<ObservableReflection, VariableSVGPathGeometry> os2) {
				// Same Stroke-before-Fill rule as the other scatter series, keeping only the
				// stroke thickness.
				if (os2.Stroke is not null) {
					if (os2.Stroke is SolidColorPaint sc1)
						if (!chartServices.IsEqual(color, sc1.Color))
							os2.Stroke = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
								{ StrokeThickness = os2.Stroke.StrokeThickness };
				}
				else if (os2.Fill is not null) {
					if (os2.Fill is SolidColorPaint sc1)
						if (!chartServices.IsEqual(color, sc1.Color))
							os2.Fill = new SolidColorPaint(new SKColor(color[1], color[2], color[3], color[0]))
								{ StrokeThickness = os2.Fill.StrokeThickness };
				}
			}
		}
	}
}
