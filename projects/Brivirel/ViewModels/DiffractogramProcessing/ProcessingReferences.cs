/*
 * Maps each processing method choice (denoising, Kα2 stripping, background, peak detection and
 * profile fit) to the papers it follows, as a read-only list of PaperReference values, each
 * holding a citation text and a DOI. Papers cited by more than one method are held once in static
 * fields and reused. Papers cited by a single method are built inline in their switch arm, so
 * those lists and entries are created fresh on each call. Any method value without a matching arm
 * gets the shared empty array, so callers receive an empty list and never null.
 */
using System.Collections.Generic;

using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

internal static class ProcessingReferences
{
    /// <summary>
    /// Shared empty result for every method that has no papers; it is an array of length zero, so
    /// enumerating it or reading Count is always valid.
    /// </summary>
    private static readonly PaperReference[] None = [];

    /// <summary>
    /// Shared because two different steps cite it: PenalizedLikelihood denoising and Pclm Kα2
    /// stripping both return this one instance.
    /// </summary>
    private static readonly PaperReference DeRooi2014 = new(
        "de Rooi, van der Pers, Hendrikx, Delhez, Böttger & Eilers (2014), " +
        "Smoothing of X-ray diffraction data and Kα2 elimination using penalized likelihood and the composite link model, " +
        "J. Appl. Cryst. 47(3), 852–860",
        "10.1107/S1600576714005809");

    /// <summary>
    /// Both this paper and Gorry1990 appear in two lists, SavitzkyGolay denoising and Derivative
    /// peak detection, so they are declared once here rather than repeated inline.
    /// </summary>
    private static readonly PaperReference SavitzkyGolay1964 = new(
        "Savitzky & Golay (1964), Smoothing and Differentiation of Data by Simplified Least Squares Procedures, " +
        "Anal. Chem. 36(8), 1627–1639",
        "10.1021/ac60214a047");

    private static readonly PaperReference Gorry1990 = new(
        "Gorry (1990), General least-squares smoothing and differentiation by the convolution (Savitzky-Golay) method, " +
        "Anal. Chem. 62(6), 570–573",
        "10.1021/ac00205a007");

    /// <summary>
    /// The two GR2R methods share one list; any method not matched here, including values added to the enum
    /// later, falls through to no references.
    /// </summary>
    public static IReadOnlyList<PaperReference> ForDenoise(DenoiseMethod method) => method switch
    {
        DenoiseMethod.Gr2rTrained or DenoiseMethod.Gr2rSelfTrained =>
        [
            new PaperReference(
                "Pang, Zheng, Quan & Ji (2021), Recorrupted-to-Recorrupted: Unsupervised Deep Learning for Image Denoising, " +
                "CVPR 2021, 2043–2052",
                "10.1109/CVPR46437.2021.00208"),
            new PaperReference(
                "Monroy, Bacca & Tachella (2024), Generalized Recorrupted-to-Recorrupted: " +
                "Self-Supervised Learning Beyond Gaussian Noise, arXiv:2412.04648",
                "10.48550/arXiv.2412.04648"),
        ],
        DenoiseMethod.Wavelet =>
        [
            new PaperReference(
                "Donoho & Johnstone (1994), Ideal spatial adaptation by wavelet shrinkage, " +
                "Biometrika 81(3), 425–455",
                "10.1093/biomet/81.3.425"),
            new PaperReference(
                "Donoho (1995), De-noising by soft-thresholding, IEEE Trans. Inf. Theory 41(3), 613–627",
                "10.1109/18.382009"),
        ],
        DenoiseMethod.PenalizedLikelihood => [DeRooi2014],
        DenoiseMethod.SavitzkyGolay => [SavitzkyGolay1964, Gorry1990],
        _ => None,
    };

    /// <summary>
    /// Rachinger stripping gets its own paper, Pclm stripping reuses the de Rooi paper shared with
    /// penalized-likelihood denoising, and any other value returns the empty list.
    /// </summary>
    public static IReadOnlyList<PaperReference> ForKStrip(KStripMethod method) => method switch
    {
        KStripMethod.Rachinger => [
            new PaperReference(
                "Rachinger (1948), A Correction for the α1 α2 Doublet in the Measurement of Widths of X-ray Diffraction Lines, " +
                "J. Sci. Instrum. 25(7), 254–255",
                "10.1088/0950-7671/25/7/125"),
        ],
        KStripMethod.Pclm => [DeRooi2014],
        _ => None,
    };

    /// <summary>
    /// Each entry pairs the method's own paper with the smoother or algorithm it builds on, e.g.
    /// arPLS with the Whittaker smoother.
    /// </summary>
    public static IReadOnlyList<PaperReference> ForBackground(BackgroundMethod method) => method switch
    {
        BackgroundMethod.Arpls =>
        [
            new PaperReference(
                "Baek, Park, Ahn & Choo (2015), Baseline correction using asymmetrically reweighted penalized least squares smoothing, " +
                "Analyst 140(1), 250–257",
                "10.1039/C4AN01061B"),
            new PaperReference(
                "Eilers (2003), A Perfect Smoother, Anal. Chem. 75(14), 3631–3636",
                "10.1021/ac034173t"),
        ],
        BackgroundMethod.Snip =>
        [
            new PaperReference(
                "Ryan, Clayton, Griffin, Sie & Cousens (1988), SNIP, a statistics-sensitive background treatment for the quantitative " +
                "analysis of PIXE spectra in geoscience applications, Nucl. Instrum. Methods B 34(3), 396–402",
                "10.1016/0168-583X(88)90063-8"),
            new PaperReference(
                "Morháč, Kliman, Matoušek, Veselský & Turzo (1997), Background elimination methods for multidimensional coincidence " +
                "γ-ray spectra, Nucl. Instrum. Methods A 401(1), 113–132",
                "10.1016/S0168-9002(97)01023-1"),
        ],
        BackgroundMethod.Polynomial =>
        [
            new PaperReference(
                "Lieber & Mahadevan-Jansen (2003), Automated Method for Subtraction of Fluorescence from Biological Raman Spectra " +
                "(ModPoly), Appl. Spectrosc. 57(11), 1363–1367",
                "10.1366/000370203322554518"),
        ],
        BackgroundMethod.Pdf =>
        [
            new PaperReference(
                "Egami & Billinge (2012), Structure of Complex Materials, ch. 1 of Underneath the Bragg Peaks: " +
                "Structural Analysis of Complex Materials, 2nd ed., Pergamon, 1–25",
                "10.1016/B978-0-08-097133-9.00001-0"),
        ],
        _ => None,
    };

    /// <summary>
    /// Derivative detection lists the Huang paper first and then the two shared Savitzky-Golay
    /// papers, in the same order ForDenoise uses for them.
    /// </summary>
    public static IReadOnlyList<PaperReference> ForPeakDetection(PeakDetectionMethod method) => method switch
    {
        PeakDetectionMethod.Wavelet =>
        [
            new PaperReference(
                "Gregoire, Dale & van Dover (2011), A wavelet transform algorithm for peak detection and application to powder " +
                "x-ray diffraction data, Rev. Sci. Instrum. 82(1), 015105",
                "10.1063/1.3505103"),
            new PaperReference(
                "Du, Kibbe & Lin (2006), Improved peak detection in mass spectrum by incorporating continuous wavelet " +
                "transform-based pattern matching, Bioinformatics 22(17), 2059–2065",
                "10.1093/bioinformatics/btl355"),
        ],
        PeakDetectionMethod.Derivative =>
        [
            new PaperReference(
                "Huang (1988), Precision Peak Determination in X-ray Powder Diffraction, Aust. J. Phys. 41(2), 201–212",
                "10.1071/PH880201"),
            SavitzkyGolay1964,
            Gorry1990,
        ],
        _ => None,
    };

    /// <summary>
    /// Only PseudoVoigt has references; every other profile model, whatever its value, falls to the
    /// shared empty list through the conditional rather than a switch.
    /// </summary>
    public static IReadOnlyList<PaperReference> ForProfileFit(global::Pelrenia.SearchMatch.Contracts.ProfileFitProfileModel model) =>
        model == global::Pelrenia.SearchMatch.Contracts.ProfileFitProfileModel.PseudoVoigt
            ? [
                new PaperReference(
                    "Pawley (1981), Unit-cell refinement from powder diffraction scans, J. Appl. Cryst. 14(6), 357–361",
                    "10.1107/S0021889881009618"),
                new PaperReference(
                    "Thompson, Cox & Hastings (1987), Rietveld refinement of Debye–Scherrer synchrotron X-ray data from Al2O3, " +
                    "J. Appl. Cryst. 20(2), 79–83",
                    "10.1107/S0021889887087090"),
            ]
            : None;
}
