using System.ComponentModel;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Immutable snapshot of a 2θ scan's range and step.
/// Read-only: never mutated by simulation.
/// </summary>
[ImmutableObject(true)]
public sealed record ScanOptions
{
    private static readonly ScanRange Library = new();

    public double StartDeg { get; init; }
    public double EndDeg { get; init; }
    public double StepDeg { get; init; }

    /// <summary>
    /// Defaults are copied from the shared library range; a with-expression uses the record's copy
    /// constructor and keeps the source's values instead.
    /// </summary>
    public ScanOptions()
    {
        StartDeg = Library.StartDeg;
        EndDeg = Library.EndDeg;
        StepDeg = Library.StepDeg;
    }
}
