using System;
using System.Collections.Generic;
using BaseLibrary.Numbers;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Parameters for a whole-pattern profile fit.
///
/// The radiation defaults are the Cu Kα1/Kα2 wavelengths (1.5405929 / 1.54441 Å).
/// </summary>
public sealed class ProfileFitRequest
{
    /// <summary>
    /// Defaults are background order 5, 20 cycles, refined positions and 200 refinement steps.
    /// These four values are accessible only through their properties.
    /// </summary>
    private ProfileFitProfileModel profile;
    private int backgroundOrder = 5;
    private int cycles = 20;
    private bool refinePositions = true;
    /// <summary>
    /// No setter exists for this field, so MaxRefinementSteps stays 200 for every instance.
    /// </summary>
    private int maxRefinementSteps = 200;

    public ProfileFitRequest()
    {
    }

    /// <summary>The profile model.</summary>
    public ProfileFitProfileModel Profile { get { return profile; } set { profile = value; } }

    /// <summary>Polynomial background order.</summary>
    public int BackgroundOrder { get { return backgroundOrder; } set { backgroundOrder = value; } }

    /// <summary>The user's editable background-function script line (e.g. "<c>Chebyshev 10</c>").
    /// When it is a Chebyshev line it takes precedence over the default background.</summary>
    public string? BackgroundFunction { set; get; }

    /// <summary>Cu K-alpha1 wavelength in angstroms.</summary>
    public double Lambda1 { set; get; } = 1.5405929;

    /// <summary>Cu K-alpha2 wavelength in angstroms (ignored when <see cref="IsMonochromatic"/>).</summary>
    public double Lambda2 { set; get; } = 1.54441;

    /// <summary>Kα2/Kα1 intensity ratio; ignored when <see cref="IsMonochromatic"/>.</summary>
    public double Tau { set; get; } = 0.5;

    /// <summary>True when the pattern has no K-alpha2 component — the builder then emits a single
    /// K-alpha1 radiation line.</summary>
    public bool IsMonochromatic { set; get; }

    /// <summary>Whether the peak list is re-evaluated between fit runs.</summary>
    public bool ReevaluatePeakList { set; get; } = true;

    /// <summary>Refinement cycle count.</summary>
    public int Cycles { get { return cycles; } set { cycles = value; } }

    /// <summary>Whether peak positions are refined.</summary>
    public bool RefinePositions { get { return refinePositions; } set { refinePositions = value; } }

    /// <summary>Maximum number of refinement steps.</summary>
    public int MaxRefinementSteps { get { return maxRefinementSteps; } }
}

/// <summary>A peak a fit reported, with its fitted intensity.</summary>
public sealed class FittedPeak
{
    public FittedPeak(double position, double intensity)
    {
        Position = position;
        Intensity = intensity;
    }

    /// <summary>The peak's 2θ.</summary>
    public double Position { get; }

    /// <summary>The fitted intensity.</summary>
    public double Intensity { get; }
}

/// <summary>
/// A fitted reflection's observables, each with its <see cref="NumberESD"/> standard deviation.
/// </summary>
public sealed class FittedReflection
{
    public FittedReflection(NumberESD twoTheta, NumberESD intensity, NumberESD fwhm)
    {
        TwoTheta = twoTheta;
        Intensity = intensity;
        Fwhm = fwhm;
    }

    /// <summary>Fitted 2-theta peak position (deg) with standard deviation.</summary>
    public NumberESD TwoTheta { get; }

    /// <summary>Fitted intensity with standard deviation.</summary>
    public NumberESD Intensity { get; }

    /// <summary>Fitted FWHM (deg) with standard deviation.</summary>
    public NumberESD Fwhm { get; }
}

/// <summary>The calculated curves of one fitted pattern.</summary>
public sealed class ProfileFitDataset
{
    /// <summary>
    /// The arrays are stored as given.
    /// </summary>
    public ProfileFitDataset(double[] x, double[] yCalc, double[] background, double rwp)
    {
        X = x;
        YCalc = yCalc;
        Background = background;
        Rwp = rwp;
    }

    public double[] X { get; }

    public double[] YCalc { get; }

    public double[] Background { get; }

    public double Rwp { get; }
}

/// <summary>The outcome of a profile fit.</summary>
public sealed class ProfileFitResult
{
    /// <summary>
    /// Errors must not be null, because HasErrors reads its Count.
    /// </summary>
    public ProfileFitResult(
        IReadOnlyList<ProfileFitDataset> datasets,
        IReadOnlyList<FittedPeak> peaks,
        double chi2,
        string script,
        IReadOnlyList<string> errors)
    {
        Datasets = datasets;
        Peaks = peaks;
        Chi2 = chi2;
        Script = script;
        Errors = errors;
    }

    /// <summary>
    /// Defaults to an empty list rather than null, so callers can enumerate it without a null
    /// check.
    /// </summary>
    public IReadOnlyList<FittedReflection> Reflections { get; init; } = Array.Empty<FittedReflection>();

    /// <summary>
    /// Stays 0 unless set in an initializer.
    /// </summary>
    public int RefinementSteps { get; init; }

    public IReadOnlyList<ProfileFitDataset> Datasets { get; }

    public IReadOnlyList<FittedPeak> Peaks { get; }

    public double Chi2 { get; }

    public string Script { get; }

    public IReadOnlyList<string> Errors { get; }

    /// <summary>
    /// True when the fit reported any error, even if datasets and peaks are present.
    /// </summary>
    public bool HasErrors => Errors.Count > 0;
}
