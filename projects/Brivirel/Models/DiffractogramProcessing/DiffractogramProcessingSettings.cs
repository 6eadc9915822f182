/*
 * Holds the diffractogram processing options, grouped under per-tab comments, each with a
 * first-run default. Several groups mirror the request types: the Wavelet fields match
 * DenoiseRequest's defaults, and the Background fields feed the same quantities as
 * BackgroundRequest. Some counts stored here as double are int in BackgroundRequest, so building a
 * request from them needs an explicit conversion. The chart toggles, the panel width and the
 * Expanded flags hold view layout rather than processing inputs.
 */
using Pelrenia.SearchMatch.Contracts;

namespace Brivirel.Models.DiffractogramProcessing;

public sealed class DiffractogramProcessingSettings
{
    // ── Experiment tab ────────────────────────────────────────────────────────
    public string AnodeLabel                    { get; set; }
    /// <summary>
    /// Rounded to six decimals, this default equals BackgroundRequest.Wavelength's default of
    /// 1.540593.
    /// </summary>
    public double Lambda1                       { get; set; } = 1.5405929;
    public double Lambda2                       { get; set; } = 1.54441;
    public bool   IsMonochromatic               { get; set; }
    public string MonochromatorLabel            { get; set; }
    public bool   VariableIncidentSlit          { get; set; }
    public bool   SynchrotronRadiation          { get; set; }
    public double Tau                           { get; set; } = 0.5;
    public double CapillaryRadius               { get; set; } = 0.5;
    public double FilmThickness                 { get; set; } = 0.01;
    public double IncidentAngle                 { get; set; } = 1.0;
    public string SampleLabel                   { get; set; }
    public string GeometryLabel                 { get; set; }

    // ── Denoise tab ───────────────────────────────────────────────────────────
    public DenoiseMethod DenoiseMethod { get; set; }

    public WaveletDenoiseFamily WaveletFamily { get; set; } = WaveletDenoiseFamily.Daubechies;
    public int WaveletOrder { get; set; } = 5;
    public int WaveletLevels { get; set; } = 3;
    public WaveletThresholdMode WaveletThresholdMode { get; set; }
    public bool WaveletPerLevelNoise { get; set; }
    public bool PenalizedAutoLambda { get; set; } = true;
    public double PenalizedLambda { get; set; } = 100.0;
    /// <summary>
    /// A Savitzky–Golay fit needs the window longer than the polynomial order. Here 9 &gt; 2, so
    /// the defaults satisfy that.
    /// </summary>
    public int SavitzkyGolayWindow { get; set; } = 9;
    public int SavitzkyGolayPolynomialOrder { get; set; } = 2;
    public int Gr2rMonteCarloSamples { get; set; } = 5;

    // ── KStrip tab ────────────────────────────────────────────────────────────
    public KStripMethod KStripMethod        { get; set; } = Models.DiffractogramProcessing.KStripMethod.Pclm;
    public bool         KStripAutoPenalty   { get; set; } = true;
    /// <summary>
    /// Holds the default 1000.0 penalty, while KStripAutoPenalty defaults to true.
    /// </summary>
    public double       KStripPenalty       { get; set; } = 1000.0;

    // ── Background tab ────────────────────────────────────────────────────────
    public BackgroundMethod BackgroundMethod                { get; set; }
    public bool             BackgroundUseLorch              { get; set; }
    /// <summary>
    /// The default 5.0 pairs with BackgroundRequest.ArplsLambda's default 1.0e5, which is ten to
    /// this power.
    /// </summary>
    public double BackgroundArplsLambdaExponent             { get; set; } = 5.0;
    /// <summary>
    /// BackgroundRequest.SnipMaxHalfWindow is an int, and a plain (int) cast drops any fraction,
    /// e.g. 40.7 becomes 40.
    /// </summary>
    public double BackgroundSnipWindow                      { get; set; } = 40.0;
    /// <summary>
    /// BackgroundRequest.PolynomialDegree is an int, so the same conversion applies to this value,
    /// e.g. 5.0 becomes 5.
    /// </summary>
    public double BackgroundPolynomialDegree                { get; set; } = 5.0;
    /// <summary>
    /// Default matches BackgroundRequest.RCut. BackgroundRequest.RPoints has no counterpart among
    /// these settings.
    /// </summary>
    public double BackgroundRCut                            { get; set; } = 1.0;
    public string BackgroundChebyshevFunction               { get; set; }
    public CustomBackgroundFunction? BackgroundCustomFunction { get; set; }
    /// <summary>
    /// Custom point coordinates are kept as two separate nullable arrays. Nothing in this class
    /// ties their lengths together.
    /// </summary>
    public double[]? BackgroundCustomPointsX                { get; set; }
    public double[]? BackgroundCustomPointsY                { get; set; }
    public int BackgroundCustomAutoPointCount               { get; set; } = 15;
    public string BackgroundCustomFunctionText              { get; set; }
    public string? BackgroundCustomInscription              { get; set; }

    // ── Peak detection tab ────────────────────────────────────────────────────
    public PeakDetectionMethod PeakMethod                   { get; set; }
    public double ScaleRatio                                { get; set; } = 1.18;
    public double NoiseThresholdFactor                      { get; set; } = 1.0;
    public double RidgeGapFactor                            { get; set; } = 1.5;
    public double ConvolutePoints                           { get; set; } = 15.0;
    public double NoiseFactor                               { get; set; } = 4.0;
    public bool DetectOverlaps                              { get; set; } = true;
    /// <summary>
    /// Zeta1 has no initializer, so it starts at 0.0.
    /// </summary>
    public double Zeta1                                     { get; set; }

    // ── Profile fitting tab ───────────────────────────────────────────────────
    public ProfileFitMode ProfileFitMode                    { get; set; }
    /// <summary>
    /// Order and cycle count are whole-number quantities stored as double (5.0, 20.0). Convert them
    /// wherever an int is required.
    /// </summary>
    public double         ProfileBackgroundOrder            { get; set; } = 5.0;
    public double         ProfileCycles                     { get; set; } = 20.0;
    public bool           ProfileRefinePositions            { get; set; } = true;
    public string         ProfileCustomScript               { get; set; }
    /// <summary>
    /// These three enum settings have no initializer, so they start at their enum's zero value.
    /// </summary>
    public ProfileFitProfileModel ProfileModel              { get; set; }
    public ProfileFitProfileShape ProfileShapeModel         { get; set; }
    public ProfileFitAsymmetryModel ProfileAsymmetryModel   { get; set; }

    // ── Search-match tab ──────────────────────────────────────────────────────
    public bool SearchMatchSearchCod                        { get; set; } = true;
    public bool SearchMatchSearchMyCrystals                 { get; set; } = true;
    public SearchMatchFitMode SearchMatchFitMode            { get; set; } = SearchMatchFitMode.RietveldThresholdPeaks;
    public bool SearchMatchRefineProfile                    { get; set; } = true;
    public bool SearchMatchRefineLattice                    { get; set; } = true;
    public bool SearchMatchRefineUiso                       { get; set; } = true;
    public double SearchMatchStructureFactorThreshold       { get; set; } = 0.05;
    /// <summary>
    /// Kept separate from the peak tab's NoiseThresholdFactor (1.0), so search-match has its own,
    /// higher default of 1.5.
    /// </summary>
    public double SearchMatchNoiseThresholdFactor           { get; set; } = 1.5;

    // ── Chart toggles ─────────────────────────────────────────────────────────
    public bool ShowExperimental                            { get; set; } = true;
    public bool ShowDenoised                                { get; set; } = true;
    public bool ShowKAlpha1                                 { get; set; } = true;
    public bool ShowKAlpha2                                 { get; set; } = true;
    public bool ShowBackground                              { get; set; } = true;
    public bool ShowCorrected                               { get; set; } = true;
    public bool ShowPeaks                                   { get; set; } = true;
    public bool ShowProfileFit                              { get; set; } = true;
    public bool IsYZoomAuto                                 { get; set; } = true;
    /// <summary>
    /// With no initializer, RightPanelWidth starts at 0.0 and each Expanded flag at false.
    /// </summary>
    public double RightPanelWidth                           { get; set; }
    public bool DenoiseExpanded                             { get; set; }
    public bool BackgroundExpanded                          { get; set; }
    public bool KStripExpanded                              { get; set; }
    public bool PeakDetectionExpanded                       { get; set; }
    public bool ProfileFitExpanded                          { get; set; }
}
