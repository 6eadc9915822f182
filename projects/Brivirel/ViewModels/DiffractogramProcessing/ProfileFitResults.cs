using BaseLibrary.Numbers;
using global::Pelrenia.SearchMatch.Contracts;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>One detected peak as the profile fit gives it: its position, its intensity, and its half maximum breadth, with deviations.</summary>
public sealed class ProfileFitPeakResult
{
    /// <summary>Creates the result of one peak.</summary>
    /// <param name="twoTheta">The position of the mode, in 2theta degrees, with its deviation.</param>
    /// <param name="intensity">The intensity of the mode, with its deviation.</param>
    /// <param name="fwhm">The full width at half maximum, in 2theta degrees, with its deviation.</param>
    public ProfileFitPeakResult(NumberESD twoTheta, NumberESD intensity, NumberESD fwhm)
    {
        // Kept as given, value and deviation together; nothing here checks the range or the sign
        // of any of the three values.
        TwoTheta = twoTheta;
        Intensity = intensity;
        // The width is in 2theta degrees like the position, so both can be drawn on the same axis.
        Fwhm = fwhm;
    }

    /// <summary>The position of the mode, in 2theta degrees, with its deviation.</summary>
    public NumberESD TwoTheta { get; }

    /// <summary>The intensity of the mode, with its deviation.</summary>
    public NumberESD Intensity { get; }

    /// <summary>The full width at half maximum, in 2theta degrees, with its deviation.</summary>
    public NumberESD Fwhm { get; }
}

/// <summary>One option of the fit mode selection, pairing the value with its label.</summary>
public sealed class ProfileFitModeItem
{
    /// <summary>Creates the selection entry for a fit mode.</summary>
    /// <param name="mode">The fit mode the entry selects.</param>
    /// <param name="label">The label of the entry.</param>
    public ProfileFitModeItem(ProfileFitMode mode, string label)
    {
        // The label is stored as given, and ToString returns it, so a null label shows as an empty
        // entry in the selection box.
        Mode = mode;
        Label = label;
    }

    /// <summary>The fit mode the entry selects.</summary>
    public ProfileFitMode Mode { get; }

    /// <summary>The label of the entry.</summary>
    public string Label { get; }

    /// <summary>Returns the label, which is what the selection box shows.</summary>
    public override string ToString() => Label;
}

/// <summary>One option of the profile shape selection, pairing the value with its label.</summary>
public sealed class ProfileFitShapeItem
{
    /// <summary>Creates the selection entry for a profile shape.</summary>
    /// <param name="shape">The profile shape the entry selects.</param>
    /// <param name="label">The label of the entry.</param>
    public ProfileFitShapeItem(ProfileFitProfileShape shape, string label)
    {
        // Like the fit mode entry: the shape and the label are kept unchanged and the label alone
        // is what is shown.
        Shape = shape;
        Label = label;
    }

    /// <summary>The profile shape the entry selects.</summary>
    public ProfileFitProfileShape Shape { get; }

    /// <summary>The label of the entry.</summary>
    public string Label { get; }

    /// <summary>Returns the label, which is what the selection box shows.</summary>
    public override string ToString() => Label;
}

/// <summary>One option of the asymmetry selection, pairing the value with its label.</summary>
public sealed class ProfileFitAsymmetryItem
{
    /// <summary>Creates the selection entry for an asymmetry model.</summary>
    /// <param name="model">The asymmetry model the entry selects.</param>
    /// <param name="label">The label of the entry.</param>
    public ProfileFitAsymmetryItem(ProfileFitAsymmetryModel model, string label)
    {
        // Like the other option entries: the model is what the selection yields, and the label
        // only what the user sees.
        Model = model;
        Label = label;
    }

    /// <summary>The asymmetry model the entry selects.</summary>
    public ProfileFitAsymmetryModel Model { get; }

    /// <summary>The label of the entry.</summary>
    public string Label { get; }

    /// <summary>Returns the label, which is what the selection box shows.</summary>
    public override string ToString() => Label;
}

/// <summary>One option of the model of a peak selection, pairing the model with its label, its title and its references.</summary>
public sealed class ProfileFitModelItem
{
    /// <summary>Creates the selection entry for a peak profile model.</summary>
    /// <param name="model">The peak profile model the entry selects.</param>
    /// <param name="label">The label of the entry.</param>
    /// <param name="title">The formula of the model.</param>
    /// <param name="references">The papers the model comes from.</param>
    public ProfileFitModelItem(ProfileFitProfileModel model, string label, string title, IReadOnlyList<PaperReference> references)
    {
        // The model is what the selection yields; the label is what the box shows, and the title
        // carries the formula for a fuller display.
        Model = model;
        Label = label;
        Title = title;
        // The list is kept as given, not copied, so later changes by the caller to a mutable list
        // show through this entry.
        References = references;
    }

    /// <summary>The peak profile model the entry selects.</summary>
    public ProfileFitProfileModel Model { get; }

    /// <summary>The label of the entry.</summary>
    public string Label { get; }

    /// <summary>The formula of the model.</summary>
    public string Title { get; }

    /// <summary>The papers the model comes from.</summary>
    public IReadOnlyList<PaperReference> References { get; }

    /// <summary>Returns the label, which is what the selection box shows.</summary>
    public override string ToString() => Label;
}
