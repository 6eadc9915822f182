using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Captions for diffractometer option values.
/// </summary>
public static class DiffractometerOptionLabels
{
    /// <summary>Caption of a scan geometry.</summary> <param name="mode">Value.</param>
    public static string Of(GoniometerMode mode)
    {
        // Unlisted values, including numeric values outside the enum, fall back to the enum name,
        // so a caption is never null or empty.
        return mode switch
        {
            GoniometerMode.BraggBrentanoSymmetric => "Bragg-Brentano (symmetric)",
            GoniometerMode.Asymmetric => "Asymmetric (fixed incidence)",
            GoniometerMode.SeemannBohlin => "Seemann-Bohlin",
            GoniometerMode.ParallelBeam => "Parallel beam",
            _ => mode.ToString(),
        };
    }

    /// <summary>Caption of a source kind.</summary> <param name="kind">Value.</param>
    public static string Of(SourceKind kind)
    {
        // Same fallback as the other overloads: a value with no caption shows its enum name.
        return kind switch
        {
            SourceKind.Tube => "X-ray tube",
            SourceKind.Synchrotron => "Synchrotron",
            _ => kind.ToString(),
        };
    }

    /// <summary>Caption of a detector kind.</summary> <param name="kind">Value.</param>
    public static string Of(DetectorKind kind)
    {
        // A detector kind added later still gets a caption, its enum name, until one is written
        // here.
        return kind switch
        {
            DetectorKind.Point => "Point detector",
            DetectorKind.Linear => "Linear detector (1D)",
            _ => kind.ToString(),
        };
    }

    /// <summary>Caption of a divergence slit kind.</summary> <param name="kind">Value.</param>
    public static string Of(DivergenceSlitKind kind)
    {
        // The Automatic caption names the rule: the illuminated length stays constant as the angle
        // changes.
        return kind switch
        {
            DivergenceSlitKind.Fixed => "Fixed",
            DivergenceSlitKind.Automatic => "Automatic (constant illuminated length)",
            _ => kind.ToString(),
        };
    }

    /// <summary>Caption of a sample attenuation mode.</summary> <param name="kind">Value.</param>
    public static string Of(SampleAttenuationKind kind)
    {
        // None is captioned "Not given" because the user has entered no attenuation data, not
        // because the sample has none.
        return kind switch
        {
            SampleAttenuationKind.None => "Not given",
            SampleAttenuationKind.Linear => "Linear coefficient",
            SampleAttenuationKind.MassAndDensity => "Mass coefficient and density",
            _ => kind.ToString(),
        };
    }

    /// <summary>Caption of a flat-sample shape.</summary> <param name="shape">Value.</param>
    public static string Of(FlatSampleShape shape)
    {
        return shape switch
        {
            FlatSampleShape.Rectangular => "Rectangular",
            FlatSampleShape.Circular => "Circular",
            _ => shape.ToString(),
        };
    }

    /// <summary>Caption of a tube kind.</summary> <param name="kind">Value.</param>
    public static string Of(TubeKind kind)
    {
        // Each tube kind needs its own arm here; otherwise the list shows the raw enum name.
        return kind switch
        {
            TubeKind.SealedTube => "Sealed tube",
            TubeKind.RotatingAnode => "Rotating anode",
            TubeKind.Microfocus => "Microfocus",
            TubeKind.LiquidMetalJet => "Liquid metal jet",
            _ => kind.ToString(),
        };
    }

    /// <summary>Caption of a focus shape.</summary> <param name="focus">Value.</param>
    public static string Of(FocusShape focus)
    {
        return focus switch
        {
            FocusShape.Line => "Line focus",
            FocusShape.Point => "Point focus",
            _ => focus.ToString(),
        };
    }

    /// <summary>Caption of a detector-crystal diffraction plane.</summary> <param name="plane">Value.</param>
    public static string Of(DiffractionPlane plane)
    {
        return plane switch
        {
            DiffractionPlane.Vertical => "Vertical",
            DiffractionPlane.Horizontal => "Horizontal",
            _ => plane.ToString(),
        };
    }

    /// <summary>Caption of a linear detector scan mode.</summary> <param name="mode">Value.</param>
    public static string Of(LinearDetectorScanMode mode)
    {
        return mode switch
        {
            LinearDetectorScanMode.ContinuousScan => "Continuous scan",
            LinearDetectorScanMode.StepScan => "Step scan",
            _ => mode.ToString(),
        };
    }

    /// <summary>Caption of any diffractometer option value.</summary> <param name="value">Value.</param>
    public static string Of(object? value)
    {
        // Each typed arm must match exactly one overload above; without them, a boxed enum would
        // reach the ToString fallback and lose its caption. Null gives an empty string, and
        // ToString returning null also gives an empty string, so the result is never null.
        return value switch
        {
            GoniometerMode mode => Of(mode),
            SourceKind kind => Of(kind),
            DetectorKind kind => Of(kind),
            DivergenceSlitKind kind => Of(kind),
            SampleAttenuationKind kind => Of(kind),
            FlatSampleShape shape => Of(shape),
            TubeKind kind => Of(kind),
            FocusShape focus => Of(focus),
            DiffractionPlane plane => Of(plane),
            LinearDetectorScanMode mode => Of(mode),
            null => string.Empty,
            _ => value.ToString() ?? string.Empty,
        };
    }
}
