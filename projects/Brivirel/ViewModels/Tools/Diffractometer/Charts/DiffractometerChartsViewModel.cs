using LiveChartsCore.Defaults;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using Pelrenia.Diffractometer;
using SkiaSharp;
using System.Reactive;
using System.Reactive.Linq;

namespace Brivirel.ViewModels.Tools.Diffractometer.Charts;

/// <summary>
/// Charts of the instrument response over the angular range. One card per curve group
/// (one per quantity).
/// </summary>
public sealed class DiffractometerChartsViewModel : ViewModelBase
{
    internal const string NormalizedFractionTitle = "Illuminated fraction F(2θ), normalized to ω = 90°";
    internal const string RawFractionTitle = "Illuminated fraction F(2θ), raw";

    /// <summary>
    /// The overflow guide's name for any sample but a circular one.
    /// </summary>
    internal const string OverflowGuide = "Overflow starts";

    /// <summary>
    /// The circular sample's overflow guide: where the incidence angle crosses zero,
    /// i.e. where the incident beam meets the edges of the circle.
    /// </summary>
    internal const string CircularOverflowGuide = "Overflow starts (at the beam edges)";

    /// <summary>
    /// Exposed so tests can pin it, like the legend names of the other charts.
    /// </summary>
    internal const string OptimumGuide = "Optimum";

    /// <summary>
    /// The name of the curve the sensor yield is drawn under, exposed so tests can pin it.
    /// </summary>
    internal const string SensorEfficiencyCurve = "Relative sensor efficiency";

    private readonly LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint> sampleLength;
    private readonly LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint> overflow;
    private readonly LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint> optimum;

    /// <summary>
    /// The last scan, kept so the normalization switch can render without recomputing.
    /// </summary>
    private ScanSnapshot? scan;

    /// <summary>
    /// The 2θ at which the drawn point overflows, or <see langword="null"/> at a point that
    /// doesn't.
    /// </summary>
    private double? overflowTwoThetaDeg;

    // What each guide was last drawn from. A guide is redrawn only when its source or its
    // range moved (see RefreshGuides), because LiveCharts redraws the chart on each update.
    private (double X, double From, double To)? overflowDrawn;
    private (double X, double From, double To)? sampleLengthDrawn;
    private (double X, double Optimum)? optimumDrawn;

    /// <summary>
    /// The charts of the Instrument function page, in card order.
    /// </summary>
    public IReadOnlyList<ToolChartViewModel> All { get; }

    /// <summary>
    /// The charts of the Absorption analysis page, in card order: the transmission-stage charts
    /// and the detector's view of the diffraction ring.
    /// </summary>
    public IReadOnlyList<ToolChartViewModel> TransmissionAndArea { get; }

    public DiffractometerChartsViewModel()
    {
        IlluminatedLength = new ToolChartViewModel(
            "Illuminated length L(2θ)",
            "mm");

        // The wider, translucent curve is added first, so the illuminated length is drawn over it
        // and stays visible where the two match.
        IlluminatedLength.AddCurve("On the sample", Green.WithAlpha(153), s => s.IlluminatedOnSampleMm, thickness: 5);
        IlluminatedLength.AddCurve("Illuminated length", Blue, s => s.IlluminatedLengthMm);

        // The guides of this chart are filled in when a scan is drawn.
        sampleLength = IlluminatedLength.AddGuide("Sample length", Slate);
        overflow = IlluminatedLength.AddGuide(OverflowGuide, Red);
        // Hidden from the legend until a point that overflows places the line.
        overflow.IsVisibleAtLegend = false;

        IlluminatedFraction = new ToolChartViewModel(
            NormalizedFractionTitle,
            "fraction");

        // These selectors read ShowRawFractions at draw time, which is why RefreshFractions only
        // has to call Show again on the kept scan without recomputing it.
        IlluminatedFraction.AddCurve("Linear", Blue, s => ShowRawFractions ? s.FractionLinearRaw : s.FractionLinear);
        IlluminatedFraction.AddCurve("Exact", Green, s => ShowRawFractions ? s.FractionExactRaw : s.FractionExact);
        IlluminatedFraction.AddCurve("Trapezoidal", Orange, s => ShowRawFractions ? s.FractionTrapezoidalRaw : s.FractionTrapezoidal);
        IlluminatedFraction.AddCurve("Gaussian", Purple, s => ShowRawFractions ? s.FractionGaussianRaw : s.FractionGaussian);

        AutomaticSlit = new ToolChartViewModel(
            "Automatic slit aperture α(2θ)",
            "deg");

        AutomaticSlit.AddCurve("Aperture", Blue, s => s.EffectiveApertureDeg);

        Penetration = new ToolChartViewModel(
            "Penetration depth",
            "mm");

        Penetration.AddCurve("Depth at 1/e", Blue, s => s.DepthOneOverEMm);
        Penetration.AddCurve("Depth for the signal fraction", Green, s => s.DepthForFractionMm);

        PeakShifts = new ToolChartViewModel(
            "Peak shifts",
            "deg");

        PeakShifts.AddCurve("Sample displacement", Blue, s => s.ShiftDisplacementDeg);
        PeakShifts.AddCurve("Transparency", Green, s => s.ShiftTransparencyDeg);
        PeakShifts.AddCurve("Flat specimen", Orange, s => s.ShiftFlatSpecimenDeg);
        PeakShifts.AddCurve("Total", Purple, s => s.ShiftTotalDeg);

        EstimatedWidth = new ToolChartViewModel(
            "Estimated width, FWHM (rough estimate, quadrature of variances)",
            "deg");

        EstimatedWidth.AddCurve("FWHM", Blue, s => s.EstimatedFwhmDeg);

        Polarization = new ToolChartViewModel(
            "Polarization factor",
            "factor");

        Polarization.AddCurve("Polarization factor", Blue, s => s.PolarizationFactor);

        All =
        [
            IlluminatedLength,
            IlluminatedFraction,
            AutomaticSlit,
            Penetration,
            PeakShifts,
            EstimatedWidth,
            Polarization,
        ];

        Absorption = new ToolChartViewModel(
            "Absorption A(2θ)",
            "factor");

        Absorption.AddCurve("Absorption factor", Blue, s => Aligned(s, s.AbsorptionFactor));
        Absorption.AddCurve("Signal relative to the optimum", Green, s => Aligned(s, s.RelativeToOptimum));
        optimum = Absorption.AddGuide(OptimumGuide, Red);
        // Shown in the legend only while the line is drawn, set in RefreshGuides.
        optimum.IsVisibleAtLegend = false;

        ChiCoverage = new ToolChartViewModel(
            "Debye ring on active pixels, χ coverage",
            "fraction");

        ChiCoverage.AddCurve("χ coverage", Blue, s => Aligned(s, s.ChiCoverage));

        GammaRange = new ToolChartViewModel(
            "Continuous arc of the ring around the diffraction plane, γ",
            "deg");

        GammaRange.AddCurve("γ min", Blue, s => Aligned(s, s.GammaMinDeg));
        GammaRange.AddCurve("γ max", Green, s => Aligned(s, s.GammaMaxDeg));

        PixelWidth = new ToolChartViewModel(
            "Pixel width in 2θ",
            "deg");

        PixelWidth.AddCurve("Pixel width", Blue, s => Aligned(s, s.PixelWidthDeg));

        PixelResponse = new ToolChartViewModel(
            "Pixel response, relative to normal incidence",
            "factor");

        PixelResponse.AddCurve("Solid angle", Blue, s => Aligned(s, s.SolidAngleFactor));
        PixelResponse.AddCurve(SensorEfficiencyCurve, Green, s => Aligned(s, s.SensorObliquityFactor));

        TransmissionAndArea = [Absorption, ChiCoverage, GammaRange, PixelWidth, PixelResponse];

        // Cards is the instrument page followed by the absorption page. ShowPoint and HasCharts go
        // over it, so a card left out of it would never get the 2θ line.
        Cards = [.. All, .. TransmissionAndArea];

        this.WhenAnyValue(x => x.ShowRawFractions)
            .Skip(1)
            .Subscribe(_ => RefreshFractions());
    }

    public ToolChartViewModel IlluminatedLength { get; }

    public ToolChartViewModel IlluminatedFraction { get; }

    public ToolChartViewModel AutomaticSlit { get; }

    public ToolChartViewModel Penetration { get; }

    public ToolChartViewModel PeakShifts { get; }

    public ToolChartViewModel EstimatedWidth { get; }

    public ToolChartViewModel Polarization { get; }

    public ToolChartViewModel Absorption { get; }

    public ToolChartViewModel ChiCoverage { get; }

    public ToolChartViewModel GammaRange { get; }

    public ToolChartViewModel PixelWidth { get; }

    public ToolChartViewModel PixelResponse { get; }

    /// <summary>
    /// Every chart of the full plot, in the order they are drawn.
    /// </summary>
    public IReadOnlyList<ToolChartViewModel> Cards { get; }

    public bool ShowRawFractions
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public bool HasCharts
    {
        get;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    /// Replaces the curves and guides of every chart.
    /// </summary>
    /// <param name="snapshot">The slider values and the scan they produced.</param>
    internal void ShowScan(ScanSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Kept before anything is drawn, because RefreshGuides and RefreshFractions read it.
        scan = snapshot;

        var result = snapshot.Scan;
        var setup = snapshot.Setup;

        IlluminatedLength.Show(result, true, SampleLengthMm(setup));
        // A circular flat sample overflows where the incidence angle crosses zero, so its guide
        // takes the other name.
        overflow.Name = setup.Sample is FlatSample { Shape: FlatSampleShape.Circular } ? CircularOverflowGuide : OverflowGuide;

        IlluminatedFraction.Show(result);
        AutomaticSlit.Show(result, setup.IncidentOptics.DivergenceSlit is AutomaticDivergenceSlit);
        Penetration.Show(result);
        PeakShifts.Show(result, setup.Goniometer.Mode == GoniometerMode.BraggBrentanoSymmetric);
        EstimatedWidth.Show(result);
        Polarization.Show(result);

        var transmission = setup.Sample is TransmissionPlateSample or CapillarySample;
        var areaDetector = setup.Detector is FlatAreaDetector or CurvedAreaDetector;

        // The value 1 is handed in only when there is an optimum to be relative to, so the line at
        // 1 is drawn only for a scan that has one.
        Absorption.Show(result, transmission, HasValues(result, result.RelativeToOptimum) ? 1 : null);
        ChiCoverage.Show(result, areaDetector);
        GammaRange.Show(result, areaDetector);
        PixelWidth.Show(result, areaDetector);
        PixelResponse.Show(result, areaDetector);

        // Guides go last: they read the spans and value ranges that the Show calls above have just
        // set.
        RefreshGuides();

        // False when the setup hides every card, for example when there is no transmission sample,
        // no area detector and the other cards are hidden too.
        HasCharts = Cards.Any(chart => chart.IsVisible);
    }

    /// <summary>
    /// Moves the vertical line of the drawn position. It also places the overflow guide of the
    /// length chart, which only exists when the point overflows, and names the optimum guide.
    /// </summary>
    /// <param name="snapshot">The drawn point, and where it overflows.</param>
    internal void ShowPoint(PointSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Only a finite crossing from a point that doesn't always overflow gives a guide; a point
        // that always overflows, or whose opposite-side 2θ is missing or infinite, clears it, so
        // RefreshGuides then empties the overflow series.
        overflowTwoThetaDeg = snapshot.Point.Overflow is { AlwaysOverflows: false } overflows
            && overflows.OppositeSideTwoThetaDeg is { } twoThetaDeg
            && double.IsFinite(twoThetaDeg)
            ? twoThetaDeg
            : null;

        foreach (var chart in Cards)
        {
            chart.ShowTwoTheta(snapshot.Point.TwoThetaDeg);
        }

        // The optimum guide quotes the optimum of the drawn point.
        var name = OptimumName(snapshot.Point.Transmission);

        // The name is only set when it changes, since each update of a series redraws the chart.
        if (optimum.Name != name)
        {
            optimum.Name = name;
        }

        RefreshGuides();
    }

    /// <summary>
    /// How the optimum relative to which the curve is drawn is quoted, in the terms of the
    /// sample it belongs to.
    /// </summary>
    /// <param name="transmission">The stage the drawn point gave, or <see langword="null"/> at a
    /// geometry that has none.</param>
    internal static string OptimumName(TransmissionResult? transmission)
    {
        double muT;
        double muR;

        // The plate is tried before the capillary. A non-finite optimum falls through to the next
        // case and in the end to the plain name.
        if (transmission is { Plate: { } plate } && double.IsFinite(muT = plate.OptimalMuT))
        {
            return "Optimum, μ·t = " + Short(muT) + " at the drawn 2θ";
        }

        if (transmission is { Capillary: { } capillary } && double.IsFinite(muR = capillary.OptimalMuR))
        {
            return "Optimum, μ·R = " + Short(muR) + " at the drawn 2θ";
        }

        return OptimumGuide;
    }

    /// <summary>
    /// Three significant digits in the invariant culture, so 0.9876 reads "0.988" whatever the
    /// user's locale.
    /// </summary>
    private static string Short(double value) => value.ToString("G3", System.Globalization.CultureInfo.InvariantCulture);

    private void RefreshFractions()
    {
        IlluminatedFraction.Title = ShowRawFractions ? RawFractionTitle : NormalizedFractionTitle;

        if (scan is not null)
        {
            IlluminatedFraction.Show(scan.Scan);
        }
    }

    private void RefreshGuides()
    {
        // Each guide is a full redraw of LiveCharts, so it is redone only when its source or its
        // range moved, never for a chart's own re-rendering.
        var sampleSpan = scan is null || IlluminatedLength.Span is not { } span || SampleLengthMm(scan.Setup) is not { } length
            ? null
            : ((double X, double From, double To)?)(span.From, span.To, length);

        if (sampleSpan != sampleLengthDrawn)
        {
            sampleLengthDrawn = sampleSpan;
            sampleLength.Values = sampleSpan is { } value ? ScanChartSeriesBuilder.Horizontal(value.X, value.From, value.To) : [];
        }

        ObservablePoint[] overflowPoints = overflowTwoThetaDeg is { } at ? IlluminatedLength.VerticalAt(at) : [];

        (double X, double From, double To)? overflowSpan = overflowPoints.Length == 2 && IlluminatedLength.ValueRange is (var minY, var maxY)
            ? (overflowPoints[0].X!.Value, minY, maxY)
            : null;

        // Tuple equality compares every field, so the guide is rebuilt when the crossing moves or
        // when the length chart's value range grows or shrinks, and never for the same values
        // twice.
        if (overflowSpan != overflowDrawn)
        {
            overflowDrawn = overflowSpan;
            overflow.Values = overflowPoints;
            overflow.IsVisibleAtLegend = overflowSpan is not null;
        }

        // The optimum line is drawn at 1 only while the absorption card shows and the
        // relative-to-optimum curve has a finite value. Otherwise it is cleared once, and later
        // calls with nothing drawn do no work.
        if (scan is not null && Absorption.IsVisible && Absorption.Span is { } absorption
            && HasValues(scan.Scan, scan.Scan.RelativeToOptimum))
        {
            if (absorption != optimumDrawn)
            {
                optimumDrawn = absorption;
                optimum.Values = ScanChartSeriesBuilder.Horizontal(absorption.From, absorption.To, 1);
                optimum.IsVisibleAtLegend = true;
            }
        }
        else if (optimumDrawn is not null)
        {
            optimumDrawn = null;
            optimum.Values = [];
            optimum.IsVisibleAtLegend = false;
        }
    }

    /// <summary>
    /// Gives a curve as many points as the 2θ axis it is drawn against: a curve that wasn't
    /// worked out for every point is drawn as a gap.
    /// </summary>
    /// <param name="scan">The scan the curve comes from.</param>
    /// <param name="values">What there is for each of its points.</param>
    private static double[] Aligned(DiffractometerScanResult scan, double[] values)
    {
        // A curve with one value per 2θ point is returned as it is, the same array. Any other
        // length, an empty curve included, gives an array of NaN the length of the axis, which
        // draws as a gap.
        if (values.Length == scan.TwoThetaDeg.Length)
        {
            return values;
        }

        var padded = new double[scan.TwoThetaDeg.Length];
        Array.Fill(padded, double.NaN);

        return padded;
    }

    /// <summary>
    /// Whether a curve was worked out at all, rather than left out because its geometry has no
    /// such quantity or because the stage that gives it could find no optimum.
    /// </summary>
    /// <param name="scan">The scan the curve comes from.</param>
    /// <param name="values">The curve, possibly never appended.</param>
    private static bool HasValues(DiffractometerScanResult scan, double[] values)
        => values.Length == scan.TwoThetaDeg.Length && Array.Exists(values, double.IsFinite);

    /// <summary>
    /// The equatorial width of the plate, or <see langword="null"/> at a sample with no fixed one.
    /// </summary>
    /// <param name="setup">The mounted configuration.</param>
    private static double? SampleLengthMm(DiffractometerSetup setup)
    {
        // Only flat samples have a fixed width. A non-finite width gives null, so no sample-length
        // guide is drawn.
        return setup.Sample is FlatSample sample && double.IsFinite(sample.EquatorialExtentMm)
            ? sample.EquatorialExtentMm
            : null;
    }

    private static readonly SKColor Blue = new(25, 118, 210);
    private static readonly SKColor Green = new(46, 125, 50);
    private static readonly SKColor Orange = new(255, 111, 0);
    private static readonly SKColor Purple = new(142, 36, 170);
    private static readonly SKColor Red = new(229, 57, 53);
    private static readonly SKColor Slate = new(120, 144, 156);
}
