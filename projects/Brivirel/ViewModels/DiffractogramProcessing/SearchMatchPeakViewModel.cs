using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// One peak shown by the Search Match mode: position and intensity feed the match; FWHM and
/// the required flag come from the match; D is not known until set.
/// </summary>
public sealed partial class SearchMatchPeakViewModel : ReactiveObject
{
    public SearchMatchPeakViewModel(double position, double intensity, double fwhm)
    {
        this.Position = position;
        this.Intensity = intensity;
        this.Fwhm = fwhm;
    }

    [Reactive] public partial double Position { get; set; }

    [Reactive] public partial double Intensity { get; set; }

    [Reactive] public partial double Fwhm { get; set; }

    [Reactive] public partial bool IsRequired { get; set; }

    /// <summary>
    /// NaN marks "not yet computed", as distinct from a real d-spacing of 0.
    /// </summary>
    [Reactive] public partial double D { get; set; } = double.NaN;
}
