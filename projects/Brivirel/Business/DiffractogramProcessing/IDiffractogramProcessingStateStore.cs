/*
 * Declares persistence of processing settings and results, keyed by work folder. Settings and
 * results each have their own synchronous load, save and clear operations.
 */
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Business.DiffractogramProcessing;

public interface IDiffractogramProcessingStateStore
{
    DiffractogramProcessingSettings LoadSettings(string workFolder);

    DiffractogramProcessingResults LoadResults(string workFolder);

    void SaveSettings(string workFolder, DiffractogramProcessingSettings settings);

    void SaveResults(string workFolder, DiffractogramProcessingResults results);

    void ClearResults(string workFolder);

    void ClearSettings(string workFolder);
}
