using System.Collections.ObjectModel;

namespace Pelrenia.Results;

/// <summary>
/// The results of one refinement pass: the agreement of the whole fit, the data files and
/// experimentals with their phases, the refined variables, the restraints and the correlation of
/// the refined parameters.
/// </summary>
public partial class ResultsMain : IResults
{
    /// <summary>The inscription file the pass ran.</summary>
    public string NimFile { get; set; } = string.Empty;
    public string WorkName { get; set; } = string.Empty;

    public double Chi2 { get; set; } = double.NaN;
    /// <summary>χ² of the pattern alone, without the restraint terms.</summary>
    public double Chi2Pattern { get; set; } = double.NaN;
    public double Rwp { get; set; } = double.NaN;
    public double Rp { get; set; } = double.NaN;
    public double RExp { get; set; } = double.NaN;
    public double r2 { get; set; } = double.NaN;
    public int TotalPoints { get; set; }

    public int RestraintCount { get; set; }
    public double RestraintSum { get; set; } = double.NaN;
    public double RestraintWeight { get; set; } = double.NaN;
    public List<ResultsRestraint> Restraints { get; set; } = [];

    /// <summary>True when the esd were corrected for serial correlation (see <see cref="RobustEsdMethod"/>).</summary>
    public bool HasRobustEsd { get; set; }
    public string RobustEsdMethod { get; set; }

    public ResultsCorrelation Correlation { get; set; }

    /// <summary>Data files that belong to no experimental.</summary>
    public ObservableCollection<ResultsData> Datas { get; set; }
    public ObservableCollection<ResultsExperimental> Experimentals { get; set; }
}
