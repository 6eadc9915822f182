using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.Business.COD;

public sealed partial class CodDatabaseService
{
    /// <summary>
    /// Waits, up to the busy wait given at construction, while a Search Match reads the database.
    /// True when the database is free (the swap may go ahead), false when it is still read.
    /// </summary>
    private async Task<bool> WaitWhileSearchMatchReadsAsync(CancellationToken ct)
    {
        var waited = Stopwatch.StartNew();
        while (_codDb.IsBusy)
        {
            if (waited.Elapsed >= _busyWait) return false;
            await Task.Delay(TimeSpan.FromMilliseconds(250), ct).ConfigureAwait(false);
        }

        return true;
    }

    /// <summary>
    /// Moves the current database to <c>&lt;db&gt;.bak</c>, moves the staged file into its place and
    /// then drops the backup. A failure after the first move leaves the backup for
    /// <see cref="RestoreBackupIfReplaceFailed"/>.
    /// </summary>
    private static void ReplaceWithBackup(string stagedPath, string dbPath)
    {
        var backup = dbPath + ".bak";
        if (File.Exists(dbPath))
        {
            if (File.Exists(backup)) File.Delete(backup);
            File.Move(dbPath, backup);
        }

        File.Move(stagedPath, dbPath);
        TryDelete(backup);
    }
}
