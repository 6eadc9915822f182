using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>The results of one phase: amount, agreement, cell and structure, reflections and microstructure.</summary>
public partial class ResultsPhase : IResults
{
    public string Label { get; set; }
    /// <summary>The label names the results where the page lists them (the results tree).</summary>
    public override string ToString() => Label;
    public string Composition { get; set; }
    public int Z { get; set; }
    public NumberESD Percentage { get; set; }
    public NumberESD Scale { get; set; }
    public NumberESD RietveldRelativeAmount { get; set; }
    public NumberESD MassAttenuationCoefficient { get; set; }
    public NumberESD PeaksArea { get; set; }

    public double RBragg { get; set; } = double.NaN;
    public double RF { get; set; } = double.NaN;
    public int ReflectionsInRBragg { get; set; }
    public string RBraggNote { get; set; }

    public bool IsInternalStandard { get; set; }
    public double InternalStandardWeightPercent { get; set; } = double.NaN;
    public double InternalStandardCrystallinity { get; set; } = double.NaN;

    public ResultsCell Cell { get; set; }
    public ResultsCompositionDistribution CompositionDistribution { get; set; }
    public List<ResultsReflection> Reflections { get; set; } = [];
    public List<ResultsObjectsGeneral> ProfilesObjects { get; set; } = [];
    public List<ResultsObjectsGeneral> POrientation { get; set; } = [];
    /// <summary>The charts of the phase (size distribution, strain...).</summary>
    public List<ResultsChartData> DataChart { get; set; } = [];
}
