using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.Business.COD;
using Brivirel.Business.Crystals;
using Brivirel.Models.Basic;
using Brivirel.Models.COD;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Point the databases at the paths held by the app state, on demand.
/// </summary>
public sealed class SearchMatchDatabasePaths(
    ICodDbAccess cod,
    IMyCrystalsDBBusiness myCrystals,
    Func<IAppState> appState)
{
    private readonly ICodDbAccess cod = cod;
    private readonly IMyCrystalsDBBusiness myCrystals = myCrystals;
    private readonly Func<IAppState> appState = appState ?? throw new ArgumentNullException(nameof(appState));

    public void EnsureCod()
    {
        try
        {
            // The path is set only while the database is unavailable, so an open database is never
            // re-pointed.
            if (cod is not null && !cod.IsDatabaseAvailable())
            {
                var path = appState()?.FileCODDatabase;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    cod.SetDbFilePath(path);
                }
            }
        }
        catch
        {
            // Ignore: a failed open must not crash the caller.
        }
    }

    /// <summary>
    /// The number of COD entries matching the criteria; 0 when the database cannot be read.
    /// </summary>
    public async Task<long> CountCodAsync(CodQuery filter, CancellationToken ct)
    {
        EnsureCod();
        if (cod is null)
        {
            return 0;
        }

        try
        {
            // Cancellation is rethrown so the caller can tell a cancelled count from an unreadable
            // database, which reads as 0.
            return await Task.Run(() => cod.SearchCountAsync(filter, ct), ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Unlike the COD path, this one is set on every call, whether or not the database is already
    /// open.
    /// </summary>
    public void EnsureMyCrystals()
    {
        try
        {
            if (myCrystals is not null)
            {
                var folder = appState()?.FolderMyCrystals;
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    // The file name is fixed; only the folder comes from the app state.
                    myCrystals.SetDBFilePath(Path.Combine(folder, "MyCrystals.db"));
                }
            }
        }
        catch
        {
        }
    }
}
