/*
 * Builds the short display strings for the installed COD database and its update state. Installed
 * joins version, entry count and file date with a middle dot, while Status turns a
 * CodDatabaseState and the published version into one sentence, with a running check taking
 * precedence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Brivirel.Business.COD;
using Brivirel.Models.COD;



namespace Brivirel.ViewModels.Library;



internal static class CodDatabaseInfoText
{
    #region Methods
    public static string Installed(string localVersion, long totalEntries, DateTime? fileDate)
    {
        // A blank or whitespace version marks a manual install, which also changes the date
        // wording below.
        bool hasLocalVersion = !string.IsNullOrWhiteSpace(localVersion);
        var infoParts        = new List<string>
                               {
                                   hasLocalVersion ? $"COD database {localVersion}" : "COD database: unknown version (installed manually)"
                               };

        // Zero or negative counts are left out; 12345 becomes "12,345 entries" because N0 with the
        // invariant culture groups thousands by commas.
        if (totalEntries > 0)
        {
            infoParts.Add(string.Format(CultureInfo.InvariantCulture, "{0:N0} entries", totalEntries));
        }

        if (fileDate != null)
        {
            infoParts.Add(hasLocalVersion ? $"installed {fileDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}"
                                          : $"file date {fileDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}"); 
        }

        return string.Join(" · ", infoParts);
    }

    public static string Status(CodDatabaseState state, CodVersion remote, bool hasLocalVersion, bool checking)
    {
        if (checking)
        {
            return "Checking the published version…";
        }

        // Empty when no published version is known, so each message below simply drops the suffix.
        var remoteText = remote != null && !string.IsNullOrWhiteSpace(remote.Version) ? $" (published: {remote.Version})" : "";

        return state switch
               {
                   CodDatabaseState.NoDatabase                              => $"Not installed{remoteText}",
                   CodDatabaseState.UpToDate and var _ when hasLocalVersion => $"Up to date{remoteText}",
                   CodDatabaseState.UpToDate                                => $"Update state unknown: no version file{remoteText}",
                   CodDatabaseState.IncrementalAvailable                    => $"Update available{remoteText}",
                   CodDatabaseState.CorrectionAvailable                     => $"Correction available: the installed database must be replaced{remoteText}",
                   CodDatabaseState.Offline                                 => "Published version unknown: the update server could not be reached",
                    _                                                        => "Update state unknown"
               };
    }
    #endregion
}
