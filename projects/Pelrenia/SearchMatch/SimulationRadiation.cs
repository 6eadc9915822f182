using System.Linq;
using Pelrenia.Basic;

namespace Pelrenia.SearchMatch;

/// <summary>
/// Edited copy of the tabulated radiation info for a forward-model simulation.
/// Only Kα 1's wavelength is ever corrected (peak shift); Kα 2 follows it with the
/// same relative spacing and the intensity ratio is kept.
/// </summary>
/// <param name="Lambda1">Kα 1 wavelength in Å.</param>
/// <param name="Lambda2">Kα 2 wavelength in Å, or null for a strictly monochromatic source.</param>
/// <param name="Ratio">Kα 2 / Kα 1 intensity ratio; 0 when Lambda2 is null.</param>
public sealed record SimulationRadiation(
    double Lambda1,
    double? Lambda2,
    double Ratio)
{
    /// <summary>
    /// Builds an editable copy of a tabulated anode tube. <paramref name="kAlpha2"/>
    /// false returns the Kα 1-only (monochromatic) configuration.
    /// </summary>
    public static SimulationRadiation FromAnode(RadiationList.AnodeTube anode, bool kAlpha2)
    {
        // First throws when the table lacks a Kα 1 entry for this anode; the Kα 2 lookup below
        // behaves the same.
        RadiationInfo ka1 = RadiationList.Radiations
            .First(r => r.Anode == anode && r.K == RadiationList.Klist.KAlpha1);
        // Monochromatic keeps Ratio at 0 so it never carries a stale Kα 2 weight.
        if (!kAlpha2)
            return new SimulationRadiation(ka1.Lambda, null, 0.0);

        RadiationInfo ka2 = RadiationList.Radiations
            .First(r => r.Anode == anode && r.K == RadiationList.Klist.KAlpha2);
        // Ratio is relative to Kα 1, e.g. intensities 50 and 100 give 0.5; a zero Kα 1 intensity
        // yields infinity or NaN.
        double ratio = ka2.Intensity / ka1.Intensity;
        return new SimulationRadiation(ka1.Lambda, ka2.Lambda, ratio);
    }

    /// <summary>
    /// Updates Kα 1's wavelength (a peak-position correction). Kα 2, when present, is
    /// scaled by the same factor and the intensity ratio is kept; without Kα 2 the ratio is 0.
    /// </summary>
    public SimulationRadiation WithLambda1(double lambda1) => Lambda2 is not { } l2
        ? new SimulationRadiation(lambda1, null, 0.0)
        : new SimulationRadiation(lambda1, l2 * lambda1 / Lambda1, Ratio);
}
