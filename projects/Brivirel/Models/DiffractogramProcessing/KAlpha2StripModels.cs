/*
 * Defines the anode choices, their Kα₁/Kα₂ wavelength pairs, and the request and result shapes for
 * Kα₂ stripping. AnodeWavelengths.Get maps a named anode to its wavelength pair and returns NaN
 * for Custom or any unlisted value, so in that case callers must supply the wavelengths
 * themselves. A new request starts with the copper pair from that table.
 */
namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>Named X-ray anode for Kα₁/Kα₂ wavelength defaults.</summary>
public enum XRayAnode
{
    Custom,
    Copper,
    Cobalt,
    Iron,
    Chromium,
    Molybdenum,
    Silver
}

public enum KStripMethod
{
    Rachinger,
    Pclm
}

public static class AnodeWavelengths
{
    /// <summary>
    /// Custom falls to the default arm and yields (NaN, NaN). NaN compares unequal to everything,
    /// including itself, so test the result with double.IsNaN.
    /// </summary>
    public static (double Lambda1, double Lambda2) Get(XRayAnode anode) => anode switch
    {
        XRayAnode.Copper => (1.540593, 1.544426),
        XRayAnode.Cobalt => (1.788996, 1.792850),
        XRayAnode.Iron => (1.936041, 1.939980),
        XRayAnode.Chromium => (2.289760, 2.293606),
        XRayAnode.Molybdenum => (0.709319, 0.713609),
        XRayAnode.Silver => (0.559421, 0.563813),
        _ => (double.NaN, double.NaN)
    };
}

/// <summary>
/// Strip request model. Defaults: Rachinger, Cu Kα₁/Kα₂, degree 3.
/// </summary>
public sealed class KAlpha2StripRequest
{
    public double Lambda1 { get; set; } = 1.540593;
    public double Lambda2 { get; set; } = 1.544426;
    public KStripMethod Method { get; set; } = KStripMethod.Rachinger;
    public double Tau { get; set; } = 0.5;
    public int Degree { get; set; } = 3;
    public int? Segments { get; set; }
    public double? Penalty { get; set; }
}

public sealed class KAlpha2StripResult
{
    /// <summary>
    /// Keeps the caller's arrays by reference, with no copy and no check that their lengths agree.
    /// </summary>
    public KAlpha2StripResult(double[] x, double[] kAlpha1, double[] kAlpha2, double[] smoothed, double lambda, string label)
    {
        X = x;
        KAlpha1 = kAlpha1;
        KAlpha2 = kAlpha2;
        Smoothed = smoothed;
        Lambda = lambda;
        Label = label;
    }

    public double[] X { get; }
    public double[] KAlpha1 { get; }
    public double[] KAlpha2 { get; }
    public double[] Smoothed { get; }
    public double Lambda { get; }
    public string Label { get; }
}
