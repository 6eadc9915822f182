using Pelrenia.Results.Text;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Creating this class only runs the ResultsTextBootstrappers constructor; the new object itself is
/// not kept.
/// </summary>
public class VMResultsBootstrappers
{
  public VMResultsBootstrappers()
  {
    new ResultsTextBootstrappers();
  }
}
