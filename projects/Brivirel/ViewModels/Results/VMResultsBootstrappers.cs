using Pelrenia.Analysis;
using Pelrenia.Results.Text;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Creating this class only runs the ResultsTextBootstrappers and AnalysisBootstrappers
/// constructors (results text, plausibility, model compare and gain map services); the new
/// objects themselves are not kept.
/// </summary>
public class VMResultsBootstrappers
{
  public VMResultsBootstrappers()
  {
    new ResultsTextBootstrappers();
    new AnalysisBootstrappers();
  }
}
