/*
 * Builds the diffracted-beam optics snapshot from one shared library default instance. Each
 * component's IsOn follows whether that default has the component, and three components also get
 * fixed distances to the axis.
 */
using System.ComponentModel;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Immutable snapshot of the diffracted-beam side optics.
/// Read-only: never mutated by simulation.
/// </summary>
[ImmutableObject(true)]
public sealed record DiffractedOpticsOptions
{
    /// <summary>
    /// Created once for the type and read only by the constructor, so every new instance gets the
    /// same defaults.
    /// </summary>
    private static readonly DiffractedOptics Library = new();

    public AntiScatterSlitOptions AntiScatterSlit { get; init; }
    public SollerOptions Soller { get; init; }
    public FilterOptions Filter { get; init; }
    public ReceivingSlitOptions ReceivingSlit { get; init; }
    public MonochromatorOptions Monochromator { get; init; }
    public AnalyzerOptions Analyzer { get; init; }

    /// <summary>
    /// Object initializers and with-expressions run after this constructor, so they replace these
    /// defaults.
    /// </summary>
    public DiffractedOpticsOptions()
    {
        AntiScatterSlit = new AntiScatterSlitOptions
        {
            IsOn = Library.AntiScatterSlit is not null
        };
        // The distances to the axis are in mm: Soller 180, filter 230 and monochromator 280.
        Soller = new SollerOptions
        {
            IsOn = Library.Soller is not null,
            DistanceToAxisMm = 180,
        };
        Filter = new FilterOptions
        {
            IsOn = Library.Filter is not null,
            DistanceToAxisMm = 230,
        };
        ReceivingSlit = new ReceivingSlitOptions
        {
            IsOn = Library.ReceivingSlit is not null
        };
        Monochromator = new MonochromatorOptions
        {
            IsOn = Library.Monochromator is not null,
            DistanceToAxisMm = 280,
        };
        Analyzer = new AnalyzerOptions
        {
            IsOn = Library.Analyzer is not null
        };
    }
}
