namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Immutable set of chart-series visibility toggles.
/// </summary>
public readonly record struct SeriesVisibility(
    bool Experimental,
    bool Denoised,
    bool KAlpha1,
    bool KAlpha2,
    bool Background,
    bool Corrected,
    bool Peaks,
    bool ProfileFit)
{
    /// <summary>
    /// Resolve the effective visibility from the user's toggles and the state
    /// of the context-dependent mode flags.
    ///
    /// Precedence, in decreasing order: SearchMatch, Denoise, Background,
    /// K&#x03B1;, Peaks, ProfileFit. Only the top-precedence mode that is
    /// active overrides the toggles, and it hides every other
    /// switchable series.
    ///
    /// <para>
    /// With NO mode active the toggles pass through untouched.</para>
    /// </summary>
    internal static SeriesVisibility Resolve(
        SeriesVisibility toggles,
        bool searchMatchMode,
        bool monochromatic,
        bool denoiseExpanded,
        bool backgroundExpanded,
        bool kstripExpanded,
        bool peakDetectionExpanded,
        bool profileFitExpanded)
    {
        // Experimental is the one series no mode touches; every branch below copies the user's
        // toggle through unchanged.
        bool exp = toggles.Experimental;

        // SearchMatch: peaks with NOTHING upstream.
        if (searchMatchMode)
        {
            return new SeriesVisibility(exp, false, false, false,
                false, false, true, false);
        }

        // Denoise: experimental + denoised only.
        if (denoiseExpanded)
        {
            return new SeriesVisibility(exp, true, false, false,
                false, false, false, false);
        }

        // Baseline subtraction: background + baseline-subtracted.
        if (backgroundExpanded)
        {
            return new SeriesVisibility(exp, false, false, false,
                true, true, false, false);
        }

        // K_alpha II strip: denoised + K_a1 + K_a2.
        if (kstripExpanded)
        {
            // This branch also checks after Background, so with both expanders open the background
            // view wins and the K-alpha curves stay hidden.
            return new SeriesVisibility(exp, true, true, true,
                false, false, false, false);
        }

        // Peak detection: the single-wavelength chain —
        //   monochromatic → denoised + peaks (the data has no k_a2);
        //   duochromatic  → k_a1 + peaks.
        if (peakDetectionExpanded)
        {
            // Exactly one of Denoised and KAlpha1 is shown here, so a mono/duo switch while the
            // pane is open swaps the curve rather than stacking both.
            return new SeriesVisibility(exp, monochromatic, !monochromatic, false,
                false, false, true, false);
        }

        // Profile fit: the fit only.
        if (profileFitExpanded)
        {
            return new SeriesVisibility(exp, false, false, false,
                false, false, false, true);
        }

        // Returning the toggles unchanged means the mode flags never write back into the user's
        // choices; closing every expander restores what was set before.
        return toggles;
    }
}
