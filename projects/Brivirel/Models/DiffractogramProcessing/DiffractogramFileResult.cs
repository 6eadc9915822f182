/*
 * Per-file record of each processing stage's output for one diffractogram. Each stage has a Has
 * flag next to nullable arrays, which stay null until that stage's data is set. Check the flag or
 * test for null before reading the arrays.
 */
namespace Brivirel.Models.DiffractogramProcessing;

public sealed class DiffractogramFileResult
{
    public string FilePath {get;set;}=string.Empty;
    public bool IsSelected {get;set;}
    public bool HasDenoised {get;set;}
    public double[]? DenoisedY {get;set;}
    public bool HasKStripped {get;set;}
    public double[]? KAlpha1Y {get;set;}
    public double[]? KAlpha2Y {get;set;}
    public bool HasBackground {get;set;}
    public double[]? BackgroundY {get;set;}
    public double[]? CorrectedY {get;set;}
    public bool HasPeaks {get;set;}
    public double[]? PeakX {get;set;}
    public double[]? PeakHeights {get;set;}
    public double[]? PeakFwhm {get;set;}
    public bool HasProfileFit {get;set;}
    public double[]? FitX {get;set;}
    public double[]? FitYc {get;set;}
    public double[]? FitBackgroundY {get;set;}
    public double[]? FitPeakX {get;set;}
    public double[]? FitPeakI {get;set;}
    /// <summary>
    /// NaN means no fit statistic has been stored. Test it with double.IsNaN, because NaN == NaN is
    /// false.
    /// </summary>
    public double FitRwp {get;set;}=double.NaN;
    public double FitChi2 {get;set;}=double.NaN;
    public string? FitScript {get;set;}
    public int RawPointCount {get;set;}
    public string? RawDataHash {get;set;}
}
