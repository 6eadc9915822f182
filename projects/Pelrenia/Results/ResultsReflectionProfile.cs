using BaseLibrary.Numbers;

namespace Pelrenia.Results;

/// <summary>The width of the whole profile of a reflection: FWHM and integral breadth.</summary>
public class ResultsReflectionProfile
{
    public NumberESD Fwhm { get; set; }
    public NumberESD Beta { get; set; }
}
