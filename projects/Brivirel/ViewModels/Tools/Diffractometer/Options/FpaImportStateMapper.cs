/*
 * Merges the values an FPA import recovered back into the option state. Apply tests each field
 * name against result.Recovered through the Has local function. For each recovered name it copies
 * the value from the matching component of result.Setup into a with-copy of the relevant state
 * section. Where needed, the related on flag or mode is set as well. Source, incident optics,
 * diffracted optics, detector and sample are each updated this way and then combined in one final
 * with-expression.
 */
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>Applies the values recovered by an FPA import (<see cref="Pelrenia.Diffractometer.FpaImportResult"/>) back onto the plain diffractometer-options state, copying each recovered magnitude onto the matching field and switching the related option on where it has one.</summary>
internal static class FpaImportStateMapper
{
    /// <summary>Copies every recovered field of <paramref name="result"/> onto <paramref name="state"/>; fields the file did not define stay at their current value.</summary>
    public static DiffractometerOptionsState Apply(DiffractometerOptionsState state, FpaImportResult result)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(result);

        var setup = result.Setup;
        var source = state.Source;

        // The source kind in the state is not changed, so tube values land in the tube fields
        // whichever kind is currently selected. The key Source.AxialLength feeds FocusLengthMm for
        // a tube and both beam sizes for a synchrotron.
        if (setup.Source is TubeSource tube)
        {
            if (Has("Source.FocusWidth"))
            {
                source = source with { FocusWidthMm = tube.FocusWidthMm };
            }

            // Tails are applied only when the imported tube carries them. HasTails is set so that
            // BuildSource keeps them.
            if (Has("Source.TubeTails") && tube.Tails is TubeTailsInput tails)
            {
                source = source with { HasTails = true, LeftTailMm = tails.LeftTailMm, RightTailMm = tails.RightTailMm, TailRelativeHeight = tails.RelativeHeight };
            }

            if (Has("Source.AxialLength"))
            {
                source = source with { FocusLengthMm = tube.FocusLengthMm };
            }
        }
        else if (setup.Source is SynchrotronSource synchrotron && Has("Source.AxialLength"))
        {
            source = source with { BeamHorizontalMm = synchrotron.BeamHorizontalMm, BeamVerticalMm = synchrotron.BeamVerticalMm };
        }

        var optics = state.IncidentOptics;

        // Only a fixed slit is imported. An automatic slit leaves the state's slit untouched even
        // when its key was recovered.
        if (Has("IncidentOptics.DivergenceAperture") && setup.IncidentOptics.DivergenceSlit is FixedDivergenceSlit fixedSlit)
        {
            optics = optics with { DivergenceSlit = optics.DivergenceSlit with { IsOn = true, Kind = DivergenceSlitKind.Fixed, ApertureDeg = fixedSlit.ApertureDeg } };
        }

        // Skipped when the imported Soller is absent or has no aperture.
        if (Has("IncidentOptics.Soller") && setup.IncidentOptics.Soller?.ApertureDeg is { } incidentSoller)
        {
            optics = optics with { Soller = Soller(optics.Soller, incidentSoller) };
        }

        var diffracted = state.DiffractedOptics;

        if (Has("DiffractedOptics.Soller") && setup.DiffractedOptics.Soller?.ApertureDeg is { } diffractedSoller)
        {
            diffracted = diffracted with { Soller = Soller(diffracted.Soller, diffractedSoller) };
        }

        if (setup.DiffractedOptics.ReceivingSlit is { } receiving)
        {
            if (Has("DiffractedOptics.ReceivingSlitWidth"))
            {
                diffracted = diffracted with { ReceivingSlit = diffracted.ReceivingSlit with { IsOn = true, WidthMm = receiving.WidthMm } };
            }

            // For a point detector the receiver axial length goes to the receiving slit. For a
            // linear detector the same key sets AxialHeightMm further down.
            if (Has("Detection.ReceiverAxialLength") && setup.Detector is PointDetector)
            {
                diffracted = diffracted with { ReceivingSlit = diffracted.ReceivingSlit with { IsOn = true, AxialLengthMm = receiving.AxialLengthMm } };
            }
        }

        var detector = state.Detector;

        if (setup.Detector is LinearDetector linear)
        {
            // Only the pitch is imported. ByChannelPitch is set so that the pitch, not the channel
            // count, is used.
            if (Has("Detector.ChannelPitch") && linear.ChannelPitchMm is { } channelPitch)
            {
                detector = detector with { ByChannelPitch = true, ChannelPitchMm = channelPitch };
            }

            if (Has("Detector.Window") && linear.UsedWindowMm is { } usedWindow)
            {
                detector = detector with { HasUsedWindow = true, UsedWindowMm = usedWindow };
            }

            if (Has("Detector.ScanMode"))
            {
                detector = detector with { ScanMode = linear.ScanMode };
            }

            if (Has("Detector.MaskedInnerAngle"))
            {
                detector = detector with { MaskedInnerAngleDeg = linear.MaskedInnerAngleDeg };
            }

            if (Has("Detection.ReceiverAxialLength"))
            {
                detector = detector with { AxialHeightMm = linear.AxialHeightMm };
            }
        }

        var sample = state.Sample;
        // A sample that is not a FlatSample gives null here, so every sample field is skipped.
        var flat = setup.Sample as FlatSample;

        if (flat is not null)
        {
            if (Has("Sample.Length"))
            {
                // Sample.Length maps to the diameter for a circular sample and to the length
                // otherwise. The state's shape is not updated.
                sample = flat.Shape == FlatSampleShape.Circular ? sample with { DiameterMm = flat.DiameterMm } : sample with { LengthMm = flat.LengthMm };
            }

            // Only a linear coefficient is imported, and it switches the attenuation kind to
            // Linear.
            if (Has("Sample.Attenuation") && flat.MuPerMm is { } mu)
            {
                sample = sample with { Attenuation = SampleAttenuationKind.Linear, MuPerMm = mu };
            }

            if (Has("Sample.Thickness") && flat.ThicknessMm is { } thickness)
            {
                sample = sample with { HasThickness = true, ThicknessMm = thickness };
            }

            if (Has("Sample.Tilt"))
            {
                sample = sample with { TiltDeg = flat.TiltDeg };
            }
        }

        // Goniometer and scan settings carry over unchanged.
        return state with
        {
            Source = source,
            IncidentOptics = optics,
            DiffractedOptics = diffracted,
            Detector = detector,
            Sample = sample,
        };

        bool Has(string field) => result.Recovered.Contains(field);
    }

    /// <summary>
    /// Clears ByBlades so that BuildSoller uses the aperture. Spacing and length keep their current
    /// values.
    /// </summary>
    private static SollerOptions Soller(SollerOptions current, double apertureDeg) =>
        current with { IsOn = true, ByBlades = false, ApertureDeg = apertureDeg };
}
