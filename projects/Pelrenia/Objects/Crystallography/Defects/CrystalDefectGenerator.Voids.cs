using System.Collections.Generic;
using System.Linq;
using Pelrenia.Results;

namespace Pelrenia.Objects.Crystallography.Defects;

public sealed partial class CrystalDefectGenerator
{
    private readonly IVoidAnalysisService? voids;

    /// <param name="voids">Gives the free radius of the cell's voids, which sets how far an interstitial pushes its neighbours.</param>
    public CrystalDefectGenerator(IVoidAnalysisService? voids)
    {
        this.voids = voids;
    }

    partial void VoidRadii(ResultsCell cell, ref IReadOnlyList<double>? radii) =>
        radii = voids?.Analyze(cell).Select(a => a is { } analysis ? analysis.RadiusVoid : double.NaN).ToList();
}
