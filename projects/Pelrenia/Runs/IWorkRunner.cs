/*
 * Contract for selecting a work, running it and fetching its results through an interpreter.
 */
using System.Threading;
using System.Threading.Tasks;
using Pelrenia.Interpreter;

namespace Pelrenia.Runs;

public interface IWorkRunner
{
    IInterpreter Interpreter { get; }

    void SetWork(string folder, string name);

    Task<WorkRunOutcome> RunAsync(WorkRunRequest request, CancellationToken cancellationToken = default);

    Task<WorkResultsOutcome> GetResultsAsync(CancellationToken cancellationToken = default);

    async Task<PelreniaOptionalChartData> GetOptionalChartDataAsync(char pass)
    {
        // The pass must finish executing before its optional chart data is read from the
        // interpreter.
        await Interpreter.ExecuteTaskAsync(pass, null).ConfigureAwait(false);
        return WorkRunner.ReadOptionalChartData(Interpreter, pass);
    }
}
