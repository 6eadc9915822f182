/*
 * Checks that SQLite storage failures become environment exceptions whose message reaches the
 * user, and that SqliteResilience.Execute retries a locked database before giving up.
 */
using Brivirel.Business.Crystals;
using Microsoft.Data.Sqlite;

namespace Brivirel.Tests.Business;

public class SqliteResilienceTests
{
    [Fact]
    public void Storage_errors_reach_the_user_as_an_environment_message()
    {
        // SQLITE_IOERR_WRITE (extended code 778) and SQLITE_FULL.
        DbEnvironmentException io = SqliteResilience.ToEnvironmentFailure(new SqliteException("disk I/O error", 778), "/lib/crystals.db");
        Assert.Equal(DbEnvironmentReason.ReadWriteFailure, io.Reason);
        Assert.Equal(DbEnvironmentReason.DiskFull, SqliteResilience.ToEnvironmentFailure(new SqliteException("database or disk is full", 13), null).Reason);

        // The advisor still finds the message when the environment exception is wrapped inside an
        // AggregateException, and hands back the exception's own UserMessage.
        Assert.True(new EnvironmentFailureAdvisor().TryGetUserMessage(new AggregateException(io), out string? message));
        Assert.Equal(io.UserMessage, message);
    }

    [Fact]
    public void A_busy_database_is_retried_until_the_work_succeeds()
    {
        int calls = 0;
        // Calls 1 and 2 throw the locked error and call 3 returns 3, so Execute must retry at
        // least twice. The 1 ms initial delay keeps the retries quick.
        int result = SqliteResilience.Execute(() => ++calls < 3 ? throw new SqliteException("database is locked", 5) : calls, initialDelayMs: 1);
        Assert.Equal(3, result);
        // When every attempt fails, Execute rethrows the SqliteException once maxAttempts (2 here)
        // is used up rather than returning a value.
        Assert.Throws<SqliteException>(() => SqliteResilience.Execute<int>(() => throw new SqliteException("database is locked", 5), maxAttempts: 2, initialDelayMs: 1));
    }
}
