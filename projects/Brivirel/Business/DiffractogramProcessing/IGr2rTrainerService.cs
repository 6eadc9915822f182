/*
 * Declares an asynchronous trainer that turns a list of count series and Gr2rTrainParameters into
 * a Gr2rTrainedModel, with optional text progress and cancellation.
 */
using System.Collections.Generic;
using Brivirel.Models.DiffractogramProcessing;
namespace Brivirel.Business.DiffractogramProcessing;

public interface IGr2rTrainerService
{
    Task<Gr2rTrainedModel> TrainAsync(
        IReadOnlyList<IReadOnlyList<double>> patternsCounts,
        Gr2rTrainParameters parameters,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default);
}
