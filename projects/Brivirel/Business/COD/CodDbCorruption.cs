using System;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Brivirel.Business.COD;

/// <summary>
/// Detects "this SQLite file is unreadable" SqliteException codes so callers can
/// surface a typed corruption state instead of generic errors.
/// </summary>
public static class CodDbCorruption
{
    private const int SqliteCorrupt = 11;
    private const int SqliteNotADatabase = 26;

    /// <summary>
    /// Walks the <see cref="Exception.InnerException"/> chain looking for a
    /// <see cref="SqliteException"/> with code 11 (SQLITE_CORRUPT) or 26 (SQLITE_NOTADB).
    /// </summary>
    public static bool IsCorrupt(Exception ex)
    {
        // Each level is checked directly. An AggregateException also has every branch searched,
        // not just its first inner exception.
        for (Exception? e = ex; e != null; e = e.InnerException)
        {
            // Only codes 11 and 26 count as corrupt. Other errors, such as busy or locked, return
            // false.
            if (e is SqliteException sqlEx &&
                (sqlEx.SqliteErrorCode == SqliteCorrupt || sqlEx.SqliteErrorCode == SqliteNotADatabase))
                return true;
            if (e is AggregateException agg && agg.InnerExceptions.Any(IsCorrupt))
                return true;
        }
        return false;
    }
}
