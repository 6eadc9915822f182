using LiveChartsCore.SkiaSharpView.Avalonia;

namespace Brivirel.CustomControls;

/// <summary>
/// The cartesian chart of the pages whose charts share one SyncContext (the diffractogram, its
/// residue and scroll charts): each chart draws under the context its view model hands in.
/// </summary>
public class SyncedCartesianChart : CartesianChart
{
    protected override Type StyleKeyOverride => typeof(CartesianChart);
}
