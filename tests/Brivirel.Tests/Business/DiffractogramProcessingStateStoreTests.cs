/*
 * Checks that the processing state store keeps settings and results on disk for each work folder,
 * so a new store instance reads what another instance saved. It also checks that clearing results
 * leaves the settings, and that an unreadable settings file loads as null.
 */
using Brivirel.Business.DiffractogramProcessing;
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.Tests.Business;

public sealed class DiffractogramProcessingStateStoreTests : IDisposable
{
    readonly string work = Directory.CreateTempSubdirectory("brivirel-processing-").FullName;
    public void Dispose() => Directory.Delete(work, true);

    [Fact]
    public void Settings_and_results_come_back_per_work_and_clear_apart()
    {
        DiffractogramProcessingStateStore store = new();
        // A work folder with nothing saved gives null, not default settings.
        Assert.Null(store.LoadSettings(work));

        store.SaveSettings(work, new DiffractogramProcessingSettings { AnodeLabel = "Co", Lambda1 = 1.789 });
        store.SaveResults(work, new DiffractogramProcessingResults { ChosenPhases = [new SearchMatchChosenPhase { EntryId = 9008536, Name = "Iron" }] });
        // The values are read through a store instance that did not save them.
        DiffractogramProcessingStateStore reopened = new();
        Assert.Equal(("Co", 1.789), (reopened.LoadSettings(work).AnodeLabel, reopened.LoadSettings(work).Lambda1));
        Assert.Equal(9008536, Assert.Single(reopened.LoadResults(work).ChosenPhases).EntryId);

        reopened.ClearResults(work);
        Assert.Null(reopened.LoadResults(work));
        Assert.NotNull(reopened.LoadSettings(work));
        // The settings file is searched for at any depth under the work folder, and exactly one
        // must exist; it is then overwritten with broken JSON.
        File.WriteAllText(Directory.GetFiles(work, "settings.json", SearchOption.AllDirectories).Single(), "{ not json");
        Assert.Null(reopened.LoadSettings(work)); // a corrupt file reads as nothing stored
    }
}
