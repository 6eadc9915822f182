using System.Threading;
using System.Threading.Tasks;
using Pelrenia.Analysis;

namespace Pelrenia.Runs
{
    /// <summary>
    /// The run-to-run structural-gain map between two runs of a work.
    /// </summary>
    public interface IRunGainMapService
    {
        /// <summary>
        /// The structural-gain map of the pair <paramref name="simpleRun"/> →
        /// <paramref name="complexRun"/> of the work in <paramref name="workFolder"/>.
        /// </summary>
        Task<RunGainMapResult> CompareAsync(
            string workFolder,
            int simpleRun,
            int complexRun,
            ModelGainOptions options,
            CancellationToken cancellationToken = default);
    }
}
