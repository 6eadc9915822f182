using System.Diagnostics.CodeAnalysis;
using LiveChartsCore;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// One candidate's preview: the curve's points and the chart series that draws it.
/// </summary>
public sealed record PreviewCurve(double[]? X, double[]? Y, ISeries[]? Series)
{
    /// <summary>
    /// The empty preview is created once and shared, with an empty series array instead of null.
    /// </summary>
    [field: AllowNull]
    [field: MaybeNull]
    public static PreviewCurve Empty => field ??= new PreviewCurve(null, null, []);
}
