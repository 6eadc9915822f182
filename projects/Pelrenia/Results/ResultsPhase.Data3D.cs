namespace Pelrenia.Results;

public partial class ResultsPhase
{
    /// <summary>The direction-dependent quantities of the phase, for the 3D views.</summary>
    public List<Results3DData> Data3D { get; set; } = [];
}
