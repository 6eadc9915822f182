using System;
using System.Collections.Generic;
using System.Linq;
using Brivirel.Models.DiffractogramProcessing;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using Brivirel.Models.Files;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using ReactiveUI;
using ReactiveUI;
using SkiaSharp;
using LiveChartsCore.Kernel;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;


namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// The intensity trace the peak analysis runs on, with its display name.
/// </summary>
internal readonly record struct PeakInputCurve(double[] Y, string Label);

/// <summary>
/// The data a net peak height (height above the peak baseline) is measured on: the net trace
/// and the baseline it was taken against, if any.
/// </summary>
internal readonly record struct NetPeakInput(double[] Y, double[]? Baseline);

/// <summary>
/// Label and net input of the peak-analysis trace: the Kα₁ stripped trace whenever it has been
/// computed for the file (and the radiation is not monochromatic), otherwise the background-corrected
/// trace, the denoised trace, or the raw experimental data in that order. Nets measure from the
/// file's baseline when one exists; otherwise from the data minimum.
/// </summary>
internal static class PeakInputCurveResolver
{
    /// <summary>Resolves a single file.</summary>
    internal static PeakInputCurve Resolve(DiffractogramProcessingFileViewModel f, bool isMonochromatic)
    {
        // Monochromatic radiation skips the Kα1 stripped trace even when one is stored for the
        // file.
        if (!isMonochromatic && f.KAlpha1Y is { } kAlpha1)
        {
            return new PeakInputCurve(kAlpha1, "Kα1 stripped");
        }

        if (f.CorrectedY is { } corrected)
        {
            return new PeakInputCurve(corrected, "Background-corrected");
        }

        if (f.DenoisedY is { } denoised)
        {
            return new PeakInputCurve(denoised, "Denoised");
        }

        return new PeakInputCurve(f.Y, "Experimental");
    }

    /// <summary>Net input of a trace resolved from <paramref name="f"/>.</summary>
    internal static NetPeakInput ToNet(DiffractogramProcessingFileViewModel f, double[] curve)
    {
        // The file's computed baseline when present.
        var background = f.BackgroundY is { Length: > 0 } b ? b : null;

        // The background-corrected trace is already net, so it is returned as is with the baseline
        // only attached for drawing. Subtracting the background again would count it twice.
        if (ReferenceEquals(curve, f.CorrectedY))
        {
            return new NetPeakInput(curve, background);
        }

        if (background is { } bg)
        {
            var net = new double[curve.Length];
            for (var i = 0; i < curve.Length; i++)
            {
                // A background shorter than the curve subtracts nothing past its end, so those
                // samples keep their full height.
                net[i] = curve[i] - (i < bg.Length ? bg[i] : 0d);
            }

            return new NetPeakInput(net, bg);
        }

        // Without a baseline the floor is the minimum of the raw data, not of the resolved curve,
        // so a denoised trace that dips below the raw minimum can give negative nets here.
        var minimum = f.Y.Length > 0 ? f.Y.Min() : 0d;
        var netPlain = new double[curve.Length];
        for (var i = 0; i < curve.Length; i++)
        {
            netPlain[i] = curve[i] - minimum;
        }

        return new NetPeakInput(netPlain, null);
    }

    /// <summary>
    /// Name of the trace the selection runs on — uniform across the selection, "mixed" for a mixed
    /// selection, null for an empty one.
    /// </summary>
    internal static string? ResolveLabel(IReadOnlyList<DiffractogramProcessingFileViewModel> selected, bool isMonochromatic)
    {
        if (selected.Count == 0)
        {
            return null;
        }

        var first = Resolve(selected[0], isMonochromatic).Label;
        for (var i = 1; i < selected.Count; i++)
        {
            // Compares labels rather than arrays, so two files resolved to the same kind of trace
            // count as uniform.
            if (Resolve(selected[i], isMonochromatic).Label != first)
                return "mixed";
        }

        return first;
    }
}

/// <summary>
/// Geometry helpers for the peak line and for placing manual peaks on an increasing-X trace.
/// </summary>
internal static class PeakLineGeometry
{
    /// <summary>Line points: per peak a break, the baseline sampled at the peak position (or <paramref name="yFloor"/> without a baseline), and the peak height above it.</summary>
    internal static List<ObservablePoint> BuildPeakLinePoints(
        IReadOnlyList<(double Pos, double Height)> peaks, double[] x, double[]? background, double yFloor)
    {
        // Three points per peak: a break, the base and the top.
        var points = new List<ObservablePoint>(peaks.Count * 3);
        var hasBg = background is { Length: > 0 };
        foreach (var (pos, height) in peaks)
        {
            // The background is sampled by X, so it may differ in length from the data.
            var baseline = hasBg ? NearestSampleValue(x, background!, pos) : yFloor;
            // The (null, null) point breaks the series, so each peak is drawn as its own vertical
            // segment rather than joined to the previous one.
            points.Add(new ObservablePoint(null, null));
            points.Add(new ObservablePoint(pos, baseline));
            points.Add(new ObservablePoint(pos, baseline + height));
        }

        return points;
    }

    /// <summary>The baseline the peak-profile line is drawn against: the input trace's baseline when computed, the display baseline otherwise.</summary>
    internal static double[]? PeakDrawBaseline(DiffractogramProcessingFileViewModel f) =>
        f.PeakInputBackgroundY is { Length: > 0} ? f.PeakInputBackgroundY : f.BackgroundY;

    /// <summary>The net height of <paramref name="inputY"/> at the sample nearest to <paramref name="x"/>.</summary>
    internal static double ManualPeakNetHeight(DiffractogramProcessingFileViewModel f, double[] inputY, double x)
    {
        var value = NearestSampleValue(f.X, inputY, x);
        // Values of the corrected trace are already heights above the baseline; only negatives are
        // clamped to zero.
        if (ReferenceEquals(inputY, f.CorrectedY))
        {
            return Math.Max(0d, value);
        }

        // height above the drawn baseline; without one, above the data minimum.
        var baseline = PeakDrawBaseline(f);
        var floor = baseline is { Length: > 0 }
            ? NearestSampleValue(f.X, baseline, x)
            : (f.Y.Length > 0 ? f.Y.Min() : 0d);
        // Clamped so a click-placed peak never gets a negative height. Example: value 120 over
        // floor 150 gives 0.
        return Math.Max(0d, value - floor);
    }

    /// <summary>Height of a click-inserted peak: the click height above the drawn baseline or the data minimum.</summary>
    internal static double ClickPeakNetHeight(DiffractogramProcessingFileViewModel f, double x, double clickY)
    {
        var baseline = PeakDrawBaseline(f);
        var floor = baseline is { Length: > 0 }
            ? NearestSampleValue(f.X, baseline, x)
            : (f.Y.Length > 0 ? f.Y.Min() : 0d);
        return Math.Max(0d, clickY - floor);
    }

    /// <summary>
    /// Snaps a clicked position to the location of the strongest intensity sample within
    /// <paramref name="tolerance"/>, so placed peaks land on diffraction-peak tops. Returns
    /// <paramref name="pos"/> unchanged when nothing lies within tolerance.
    /// </summary>
    internal static double SnapToLocalMaximum(double[] x, double[] y, double pos, double tolerance)
    {
        var n = Math.Min(x.Length, y.Length);
        // The negated comparison also rejects a NaN tolerance, since every comparison with NaN is
        // false.
        if (n == 0 || !(tolerance > 0d) || double.IsNaN(pos))
        {
            return pos;
        }

        var lo = pos - tolerance;
        var hi = pos + tolerance;
        var best = -1;
        for (var i = 0; i < n; i++)
        {
            if (x[i] < lo)
            {
                continue;
            }

            // X increases, so the first sample past the window ends the scan.
            if (x[i] > hi)
            {
                break;
            }

            // Strict greater-than keeps the first of equal maxima, i.e. the one with the lowest X.
            if (best < 0 || y[i] > y[best])
            {
                best = i;
            }
        }

        return best >= 0 ? x[best] : pos;
    }

    /// <summary>Nearest sample of an increasing-X trace: the value at the sample whose X is closest to <paramref name="pos"/>.</summary>
    internal static double NearestSampleValue(double[] x, double[] y, double pos)
    {
        var n = Math.Min(x.Length, y.Length);
        if (n == 0)
        {
            return 0d;
        }

        if (pos <= x[0])
        {
            return y[0];
        }

        if (pos >= x[n - 1])
        {
            return y[n - 1];
        }

        // first sample with X >= pos; the closer of it and its predecessor wins.
        int lo = 0, hi = n - 1;
        // Lower-bound binary search: when it ends, lo is the first index with x[lo] >= pos. The
        // bounds checks above guarantee 0 < lo < n, so lo - 1 and lo are both valid.
        while (lo <= hi)
        {
            var mid = (lo + hi) / 2;
            if (x[mid] < pos)
            {
                lo = mid + 1;
            }
            else
            {
                hi = mid - 1;
            }
        }

        var at = lo;
        // Picks the predecessor when it is at least as close, so a tie goes to the lower X.
        // Example: samples at 10.0 and 10.2, pos 10.1: both are 0.1 away and the sample at 10.0
        // wins.
        if (at > 0 && Math.Abs(x[at - 1] - pos) <= Math.Abs(x[at] - pos))
        {
            at--;
        }

        return y[at];
    }
}

/// <summary>One row of the peak list: position, height, and FWHM of a peak on a selected diffractogram.</summary>
public sealed class PeakListItemViewModel
{
    /// <summary>
    /// PeakIndex is settable, so a row can be renumbered without building a new one.
    /// </summary>
    internal PeakListItemViewModel(
        DiffractogramProcessingFileViewModel file, int peakIndex, double position, double height, double fwhm)
    {
        File = file;
        PeakIndex = peakIndex;
        Position = position;
        Height = height;
        Fwhm = fwhm;
    }

    /// <summary>Peak position in X units.</summary>
    public double Position { get; }

    /// <summary>Peak height.</summary>
    public double Height { get; }

    /// <summary>
    /// FWHM in the same units as <see cref="Position"/>; NaN when unsolved.
    /// </summary>
    public double Fwhm { get; }

    /// <summary>FWHM formatted for the list ("-" when unsolved).</summary>
    public string FwhmText =>
        double.IsNaN(Fwhm) ? "-" : Fwhm.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Name of the diffractogram the peak belongs to.</summary>
    public string FileName => File.DisplayName;

    internal DiffractogramProcessingFileViewModel File { get; }

    internal int PeakIndex { get; set; }
}
