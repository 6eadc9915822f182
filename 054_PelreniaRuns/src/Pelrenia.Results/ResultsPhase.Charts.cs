namespace Pelrenia.Results;

public partial class ResultsPhase
{
    /// <summary>The charts of the phase (size distribution, strain...).</summary>
    public List<ResultsChartData> DataChart { get; set; } = [];
    /// <summary>The direction-dependent quantities of the phase, for the 3D views.</summary>
    public List<Results3DData> Data3D { get; set; } = [];
}
