using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>
/// An object of the inscription (radiation, profile, preferred orientation...) with its refined
/// parameters, its other properties and its child objects.
/// </summary>
public class ResultsObjectsGeneral
{
    public string Name { get; set; }
    public string ObjectClass { get; set; }
    public List<(int Index, string Name, NumberESD Value)> ParametersNumber { get; set; }
    public List<(int Index, string Name, string Value)> ParametersOthers { get; set; }
    public List<ResultsObjectsGeneral> Children { get; set; }
}
